/*
 * Lists the measurement units for graphics: inches, centimetres or pixels.
 */
namespace Flow.Designer.Model.Settings
{
    public enum GraphicsUnits
    {
        Inches,
        Centimeters,
        Pixels
    }
}
