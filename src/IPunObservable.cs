/// <summary>
/// Hook that writes or reads an object's state through a Photon stream.
/// </summary>
public interface IPunObservable {
    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
}
