/*
 * Puts the WPF elements that a layout item creates onto a canvas and pins each one to the item's
 * location rectangle. The optional array callback sees all the elements before any is added. The
 * optional per-element callback runs after each element has been added and positioned.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using Flow.Designer.Model;

namespace Flow.Designer.Lib.Service
{
    public static class LayoutItemExtensions
    {
        public static void AddToCanvas(this ILayoutItem li, Canvas c
            , LayoutRenderQuality quality, Action<FrameworkElement> action) {
            AddToCanvas(li, c, quality, action, null);
        }
        public static void AddToCanvas(this ILayoutItem li, Canvas c
            , LayoutRenderQuality quality, Action<FrameworkElement> action, Action<FrameworkElement[]> action2) {
            
            // The array callback may inspect or change the elements before they are parented,
            // because none is on the canvas yet.
            FrameworkElement[] fel = li.CreateFrameworkElements(quality);
            logger.Info("adding Framework Elements");
            if (action2 != null) {
                action2(fel);
            }
            foreach (FrameworkElement el in fel) {
                #region [ Logging ]
                logger.Info("adding Framework Element: " + el.Name);
                #endregion

                c.Children.Add(el);

                el.HorizontalAlignment = HorizontalAlignment.Left;
                el.VerticalAlignment = VerticalAlignment.Top;

                // Every element of one item gets the same top, left, width and height, so several
                // elements from one item overlap inside the item's rectangle.
                el.SetValue(Canvas.TopProperty, (double)li.Location.Top);
                el.SetValue(Canvas.LeftProperty, (double)li.Location.Left);
                el.SetValue(FrameworkElement.WidthProperty, (double)li.Location.Width);
                el.SetValue(FrameworkElement.HeightProperty, (double)li.Location.Height);

                if (action != null) {
                    action(el);
                }
            }
            #region [ Logging ]
            logger.Info("Done adding Framework Elements");
            #endregion
        }

        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
    }
}
