/*
 * Shared enums and constant tables for gameplay and networking. Several of them are used as raw
 * numbers elsewhere; for example, Weapon casts NetworkEvents to byte as Photon event codes.
 * Reordering or inserting members therefore changes the values that other code and peers see.
 */
using ExitGames.Client.Photon;

#region Enums

/// <summary>
/// Each member is a distinct bit, so values combine with |; for example, Melee | Archer is 4 | 16 =
/// 20. All is bit 0 on its own, not the union of the other flags.
/// </summary>
[System.Flags]
public enum BonusType {
    All = 1 << 0,
    Body = 1 << 1,
    Melee = 1 << 2,
    Ranged = 1 << 3,
    Archer = 1 << 4,
    Spearer = 1 << 5,
    Catapult = 1 << 6,
    Ballista = 1 << 7,
    Extra = 1 << 8,
    Shield = 1 << 9,
    Ram = 1 << 10,
    Suspension = 1 << 11,
    Cannon = 1 << 12,
    Mech = 1 << 13,
    Wheel = 1 << 14,
    Driver = 1 << 15
}

public enum DetailType {
    None = 0,
    Body = 1,
    Driver = 2,
    Weapon = 3,
    Suspension = 4,
    Wheel = 5,
}

public enum DamageType {
    Physical,
    Acid
}

public enum Currency {
    Silver,
    Gold,
    Crystal,
}

public enum ControllerIcon {
    Arrows,
    Ballista,
    Boom,
    Catapult,
    Ram,
    Suspension,
    Jump,
    Mech,
    Move
}

public enum VehicleOrientation {
    Left,
    Right
}

public enum PositionType {
    Forward,
    Backward,
    Universal
}

/// <summary>
/// Loading and WaitingForPlayers both equal 0, so they compare equal and cannot be told apart at
/// runtime. Numbering continues from there: Initialization is 1, InProgress 2, Ended 3 and Paused
/// 4.
/// </summary>
public enum MatchState {
    Loading = 0,
    WaitingForPlayers = 0,
    Initialization,
    InProgress,
    Ended,
    Paused
};

/// <summary>
/// Weapon casts these to byte as event codes: Attack is 0, OnHit 2 and OnMiss 3. Any other code
/// goes through Weapon's default branch to the base class's OnEvent.
/// </summary>
public enum NetworkEvents {
    Attack,
    Rotate,
    OnHit,
    OnMiss,
    FlyDamage,
    AttachProjectile,
    SliderValue
};

public enum ConnectionState {
    Disconnected,
    Connecting,
    Connected,
    Disconnecting,
    InitializingApplication
};

public enum VehicleAttribute {
    Health,
    Armor,
    AttackSpeed,
    Damage,
    MaxDamage,
    CritChance,
    CritMultiplier,
    MissChance,
    Evasion,
    MoveSpeed,
    ReverseSpeedMultiplier
};

public enum PhotonLogLevel {
    ErrorsOnly, Informational, Full
}

public enum ViewSynchronization {
    Off, ReliableDeltaCompressed, Unreliable, UnreliableOnChange
}

public enum OwnershipOption {
    Fixed, Takeover, Request
}

public enum MatchmakingMode : byte {
    FillRoom, SerialMatching, RandomMatching
}

/// <summary>
/// The explicit values skip 1: Default is 0, SqlLobby 2 and AsyncRandomLobby 3.
/// </summary>
public enum LobbyType : byte {
    Default, SqlLobby = 2, AsyncRandomLobby = 3
}

/// <summary>
/// GameAndActor is the union 0x1 | 0x2 = 0x3, so a flag test for either Game or Actor succeeds on
/// it.
/// </summary>
[System.Flags]
public enum PropertyTypeFlag : byte {
    None = 0x0,
    Game = 0x1,
    Actor = 0x2,
    GameAndActor = Game | Actor
}

/// <summary>
/// These are byte parameter keys, not values: Mode, Secret1 and Secret2 sit at keys 0, 1 and 2.
/// </summary>
public static class EncryptionDataParameters {
    public const byte Mode = 0;
    public const byte Secret1 = 1;
    public const byte Secret2 = 2;
}

/// <summary>
/// PayloadEncryption is 0 and DatagramEncryption is 10, so the values are not contiguous.
/// </summary>
public enum EncryptionMode {
    PayloadEncryption, DatagramEncryption = 10
}

public enum OnSerializeTransform {
    OnlyPosition,
    OnlyRotation,
    OnlyScale,
    PositionAndRotation,
    All
}

public enum OnSerializeRigidBody {
    OnlyVelocity,
    OnlyAngularVelocity,
    All
}

public enum PHPAction {
    Singup,
    Login,
    Regcode,
    BindSocial,
    SaveCar,
    SaveCars,
    WinGame,
    CloseRoom,
    ListRooms,
    RandomRoom,
    UpdateRoom,
    Updates,
    GetRatings,
    UpdateOnlineInfo,
    CheckReceipt,
    BuyCar,
    BuyDetail,
    UpgradeDetail,
    ResearchDetail,
    FinishResearch,
    SellDetail,
    BuyPhrase,
    BuyFlag,
    ChangeNickName,
    SetAvatar,
    GetAvatar,
    RewardForAds,
    ChatGetData,
    ChatGetOnline,
    ChatCheck,
    ChatSend,
    ChatIgnore,
    ChatUnignore,
    ChatRead,
    ChatDelete,
    ChatGetProfile,
    SetRegion,
    PlayerState,
    SetLang,
    BotTrial,
    SaveBuild,
    HillKingGetList,
    HillKingGetBounty,
    CheckMMRBounty,
    GetMMRBounty
}

public enum JoinMode : byte {
    Default,
    CreateIfNotExists,
    JoinOrRejoin,
    RejoinOnly
}

enum JoinType {
    CreateRoom,
    JoinRoom,
    JoinRandomRoom,
    JoinOrCreateRoom
}

public enum ReceiverGroup : byte { Others, All, MasterClient }

#endregion

/// <summary>
/// Constant achievement identifier strings, meant to be referenced by member name.
/// </summary>
public static class GPGSIds {
    public const string achievement_5 = "ACHIEVEMENT_5_ID";
    public const string achievement_1 = "ACHIEVEMENT_1_ID";
    public const string achievement_2 = "ACHIEVEMENT_2_ID";
    public const string achievement_3 = "ACHIEVEMENT_3_ID";
    public const string achievement_4 = "ACHIEVEMENT_4_ID";

}
