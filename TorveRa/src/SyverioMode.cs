/*
 * Operating modes with fixed values: singleuser 0, multiuser 1, unreal 2.
 */
namespace TorveRa {
    public enum SyverioMode {
        singleuser = 0,
        multiuser = 1,
        unreal = 2
    }
}
