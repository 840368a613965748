/*
 * Places a user control as the content of a new window that sizes itself to the control; the
 * caller must show it.
 */
using System.Windows.Controls;
using System.Windows;
using Flow.Lib.Helpers;
using Flow.Lib;

namespace Flow.Helpers
{
  public class UIUtil
  {
    public static Window WrapInWindow(UserControl uc)
    {
      Window window = new Window
                          {
                            Content = uc,
                            SizeToContent = SizeToContent.WidthAndHeight
                          };

      return window;
    }
  }
}
