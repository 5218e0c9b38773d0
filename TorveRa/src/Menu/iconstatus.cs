/*
 * Display states an icon can take, from error and hover to unselectable.
 */
namespace TorveRa.Menu {
    public enum iconstatus {
        Error,
        Hover,
        Default,
        NonExistent,
        NonSelectable
    }
}
