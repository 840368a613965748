/*
 * Chooses whether a photo is shown as a preview or at full resolution.
 */
namespace Flow.Schema.PhotoLoader
{
    public enum DisplayOptions
    {
        Preview,
        FullResolution
    }
}
