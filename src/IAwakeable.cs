/// <summary>
/// Lifecycle hooks that give implementers separate awake and start steps.
/// </summary>
public interface IAwakeable {
    void OnAwake();
    void OnStart();
}
