using Flow.GreenScreen.Data;
using Flow.GreenScreen.Managers.Panels;
using Flow.GreenScreen.Panels;

namespace RenteLin.CommonWpfControls.Util
{
  /// <summary>
  /// Holds the settings panel of the green-screen panel being set up, so that the tool managers
  /// can place their data panels in it while the managers are built.
  /// </summary>
  public static class PanelTracker
  {
    public static ISettingPanel ISettingPanel { get; private set; }

    /// <summary>
    /// Builds a new settings panel for the data's variant: the DRAROTIX panel for DRAROTIX, the
    /// image match panel for the others. The settings panel manager puts it on screen.
    /// </summary>
    public static void Initialize(PanelData data)
    {
      if (data.Variant == VariantType.DRAROTIX)
      {
        ISettingPanel = new DRAROTIXSettingsPanel();
      }
      else
      {
        ISettingPanel = new ImageMatchSettingPanel();
      }
    }
  }
}
