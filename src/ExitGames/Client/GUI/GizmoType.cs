/*
 * Shapes a gizmo can be drawn as: wire or solid sphere and cube.
 */
namespace ExitGames.Client.GUI {
    public enum GizmoType {
        WireSphere,
        Sphere,
        WireCube,
        Cube
    }
}
