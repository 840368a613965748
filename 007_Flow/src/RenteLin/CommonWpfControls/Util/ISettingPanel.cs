using System.Windows.Controls;

namespace RenteLin.CommonWpfControls.Util
{
  /// <summary>
  /// A settings panel: CanvasData is where the current tool shows its data panel.
  /// </summary>
  public interface ISettingPanel
  {
    Canvas CanvasData { get; }
  }
}
