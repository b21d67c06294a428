/// <summary>
/// Per-frame update hook, called through OnUpdate.
/// </summary>
public interface IUpdateable {
    void OnUpdate();
}
