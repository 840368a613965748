/*
 * Shows a gray-card exposure readout and lets the user drag a rectangle over the displayed image
 * to pick a sampling area. AreaSelectionBand tracks left-button press, move and release over its
 * configured controls. It sizes the marquee rectangle between the press point and the pointer, and
 * raises AreaSelected on release. GrayCardPanel builds and initializes one band in its
 * constructor, turns each selected area into fractions of the image's rendered size, and stores
 * the result in the GrayCardViewModel DataContext. UpdateBarPosGumballs separately lights one of
 * nine bar images and sets an UNDER/OK/OVER label from an integer position.
 */
using Flow.Designer.Lib.SurfaceUi;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Flow.View.Capture
{
    /// <summary>
    /// Interaction logic for GrayCardPanel.xaml
    /// </summary>
    public partial class GrayCardPanel : UserControl
    {
        /// <summary>
        /// Images read from the XAML at construction. The same four images serve both sides, so
        /// when lit, bar_p_n shows the same image as bar_n_n.
        /// </summary>
        private ImageSource barFourSource;
        private ImageSource barThreeSource;
        private ImageSource barTwoSource;
        private ImageSource barOneSource;
        private ImageSource barNoneSource;
        /// <summary>
        /// Taken from bar_p_1's XAML image and used for every unlit bar.
        /// </summary>
        private ImageSource barDisabledSource;
        private Designer.Lib.SurfaceUi.SurfaceSelectionAdorner SelectionAdorner { get; set; }
        private AreaSelectionBand SelectionBand { get; set; }
        public GrayCardPanel()
        {
            this.InitializeComponent();
            
            // The XAML-assigned sources must be read before any bar is overwritten, or the
            // overwrite below would lose them.
            this.barFourSource = this.bar_n_4.Source;
            this.barThreeSource = this.bar_n_3.Source;
            this.barTwoSource = this.bar_n_2.Source;
            this.barOneSource = this.bar_n_1.Source;
            this.barNoneSource = this.bar_0.Source;
            this.barDisabledSource = this.bar_p_1.Source;

            // Starts with the negative bars and bar_0 dimmed and the label empty; bar_p_1 already
            // shows the disabled image it was read from.
            this.bar_n_4.Source = this.barDisabledSource;
            this.bar_n_3.Source = this.barDisabledSource;
            this.bar_n_2.Source = this.barDisabledSource;
            this.bar_n_1.Source = this.barDisabledSource;
            this.bar_0.Source = this.barDisabledSource;
            this.bar_lbl.Content = "";

            // selRectangle is supplied, so Init never needs a DragRectanglePanel. A press on
            // imgCurrentImage or imgCanvas starts a drag, and moves and releases are tracked over
            // imgGrid.
            this.SelectionBand = new AreaSelectionBand()
            {
                DragRectangle = this.selRectangle,
                BoundsControl = this.imgGrid,
                SelectionControl = this.imgCanvas,
                MouseDownControl = this.imgCurrentImage
            };
            // Init must run after the properties are set, because it checks them and attaches the
            // mouse handlers.
            this.SelectionBand.Init();
            this.SizeChanged += new SizeChangedEventHandler(GrayCardPanel_SizeChanged);
            this.SelectionBand.AreaSelected += new EventHandler<AreaSelectedArgs>(SelectionBand_AreaSelected);
        }
        /// <summary>
        /// Hides the marquee on every resize, because its position and size were set in pixels for
        /// the previous layout; it reappears on the next press.
        /// </summary>
        private void GrayCardPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            SelectionBand.DragRectangle.Visibility = Visibility.Hidden;
        }
        private void SelectionBand_AreaSelected(object sender, AreaSelectedArgs e)
        {
            this.UpdateArea(e);
        }
        /// <summary>
        /// The area arrives in imgCanvas coordinates. The release point measured against
        /// imgCurrentImage minus the same point measured against imgCanvas gives the offset between
        /// the two elements, so adding it moves the rectangle into image coordinates. Dividing by
        /// the image's rendered size then gives fractions. Example: the image sits 20 px right of
        /// the canvas origin, so moveLeftBy is -20. An area at X 120 becomes 100, and with
        /// ActualWidth 400 its X fraction is 0.25.
        /// </summary>
        protected void UpdateArea(AreaSelectedArgs e)
        {
            Rect component;
            try
            {
                var p = e.PointArgs.GetPosition(this.imgCurrentImage);   
                var pc = e.PointArgs.GetPosition(this.imgCanvas);
                var moveLeftBy = p.X -pc.X;                
                var moveTopBy = p.Y - pc.Y;
                var plusRect = new Rect(e.Area.X+ moveLeftBy, e.Area.Y+ moveTopBy, e.Area.Width, e.Area.Height);
                component = new Rect(plusRect.X/this.imgCurrentImage.ActualWidth, plusRect.Y / this.imgCurrentImage.ActualHeight, plusRect.Width / this.imgCurrentImage.ActualWidth, plusRect.Height / this.imgCurrentImage.ActualHeight);                
            }
            catch (Exception)
            {
                // Any exception while converting leaves the view model's area unchanged.
                return;
            }
            // Nothing is stored when the DataContext is not a GrayCardViewModel.
            Flow.ViewModel.Capture.GrayCardViewModel graycardViewModel = this.DataContext as Flow.ViewModel.Capture.GrayCardViewModel;
            if (graycardViewModel != null)
            {
                graycardViewModel.ImageAreaSelected = component;
            }
        }
        /// <summary>
        /// Positions -4 to 4 light exactly one bar, using the image for its distance from zero;
        /// every other bar gets the disabled image. A value outside that range lights none, yet the
        /// label still reads UNDER for any negative and OVER for any positive value. For example, 5
        /// leaves all bars dim with OVER.
        /// </summary>
        public void UpdateBarPosGumballs(int pos)
        {
            this.bar_n_4.Source = (pos == -4) ? barFourSource : barDisabledSource;
            this.bar_n_3.Source = (pos == -3) ? barThreeSource : barDisabledSource;
            this.bar_n_2.Source = (pos == -2) ? barTwoSource : barDisabledSource;
            this.bar_n_1.Source = (pos == -1) ? barOneSource : barDisabledSource;
            this.bar_0.Source = (pos == 0) ? barNoneSource : barDisabledSource;
            this.bar_p_1.Source = (pos == 1) ? barOneSource : barDisabledSource;
            this.bar_p_2.Source = (pos == 2) ? barTwoSource : barDisabledSource;
            this.bar_p_3.Source = (pos == 3) ? barThreeSource : barDisabledSource;
            this.bar_p_4.Source = (pos == 4) ? barFourSource : barDisabledSource;
            if (pos < 0)
                this.bar_lbl.Content = "UNDER";
            else if (pos == 0)
                this.bar_lbl.Content = "OK";
            else
                this.bar_lbl.Content = "OVER";
        }

       
    }

    /// <summary>
    /// Area is the marquee's Canvas position and size at release, in SelectionControl coordinates.
    /// PointArgs is the mouse-up event, which lets a subscriber measure the release point against
    /// other elements.
    /// </summary>
    public class AreaSelectedArgs : EventArgs
    {
        public Rect Area { get; set; }
        public MouseButtonEventArgs PointArgs { get; set; }
    }

    /// <summary>
    /// Drives a rubber-band selection. A left press on MouseDownControl or SelectionControl starts
    /// it, pointer moves over BoundsControl resize DragRectangle, and a left release over
    /// BoundsControl ends it and raises AreaSelected. The properties must be assigned before Init
    /// is called.
    /// </summary>
    public class AreaSelectionBand
    {
        /// <summary>
        /// We will be raising a custom event when an area selection is made.
        /// Relying classes will subscribe to the event.
        /// </summary>
        public event EventHandler<AreaSelectedArgs> AreaSelected;
        protected void OnAreaSelected(AreaSelectedArgs args)
        {
            // With no subscribers, a release produces no notification.
            if (this.AreaSelected != null)
                this.AreaSelected(this, args);
        }

        /// <summary>
        /// The rectangle which is shown as the marquee while dragging/selecting an area.
        /// </summary>
        public Rectangle DragRectangle { get; set; }

        /// <summary>
        /// The control within which elements may be selected. The bounds of this control
        /// will dictate the maximum extents of the drag marquee.
        /// </summary>
        public FrameworkElement SelectionControl { get; set; }

        /// <summary>
        ///  The control within which bounds the mouse button down is captured.
        /// </summary>
        public FrameworkElement BoundsControl { get; set; }

        /// <summary>
        /// The control / visual on which the mouse button down is captured.
        /// A selection may be initiated if the mouse down is detected on this control.
        /// </summary>
        public FrameworkElement MouseDownControl { get; set; }

        /// <summary>
        /// The panel into which the DragRectangle will be added.
        /// </summary>
        public Panel DragRectanglePanel { get; set; }

        /// <summary>
        /// Set by a left press and cleared by the next release; moves and releases are ignored
        /// while it is false.
        /// </summary>
        protected bool _dragInProgress = false;
        /// <summary>
        /// Press point in SelectionControl coordinates; it is the fixed corner of the marquee.
        /// </summary>
        protected Point _startPoint;

        #region Init

        public AreaSelectionBand() {           
        }

        /// <summary>
        /// Do all initializations.
        /// </summary>
        /// <returns></returns>
        public AreaSelectionBand Init()
        {
            // Returns itself, so construction and Init can be chained. SelectionControl and
            // BoundsControl are required, and either a DragRectangle or a panel to hold a new one
            // must be given.
            if (this.SelectionControl == null)
                throw new Exception("SelectionControl is null");

            if (this.BoundsControl == null)
                throw new Exception("Bounds Control is null");

            if (this.DragRectangle == null && this.DragRectanglePanel == null)
                throw new Exception("Need to create drag rectangle, but DragRectanglePanel is null");

            //Wireup mouse down
            if (this.MouseDownControl != null)
                this.MouseDownControl.MouseLeftButtonDown += new MouseButtonEventHandler(uxLayoutCanvas_MouseLeftButtonDown);

            // The press handler is always attached to SelectionControl, and to MouseDownControl
            // only when one is set.
            this.SelectionControl.MouseLeftButtonDown += new MouseButtonEventHandler(uxLayoutCanvas_MouseLeftButtonDown);

            //Wireup mouse up and move   
            this.BoundsControl.MouseLeftButtonUp += new MouseButtonEventHandler(uxLayoutCanvas_MouseLeftButtonUp);
            // Move and release are listened for on BoundsControl, so the drag keeps following the
            // pointer anywhere over that control.
            this.BoundsControl.MouseMove += new MouseEventHandler(uxLayoutCanvas_MouseMove);

            //Create DragRectangle
            if (this.DragRectangle == null)
            {
                // A created marquee starts hidden, with rounded corners, a black outline and a
                // blue fill at 20% opacity, and is added to DragRectanglePanel.
                this.DragRectangle = new Rectangle();
                this.DragRectangle.Visibility = Visibility.Hidden;
                this.DragRectangle.RadiusX = 3.0;
                this.DragRectangle.RadiusY = 3.0;
                this.DragRectangle.Stroke = new SolidColorBrush(Colors.Black);
                this.DragRectangle.StrokeThickness = 1;
                this.DragRectangle.Fill = new SolidColorBrush(Colors.Blue);
                this.DragRectangle.Fill.Opacity = .2;

                this.DragRectanglePanel.Children.Add(this.DragRectangle);
            }

            return this;
        }

        #endregion

        #region methods

        /// <summary>
        /// Keeps the marquee between the press point and the pointer, clipped to SelectionControl.
        /// Example: press at (50,40) in a 200-wide control. The pointer at X 260 gives width 210,
        /// clipped to 200 - 50 = 150. Dragging left to X -10 moves the left edge to 0 and gives
        /// width 50.
        /// </summary>
        private void uxLayoutCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            //If we are dragging, make sure size of drag area is appropriate to distance from start point
            if (_dragInProgress)
            {
                Point position = e.GetPosition(this.SelectionControl);

                double width = position.X - _startPoint.X;   //width of drag area at hand
                double height = position.Y - _startPoint.Y;

                double dragX = _startPoint.X;   //X position of drag area in its parent container
                double dragY = _startPoint.Y;
                
                double maxSelectWid = this.SelectionControl.ActualWidth - dragX;
                double maxSelectHit = this.SelectionControl.ActualHeight - dragY;

                if (width < 0)  //if width is less than zero, then user is dragging in the left direction, so set x to that where he currently is
                {
                    // When dragging leftward, the pointer becomes the left edge, floored at 0, and
                    // the width runs back to the press point. This width also becomes the limit,
                    // so the clip below leaves it unchanged.
                    dragX = Math.Max(position.X, 0);
                    width = _startPoint.X - dragX;
                    maxSelectWid = width;
                }

                if (width > maxSelectWid)
                    width = maxSelectWid;

                // The vertical axis is handled the same way, with the top edge floored at 0.
                if (height < 0)
                {
                    dragY = Math.Max(position.Y, 0);
                    height = _startPoint.Y - dragY;
                    maxSelectHit = height;
                }

                if (height > maxSelectHit)
                    height = maxSelectHit;

                // Canvas.SetLeft and SetTop take effect only when the marquee's parent is a
                // Canvas.
                Canvas.SetLeft(this.DragRectangle, dragX);
                Canvas.SetTop(this.DragRectangle, dragY);
                this.DragRectangle.Width = width;
                this.DragRectangle.Height = height;
            }
        }

        private void uxLayoutCanvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A release with no drag in progress raises nothing.
            if (!_dragInProgress)
                return;

            _dragInProgress = false;
            
            // The area is read back from the marquee, which stays visible after release.
            this.OnAreaSelected(new AreaSelectedArgs 
            {
                Area = new Rect(
                Canvas.GetLeft(this.DragRectangle),
                Canvas.GetTop(this.DragRectangle),
                this.DragRectangle.Width,
                this.DragRectangle.Height),
                PointArgs = e
            });
        }

        /// <summary>
        /// Each press restarts the selection: the marquee collapses to zero size at the press point
        /// and is shown.
        /// </summary>
        private void uxLayoutCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _dragInProgress = true;
            _startPoint = e.GetPosition(this.SelectionControl);

            Canvas.SetLeft(this.DragRectangle, _startPoint.X);
            Canvas.SetTop(this.DragRectangle, _startPoint.Y);
            this.DragRectangle.Width = 0;
            this.DragRectangle.Height = 0;

            this.DragRectangle.Visibility = Visibility.Visible;
        }

        private void uxLayoutCanvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        #endregion
    }
}
