/*
 * Lists the image colour modes Color, BW and Sepia.
 */
namespace Flow.Designer.Model
{
    public enum ImageColorMode
    {
        Color,
        BW,
        Sepia
    }
}
