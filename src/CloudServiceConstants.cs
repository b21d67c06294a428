/// <summary>
/// Authentication, connection-mode and server-role enums; AuthService.None is -1, so Email is 0.
/// </summary>
public enum AuthService {
    None = -1,
    Email,
    FaceBook,
    GooglePlay,
    Temp
}

public enum AuthModeOption {
    Auth,
    AuthOnce,
    AuthOnceWss
}

public enum ServerConnection {
    MasterServer,
    GameServer,
    NameServer
}
