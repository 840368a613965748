/*
 * Code-behind for a layout designer surface: it draws the items of a Layout on a canvas and keeps
 * two dictionaries that map each model item to its canvas elements and each element back to its
 * item. Assigning Model wires the ObservableDesignerModel events, and a layout change runs
 * RebuildLayoutElements, which clears the canvas and recreates every element through
 * AddLayoutItem. The Loaded event runs SurfaceLoad, which creates the grid adorner, the snap
 * service and then the selection band and adorner, in that order. The rest handles keyboard
 * editing, zoom, alignment, XML load and save, zip import and export, and batch order submission.
 * VerifyExistingLayoutSaved guards loading and window closing, and VerifySubmitOrderSettings runs
 * after most actions to set the order buttons.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Flow.Designer.Model;
using Flow.Designer.Model.Designer;
using ICSharpCode.SharpZipLib.Zip;
using Flow.Designer.Controller;
using Flow.Designer.Helpers.SurfaceUi;
using StructureMap;
using Flow.Designer.Lib.Converters;
using System.Windows.Input;
using Flow.Designer.Lib.Service;
using Flow.Designer.Lib.SurfaceUi;
using Flow.Designer.Lib.Service.SnapToService;
using System.Windows.Media;
using System.IO;
using Microsoft.Win32;
using Flow.Lib.Persister;
using System.ComponentModel;
using System.Linq;
using Flow.Lib.Helpers;
using System.Diagnostics;
using System.Xml;
using Flow.Lib.Preferences;
using System.Xml.Linq;
using Flow.Controls.View.Dialogs;
using System.Windows.Threading;
using Flow.Controls;
using Flow.Lib;

namespace Flow.Designer.View
{
    public partial class Surface
    {
        /// <summary>
        /// When true, OModel_LayoutChanged skips the rebuild, so callers can change the layout
        /// without the canvas elements being recreated.
        /// </summary>
        public bool SuspendLayoutBinding;
        /// <summary>
        /// Created by InitSelector during SurfaceLoad; until then selection changes are not drawn.
        /// </summary>
        private SurfaceSelectionAdorner SelectionAdorner;

        /// <summary>
        /// Raised at the end of SurfaceLoad, and only if the canvas had an adorner layer.
        /// </summary>
        public event EventHandler SurfaceLoaded;
        protected void OnSurfaceLoaded()
        {
            if (SurfaceLoaded != null) SurfaceLoaded(this, EventArgs.Empty);
        }

        private LayoutItemAligner LayoutItemAligner { get; set; }

        public LayoutPreferences LayoutPreferences { get; set; }

        /// <summary>
        /// Folder the load menu is browsing. Empty falls back to
        /// LayoutPreferences.LayoutsDirectory, and LoadLayoutsMenu clamps it so it never gets
        /// shorter than that root path.
        /// </summary>
        public string TempLayoutDir { get; set; }

        /// <summary>
        /// Resolves the aligner from the StructureMap container and passes it on to the main
        /// constructor.
        /// </summary>
        public Surface() : this(ObjectFactory.GetInstance<LayoutItemAligner>()) { }

        /// <summary>
        /// Type-ahead state for the load menu: the key last pressed and the index of the matching
        /// item it last focused. -1 means the next plain press picks index 0.
        /// </summary>
        private int lastIndex = -1;
        private string lastLetter = "";

        /// <summary>
        /// OModel stays null until Model is first assigned, so Model, SelectableLayout and Layout
        /// cannot be read before that assignment.
        /// </summary>
        public Surface(LayoutItemAligner aligner)
        {
            LayoutItemAligner = aligner;
            OModel = null;
            // Both maps exist before InitializeComponent, so a handler that fires during XAML
            // loading finds them non-null.
            SurfaceLayoutItems = new Dictionary<ILayoutItem, FrameworkElement[]>();
            BoundLayoutItems = new Dictionary<FrameworkElement, ILayoutItem>();

            InitializeComponent();

            // Points each popup menu at its button so that opening the menu places it by that
            // button.
            uxLoadBtnMenu.PlacementTarget = uxLoadbtn;
            uxSaveBtnMenu.PlacementTarget = uxSave;

            this.uxLoadbtn.Click += new RoutedEventHandler(uxLoadbtn_Click);

            this.DataContextChanged += new DependencyPropertyChangedEventHandler(Surface_DataContextChanged);
            this.Loaded += new RoutedEventHandler(Surface_Loaded);

            this.uxLayoutCanvas.Loaded += new RoutedEventHandler(uxLayoutCanvas_Loaded);

            this.uxViewGridPanel.DataContextChanged += new DependencyPropertyChangedEventHandler(uxViewGridPanel_DataContextChanged);
        }

        /// <summary>
        /// Passes the model's graphics units to the converter resource that the grid panel uses. It
        /// returns early if the resource is missing or of another type, or if the new context is
        /// not a ViewGridPanelModel, which SurfaceLoad assigns.
        /// </summary>
        void uxViewGridPanel_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.uxViewGridPanel.Resources["PixelGraphicsUnitConverter"] == null) return;
            if (!(this.uxViewGridPanel.Resources["PixelGraphicsUnitConverter"] is PixelGraphicsUnitConverter)) return;
            if (!(e.NewValue is ViewGridPanelModel)) return;

            var pixUnitConverter = (PixelGraphicsUnitConverter)this.uxViewGridPanel.Resources["PixelGraphicsUnitConverter"];
            var viewGridModel = (ViewGridPanelModel)e.NewValue;
            pixUnitConverter.GraphicsUnits = viewGridModel.GraphicsUnits;

            VerifySubmitOrderSettings();
        }

        /// <summary>
        /// Delete removes the selected items, Ctrl+Z undoes and Ctrl+Y redoes, and Shift with an
        /// arrow key nudges the selection by one unit. The modifier test is an exact match, so
        /// Ctrl+Shift+Z and Ctrl+Shift+Up do nothing here. Marking a key handled stops it from
        /// moving on to other handlers.
        /// </summary>
        private void Surface_KeyDown(object sender, KeyEventArgs e)
        {
            //If focus is in the properties panel, don't delete shape - allow text deletion 
            if (!this.uxProperties.IsKeyboardFocusWithin)
            {
                if (e.Key == Key.Delete)
                {
                    this.Designer.DeleteSelectedItems();
                    e.Handled = true;
                }
                else if (e.Key == Key.Z && IsCtrl(e))
                {
                    this.Designer.Undo();
                    e.Handled = true;
                }
                else if (e.Key == Key.Y && IsCtrl(e))
                {
                    this.Designer.Redo();
                    e.Handled = true;
                }
                else if ((e.Key == Key.Up) && (e.KeyboardDevice.Modifiers == ModifierKeys.Shift))
                {
                    // Negative y is upward: Shift+Up passes (0, -1) and Shift+Down passes (0, 1).
                    this.Designer.OffsetSelectedItems(0, -1);
                    e.Handled = true;
                }
                else if ((e.Key == Key.Down) && (e.KeyboardDevice.Modifiers == ModifierKeys.Shift))
                {
                    this.Designer.OffsetSelectedItems(0, 1);
                    e.Handled = true;
                }
                else if ((e.Key == Key.Left) && (e.KeyboardDevice.Modifiers == ModifierKeys.Shift))
                {
                    this.Designer.OffsetSelectedItems(-1, 0);
                    e.Handled = true;
                }
                else if ((e.Key == Key.Right) && (e.KeyboardDevice.Modifiers == ModifierKeys.Shift))
                {
                    this.Designer.OffsetSelectedItems(1, 0);
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// True only when Control is the sole modifier held; Ctrl+Alt or Ctrl+Shift return false.
        /// </summary>
        protected bool IsCtrl(KeyEventArgs e)
        {
            return e.KeyboardDevice.Modifiers == ModifierKeys.Control;
        }

        /// <summary>
        /// The getter reads the preview panel's DataContext, so it returns whatever that panel
        /// holds, cast to the service type.
        /// </summary>
        public ILayoutSubjectsPreviewService PreviewService
        {
            get { return (ILayoutSubjectsPreviewService)this.uxPreviewPanel.DataContext; }
            set
            {
                this.uxPreviewPanel.DataContext = value;
                // The four navigation handlers capture the service assigned here and are attached
                // on each assignment.
                this.uxPreviewPrevRecord.Click += (sender, e) => value.MovePrevious();
                this.uxPreviewNextRecord.Click += (sender, e) => value.MoveNext();
                this.uxPreviewFirstRecord.Click += (sender, e) => value.MoveFirst();
                this.uxPreviewLastRecord.Click += (sender, e) => value.MoveLast();
            }
        }

        public DesignerController Designer { get; set; }

        /// <summary>
        /// Reverse map from each canvas element to the layout item it draws. AddLayoutItem fills it
        /// and ClearSurfaceElements replaces it with an empty one.
        /// </summary>
        public Dictionary<FrameworkElement, ILayoutItem> BoundLayoutItems { get; set; }
        /// <summary>
        /// Maps each layout item to every element it put on the canvas. A single item may own
        /// several elements, and selection hit-testing checks all of them.
        /// </summary>
        public Dictionary<ILayoutItem, FrameworkElement[]> SurfaceLayoutItems { get; set; }

        /// <summary>
        /// Rendered size, which stays 0 until WPF has laid out the canvas.
        /// </summary>
        public double CanvasWidth
        {
            get
            {
                return this.uxLayoutCanvas.ActualWidth;
            }
        }

        public double CanvasHeight
        {
            get
            {
                return this.uxLayoutCanvas.ActualHeight;
            }
        }

        public Canvas RenderVisual { get { return this.uxLayoutCanvas; } }

        protected ObservableDesignerModel OModel { get; set; }
        /// <summary>
        /// The first assignment wraps the model in an ObservableDesignerModel and subscribes to its
        /// events. Later assignments only swap the inner model, so the handlers are attached once.
        /// </summary>
        public DesignerModel Model
        {
            get
            {
                return OModel.Model;
            }
            set
            {
                if (OModel == null)
                {
                    OModel = new ObservableDesignerModel(value);
                    OModel.LayoutChanged +=
                        new EventHandler<Flow.Lib.Helpers.EventArgs<Layout>>(OModel_LayoutChanged);
                    OModel.SelectedLayoutItemsChanged +=
                        new EventHandler<Flow.Lib.Helpers.EventArgs<ILayoutItem[]>>(OModel_SelectedLayoutItemsChanged);
                    // Sizes the surface for the first layout; later layouts are sized through
                    // RebuildLayoutElements.
                    UpdateSurfaceProperties();
                }
                else
                {
                    OModel.Model = value;
                }
                
            }
        }

        /// <summary>
        /// Redraws the selection outlines from SelectableLayout's current selection rather than
        /// from the event data. It is skipped until InitSelector has created the adorner.
        /// </summary>
        void OModel_SelectedLayoutItemsChanged(object sender, Flow.Lib.Helpers.EventArgs<ILayoutItem[]> e)
        {
            if (SelectionAdorner == null) return;
            // The current SurfaceLayoutItems is passed on every refresh because
            // ClearSurfaceElements replaces that dictionary with a new instance.
            this.SelectionAdorner.RefreshSelectedElements(
                SelectableLayout.SelectedItems.ToArray(),
                SurfaceLayoutItems);
        }

        /// <summary>
        /// Any exception from the rebuild is caught and dropped, so a failing item leaves the
        /// canvas as far as the rebuild got.
        /// </summary>
        void OModel_LayoutChanged(object sender, Flow.Lib.Helpers.EventArgs<Layout> e)
        {
            if (SuspendLayoutBinding == false)
            {
                try
                {
                    this.RebuildLayoutElements();                    
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Rebuilds everything from the current layout: clears the selection, replaces the layout
        /// with a copy, resizes and repaints the surface, recreates all canvas elements, then asks
        /// the model to rebind. The selection is cleared again at the end because the rebind step
        /// can change it.
        /// </summary>
        public void RebuildLayoutElements()
        {
            // With notifications suspended, clearing the selection and swapping in the copied
            // layout raise no property-change events part way through.
            this.SelectableLayout.SuspendPropertyNotifying("*");
            this.SelectableLayout.SelectedItem = null;
            this.SelectableLayout.Layout = this.SelectableLayout.Layout.Copy() as Layout;
            this.SelectableLayout.ResumePropertyNotifying("*");
            // The wrapper is pointed at the copied layout so both hold the same instance.
            OModel.Layout = this.SelectableLayout.Layout;
            UpdateSurfaceProperties();
            this.CreateLayoutSurfaceElements();  
            OModel.Model.OnLayoutRebindNeeded();
            this.SelectableLayout.SelectedItem = null;
        }

        /// <summary>
        /// Each layout unit becomes 96 device-independent pixels, so a 4 by 6 layout gives a 384 by
        /// 576 surface. Width and height are set only when they differ, to avoid needless layout
        /// passes.
        /// </summary>
        protected void UpdateSurfaceProperties()
        {
            var size = new Size(
                    this.Layout.LayoutWidth * 96,
                    this.Layout.LayoutHeight * 96);
            if (this.uxLayoutSurface.Width != size.Width) this.uxLayoutSurface.Width = size.Width;
            if (this.uxLayoutSurface.Height != size.Height) this.uxLayoutSurface.Height = size.Height;
            // A new brush is built on each call from the layout's BackgroundColor.
            this.uxLayoutCanvas.Background = new SolidColorBrush(this.Layout.BackgroundColor);

            VerifySubmitOrderSettings();
        }

        /// <summary>
        /// Both properties pass through Model, so they need Model to be assigned first.
        /// </summary>
        public SelectableLayout SelectableLayout 
        {
            get { return this.Model.SelectableLayout; }
            set { this.Model.SelectableLayout = value; }
        }
        public Layout Layout
        {
            get
            {
                return this.SelectableLayout.Layout;
            }
            set
            {
                this.SelectableLayout.Layout = value;
            }
        }

        /// <summary>
        /// A failure while clearing is written to standard error and the items are still added;
        /// ClearSurfaceElements replaces both dictionaries even when a removal fails.
        /// </summary>
        private void CreateLayoutSurfaceElements()
        {
            try
            {
                this.ClearSurfaceElements();
            }
            catch (Exception x)
            {
                Console.Error.Write("ERROR: " + x.Message);
            }
            foreach (var i in Layout.LayoutItems)
            {
                this.AddLayoutItem(i);
            }
        }

        /// <summary>
        /// When the LayoutItems property changes, adds canvas elements only for items not yet in
        /// SurfaceLayoutItems. Items taken out of the layout are not removed here.
        /// </summary>
        void _layout_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "LayoutItems")
            {
                foreach (var i in Layout.LayoutItems)
                {
                    // The ContainsKey check matters because AddLayoutItem uses Dictionary.Add,
                    // which throws on a key that is already present.
                    if (!SurfaceLayoutItems.ContainsKey(i)) this.AddLayoutItem(i);
                }

            }
            VerifySubmitOrderSettings();
        }

        public GridAdorner GridAdorner { get; set; }
        private SnapToService CanvasEdgeMoveSnapToSurface { get; set; }
        private void uxLayoutCanvas_Loaded(object sender, EventArgs e)
        {
        }

        private void Surface_Loaded(object sender, RoutedEventArgs e)
        {
            this.SurfaceLoad();
        }

        /// <summary>
        /// The order is required: the grid adorner must exist before the grid panel model and the
        /// snap service, and the snap service before InitSelector, which passes it to the selection
        /// adorner.
        /// </summary>
        private void SurfaceLoad()
        {
            var window = Window.GetWindow(this);
            // Hooks the window's Closing event so closing the window can be cancelled through
            // VerifyExistingLayoutSaved.
            window.Closing += (x, xx) => { Surface_Closing(x, xx); };

            var aLayer = AdornerLayer.GetAdornerLayer(this.uxLayoutCanvas);

            // Without an adorner layer, the grid, snapping, selection band and SurfaceLoaded event
            // are all left unset.
            if (aLayer == null)
                return;

            // The grid starts at the current zoom; uxZoom_ValueChanged keeps it in step after
            // that.
            GridAdorner = new GridAdorner(this.uxLayoutCanvas) { ZoomValue = this.uxZoom.Value };
            aLayer.Add(GridAdorner);

            // Setting this DataContext runs uxViewGridPanel_DataContextChanged, which copies
            // GraphicsUnits into the converter.
            this.uxViewGridPanel.DataContext = new ViewGridPanelModel()
            {
                GridAdorner = GridAdorner,
                GraphicsUnits = this.Model.GraphicsUnits
            };
            // Snaps to the canvas edges and to the grid lines.
            CanvasEdgeMoveSnapToSurface = new SnapToService(
                                   10,
                                   new CanvasSnapLocationProvider(this.uxLayoutCanvas),
                                   new GridAdornerSnapLocationProvider(GridAdorner));
            this.uxSnapPanel.DataContext = CanvasEdgeMoveSnapToSurface;

            this.InitSelector();

            VerifySubmitOrderSettings();

            OnSurfaceLoaded();
        }

        /// <summary>
        /// The band reports the dragged rectangle through AreaSelected. The adorner moves items
        /// with the canvas and grid snap service as one snap source and a NullSnapToService as the
        /// other.
        /// </summary>
        protected void InitSelector()
        {
            var selector = new SurfaceSelectionBand(this);
            selector.AreaSelected += (x, xx) => selector_AreaSelected(x, xx);
            this.SelectionAdorner = new SurfaceSelectionAdorner(
                                            this,
                                            this.CanvasEdgeMoveSnapToSurface,
                                            new NullSnapToService());

        }

        /// <summary>
        /// Selects every item that has at least one canvas element overlapping the dragged
        /// rectangle, replacing the previous selection. An empty rectangle match passes an empty
        /// array.
        /// </summary>
        void selector_AreaSelected(object sender, Flow.Lib.Helpers.EventArgs<Rect> e)
        {
            var itemsToSelect = new List<ILayoutItem>();

            // The keys are copied to an array before looping.
            foreach (var item in this.SurfaceLayoutItems.Keys.ToArray())
            {
                foreach (var fe in this.SurfaceLayoutItems[item])
                {
                    if (RectIntersectsElement(e.Data, fe))
                    {
                        itemsToSelect.Add(item);
                        // Stops at the first overlapping element so an item with several elements
                        // is added only once.
                        break;
                    }
                }
            }
            SelectableLayout.SelectItems(itemsToSelect.ToArray());
        }

        /// <summary>
        /// Builds the element's rectangle from its Canvas.Left/Top and its set Width/Height, not
        /// its rendered size.
        /// </summary>
        public bool RectIntersectsElement(Rect r, FrameworkElement f)
        {
            var rElement = new Rect(Canvas.GetLeft(f),
                                    Canvas.GetTop(f),
                                    f.Width,
                                    f.Height);
            return rElement.IntersectsWith(r);
        }
       #region DataContext
        /// <summary>
        /// The control's own DataContext must never be set; it raises an exception whenever it
        /// changes. Child panels get their own contexts.
        /// </summary>
        private void Surface_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            throw new ApplicationException("Don't set the data context!!!");
        }
       #endregion

        /// <summary>
        /// Linear scan of BoundLayoutItems comparing item references; returns the first element
        /// bound to the item, or null when none is.
        /// </summary>
        public FrameworkElement GetFrameworkElement(ILayoutItem item)
        {
            foreach (var i in this.BoundLayoutItems.Keys)
            {
                if (this.BoundLayoutItems[i] == item) return i;
            }
            return null;
        }

        private void uxNew_Click(object sender, RoutedEventArgs e)
        {
            this.Designer.NewLayout();
            VerifySubmitOrderSettings();
        }

        private void uxPrint_Click(object sender, RoutedEventArgs e)
        {
            this.Designer.Print();
            VerifySubmitOrderSettings();
        }

        /// <summary>
        /// A batch print is refused with a message while the designer is already rendering images.
        /// </summary>
        private void uxBatchPrint_Click(object sender, RoutedEventArgs e)
        {
            if (this.Designer.renderingImages == false)
            {
                this.Designer.BatchPrint(null, false, false, "");
                VerifySubmitOrderSettings();
            }
            else
            {
                var d = new FlowMessageDialog("Batch Layout Render", "Layouts are currently being rendered, please wait for current task to finish.");
                d.CancelButtonVisible = false;
                d.ShowDialog();
            }
        }

        private void uxNewImg_Click(object sender, RoutedEventArgs e)
        {
            this.Designer.NewImage();
        }

        private void uxNewQR_Click(object sender, RoutedEventArgs e)
        {
            this.Designer.NewQRCode();
        }

        private void uxNewTxt_Click(object sender, RoutedEventArgs e)
        {
            this.Designer.NewText();
        }

        private void uxSaveAs_Click(object sender, RoutedEventArgs e)
        {
            this.SaveLayoutAs();
        }

        /// <summary>
        /// Returns true only when the user picks a file. The layout is written before
        /// LoadedLayoutFile is set, so the title and Save target change only after the write
        /// succeeds.
        /// </summary>
        private bool SaveLayoutAs()
        {
            var sfd = new Microsoft.Win32.SaveFileDialog();
            // The dialog opens in the folder last browsed in the load menu, or in the layouts root
            // when none has been browsed.
            if (string.IsNullOrEmpty(TempLayoutDir))
            {
                TempLayoutDir = this.LayoutPreferences.LayoutsDirectory;
            }
            sfd.InitialDirectory = FlowContext.InitDir(TempLayoutDir);
            sfd.Filter = "Layout Files (*.lyt) | *.lyt";

            if (sfd.ShowDialog() == true)
            {
                SaveLayout(sfd.FileName);
                this.LoadedLayoutFile = new FileInfo(sfd.FileName);
                return true;
            }
            return false;
        }

        /// <summary>
        /// With no file loaded yet, Save behaves like Save As.
        /// </summary>
        private void uxSaveExisting_Click(object sender, RoutedEventArgs e)
        {
            if (this.LoadedLayoutFile == null)
            {
                SaveLayoutAs();
                return;
            }
            ObjectSerializer.SerializeFile(this.LoadedLayoutFile.FullName, this.Layout);
            VerifySubmitOrderSettings();
        }

        /// <summary>
        /// Writes the layout to the given path without changing LoadedLayoutFile.
        /// </summary>
        protected void SaveLayout(string filename)
        {
            ObjectSerializer.SerializeFile(filename, this.Layout);
            VerifySubmitOrderSettings();
        }

        /// <summary>
        /// Setting the file also updates the Save menu header and the dock title; null resets both
        /// to their plain text.
        /// </summary>
        public FileInfo LoadedLayoutFile
        {
            get { return _loadedLayoutFile; }
            set
            {
                _loadedLayoutFile = value;
                if (value != null)
                {
                    this.uxSaveExisting.Header = "Save..." + value.Name;
                    this.LayoutDockContent.Title = "Layout ::   " + value.Name;
                }
                else
                {
                    this.uxSaveExisting.Header = "Save";
                    this.LayoutDockContent.Title = "Layout";
                }
            }
        }
        protected FileInfo _loadedLayoutFile = null;

        /// <summary>
        /// This dialog always opens in the layouts root, not in the folder being browsed in the
        /// load menu.
        /// </summary>
        private void uxLoadFromLocationBtn_Click(object sender, RoutedEventArgs e)
        {
            var
                ofd = new Microsoft.Win32.OpenFileDialog();
            ofd.InitialDirectory = this.LayoutPreferences.LayoutsDirectory;
            ofd.Filter = "Layout Files (*.lyt) | *.lyt";

            if (ofd.ShowDialog() == true)
                this.LoadLayoutFromFile(new FileInfo(ofd.FileName));
        }

        /// <summary>
        /// Menu entries act by how their name starts: ".." goes to the parent folder, "-----"
        /// reloads the current folder, and "[" opens the named subfolder. After each, the menu is
        /// reopened. Any other entry is loaded as a layout file.
        /// </summary>
        private void layoutItem_Click(object sender, RoutedEventArgs e)
        {
            var
                mi = sender as MenuItem;
            var fi = mi.DataContext as FileInfo;
            if (fi.Name.StartsWith(".."))
            {
                TempLayoutDir = Directory.GetParent(TempLayoutDir).FullName;
                LoadLayoutsMenu();
                uxLoadbtn.ContextMenu.IsOpen = true;
            }
            else if (fi.Name.StartsWith("-----"))
            {
                LoadLayoutsMenu();
                uxLoadbtn.ContextMenu.IsOpen = true;
            }
            else if (fi.Name.StartsWith("["))
            {
                // Drops the first and last characters of the bracketed name, so "[Portraits]"
                // opens the Portraits subfolder of the entry's directory.
                TempLayoutDir = Path.Combine(fi.DirectoryName, fi.Name.Substring(1, fi.Name.Length - 2));
                LoadLayoutsMenu();
                uxLoadbtn.ContextMenu.IsOpen = true;
            }
            else
                this.LoadLayoutFromFile(mi.DataContext as FileInfo);
        }

        /// <summary>
        /// Returns true when the caller may discard the current layout: an unsaved layout with no
        /// items, an unchanged layout, or a Yes or No answer. Cancel returns false, and so does Yes
        /// on a never-saved layout if the Save As dialog is dismissed.
        /// </summary>
        public bool VerifyExistingLayoutSaved()
        {
            string existingLayout = null;
            string currentLayout = null;
            if (this.LoadedLayoutFile == null)
            {
                // A new layout with no items is treated as nothing to lose and is discarded
                // without asking.
                if (this.Layout.LayoutItems.Count == 0) return true;
                var result = MessageBox.Show("Current layout has not been saved, save it now?", "Save Layout", MessageBoxButton.YesNoCancel);
                if (result == MessageBoxResult.Yes)
                    return SaveLayoutAs();
                if (result == MessageBoxResult.No)
                    return true;
                return false;
            }
            // Changes are detected by comparing the serialized text of the file on disk with that
            // of the layout in memory. If the file is gone, existingLayout stays null and never
            // matches, so the user is asked.
            if (File.Exists(this.LoadedLayoutFile.FullName))
            {
                var o = ObjectSerializer.FromXmlFile<Layout>(this.LoadedLayoutFile.FullName);
                existingLayout = ObjectSerializer.SerializeString(o);
            }
            currentLayout = ObjectSerializer.SerializeString(this.Layout);
            if (existingLayout == currentLayout)
                return true;
            var result2 = MessageBox.Show(
                string.Format("Layout {0} has been modified, save it now?", this.LoadedLayoutFile.Name),
                "Save layout?",
                MessageBoxButton.YesNoCancel);
            if (result2 == MessageBoxResult.Yes)
            {
                ObjectSerializer.SerializeFile(this.LoadedLayoutFile.FullName, this.Layout);
                return true;
            }
            if (result2 == MessageBoxResult.No)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// LoadedLayoutFile is set only after deserializing, so if the read throws, the title and
        /// Save target still name the previous file.
        /// </summary>
        public void LoadLayoutFromFile(FileInfo fi)
        {

            // If the user cancels the save prompt, nothing is loaded.
            if (!VerifyExistingLayoutSaved())
                return;
            var loadedLayout = ObjectSerializer.FromXmlFile<Layout>(fi.FullName);
            LoadedLayoutFile = fi;
            this.Layout = loadedLayout;
            this.SelectableLayout.SelectedItem = null;
            VerifySubmitOrderSettings();

        }

        /// <summary>
        /// Cancels the window close when the user picks Cancel at the save prompt.
        /// </summary>
        private void Surface_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!VerifyExistingLayoutSaved())
                e.Cancel = true;
        }

        private void uxLoad_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            LoadLayoutsMenu();
        }

        /// <summary>
        /// The item creates its own elements at high render quality. The first callback runs once
        /// for each element, binding its location to the item and recording it in BoundLayoutItems.
        /// The second receives the full element array for SurfaceLayoutItems. Adding an item that
        /// is already present throws from Dictionary.Add.
        /// </summary>
        public void AddLayoutItem(ILayoutItem li)
        {
            li.AddToCanvas(
                this.uxLayoutCanvas, 
                LayoutRenderQuality.High, 
                fe => {
                    new LayoutLocationBinding().SetBinding(fe, li);
                    this.BoundLayoutItems.Add(fe, li);
                },
                fes => {
                    this.SurfaceLayoutItems.Add(li, fes);
                });
        }

        /// <summary>
        /// Removes every tracked element from the canvas, ignoring any error, then starts both maps
        /// empty. Canvas children that were never recorded in BoundLayoutItems stay on the canvas.
        /// </summary>
        public void ClearSurfaceElements()
        {
            try
            {
                if (this.BoundLayoutItems != null && this.BoundLayoutItems.Count > 0)
                {
                    foreach (var fe in this.BoundLayoutItems.Keys)
                    {
                        try
                        {
                            this.uxLayoutCanvas.Children.Remove(fe);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            this.SurfaceLayoutItems = new Dictionary<ILayoutItem, FrameworkElement[]>();
            this.BoundLayoutItems = new Dictionary<FrameworkElement, ILayoutItem>();


        }

        /// <summary>
        /// Only removes the element from the canvas; both dictionaries keep their entries for it.
        /// </summary>
        public void RemoveLayoutElement(FrameworkElement i)
        {
            this.uxLayoutCanvas.Children.Remove(i);
        }

        /// <summary>
        /// Rebuilds the load menu for TempLayoutDir. The service is given the current menu items to
        /// remove, adds one entry for each file it finds, and adds a single "No Layouts Found"
        /// entry when it finds none.
        /// </summary>
        protected void LoadLayoutsMenu()
        {
            if (string.IsNullOrEmpty(this.TempLayoutDir))
            {
                TempLayoutDir = this.LayoutPreferences.LayoutsDirectory;
            }

            // Compares path lengths so browsing never goes above the root: if the root is 20
            // characters long and its parent is 10, the parent is replaced by the root.
            if(this.TempLayoutDir.Length < this.LayoutPreferences.LayoutsDirectory.Length)
            {
                TempLayoutDir = this.LayoutPreferences.LayoutsDirectory;
            }
            
            new LoadLayoutsListService().ItemsToRemoveAre(this.uxLoadBtnMenu.Items)
                                        .WhenNoFilesFound(() =>
                                        {
                                            var mi = new MenuItem();
                                            mi.Header = "No Layouts Found";
                                            this.uxLoadBtnMenu.Items.Add(mi);
                                        })
                                        .ForEachFileFound(layoutFile =>
                                        {
                                            var mi = new MenuItem();
                                            mi.DataContext = layoutFile;
                                            mi.Header = layoutFile.Name;
                                            mi.Background = new SolidColorBrush(Colors.DarkGray);

                                            mi.Click += new RoutedEventHandler(layoutItem_Click);
                                            this.uxLoadBtnMenu.Items.Add(mi);
                                        })
                                        .LoadLayouts(TempLayoutDir);
        }

        private void uxSave_Click(object sender, RoutedEventArgs e)
        {
            this.uxSaveBtnMenu.IsOpen = true;
        }
        private void uxLoadbtn_Click(object sender, RoutedEventArgs e)
        {
            LoadLayoutsMenu();
            this.uxLoadBtnMenu.IsOpen = true;
        }

        /// <summary>
        /// Each click multiplies the zoom by 1.5, so 1.0 becomes 1.5 and then 2.25.
        /// </summary>
        private void uxZoomIn_Click(object sender, RoutedEventArgs e)
        {
            this.uxZoom.Value = this.uxZoom.Value + this.uxZoom.Value * 0.5;
        }

        /// <summary>
        /// Each click halves the zoom. The two buttons are not inverses: 1.0 zoomed in and then out
        /// gives 0.75.
        /// </summary>
        private void uxZoomOut_Click(object sender, RoutedEventArgs e)
        {
            this.uxZoom.Value = this.uxZoom.Value - this.uxZoom.Value * 0.5;
        }

        /// <summary>
        /// This button calls MoveSelectedToBack, and uxSendToBack calls MoveSelectedToFront: the
        /// canvas draws LayoutItems in order, so the items moved to the end of the list are drawn
        /// on top and those moved to its start underneath.
        /// </summary>
        private void uxSentToFront_Click(object sender, RoutedEventArgs e)
        {
            this.SelectableLayout.MoveSelectedToBack();
        }

        private void uxSendToBack_Click(object sender, RoutedEventArgs e)
        {
            this.SelectableLayout.MoveSelectedToFront();
        }

        private void uxAlignLefts_Click(object sender, RoutedEventArgs e)
        {
            this.LayoutItemAligner.AlignLefts(this.SelectableLayout.SelectedItems.ToArray());
        }

        private void uxAlignRights_Click(object sender, RoutedEventArgs e)
        {
            this.LayoutItemAligner.AlignRights(this.SelectableLayout.SelectedItems.ToArray());
        }

        private void uxAlignTops_Click(object sender, RoutedEventArgs e)
        {
            this.LayoutItemAligner.AlignTops(this.SelectableLayout.SelectedItems.ToArray());
        }

        private void uxAlignBottoms_Click(object sender, RoutedEventArgs e)
        {
            this.LayoutItemAligner.AlignBottoms(this.SelectableLayout.SelectedItems.ToArray());
        }

        private void uxAlignHMiddles_Click(object sender, RoutedEventArgs e)
        {
            this.LayoutItemAligner.AlignHMiddles(this.SelectableLayout.SelectedItems.ToArray());
        }

        private void uxAlignVMiddles_Click(object sender, RoutedEventArgs e)
        {
            this.LayoutItemAligner.AlignVMiddles(this.SelectableLayout.SelectedItems.ToArray());
        }

        private void uxZoom1_1_Click(object sender, RoutedEventArgs e)
        {
            uxZoom.Value = 1.0;
        }

        private void uxPrintSetup_Click(object sender, RoutedEventArgs e)
        {
            this.Designer.PrintSetup();
        }

        /// <summary>
        /// Keeps the grid spacing in step with the zoom; before SurfaceLoad there is no grid to
        /// update.
        /// </summary>
        private void uxZoom_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (this.GridAdorner != null)
            {
                GridAdorner.ZoomValue = uxZoom.Value;
            }
        }

        #region SaveOrderExport

        /// <summary>
        /// Dependency properties registered on Surface, so they can be bound from XAML and read
        /// with GetValue.
        /// </summary>
        static protected DependencyProperty SaveOrderExportPathProperty =
                    DependencyProperty.Register("SaveOrderExportPath", typeof(string), typeof(Surface));
        public string SaveOrderExportPath
        {
            get
            {
                return (string)this.GetValue(SaveOrderExportPathProperty);
            }
            set
            {
                this.SetValue(SaveOrderExportPathProperty, value);
            }
        }
        static protected DependencyProperty ExportButtonEnabledProperty =
                            DependencyProperty.Register("ExportButtonEnabled", typeof(bool), typeof(Surface));
        public bool ExportButtonEnabled
        {
            get
            {
                return (bool)this.GetValue(ExportButtonEnabledProperty);
            }
            set
            {
                this.SetValue(ExportButtonEnabledProperty, value);
            }
        }

        private void SelectedExportMethod_Changed(object sender, RoutedEventArgs e)
        {
            if (!IsInitialized)
                return;
        }

        private void btnSelectSaveOrderExportPath_Click(object sender, RoutedEventArgs e)
        {
            this.SaveOrderExportPath = DialogUtility.SelectFolder(Environment.SpecialFolder.Desktop, "Select destination folder.");
            VerifySubmitOrderSettings();
        }

        /// <summary>
        /// Renders a batch order into an emptied temp folder, then hides the confirmation panel.
        /// When saving the order is chosen, the destination folder must already exist or the method
        /// returns without rendering.
        /// </summary>
        private void ConfirmOrderButton_Click(object sender, RoutedEventArgs e)
        {
            //Save Order

            if (this.Designer.renderingImages == false)
            {
                // The temp folder has a fixed name, so each render starts by deleting whatever the
                // previous one left there.
                var probablyUnsafe = "tmpLayoutOrder";
                var directoryName = Path.Combine(FlowContext.FlowTempDirPath, probablyUnsafe);

                //Delete the directory if there are leftover files from a previous render
                if (Directory.Exists(directoryName))
                    Directory.Delete(directoryName, true);
                Directory.CreateDirectory(directoryName);

                // Stays empty unless the save-order option is checked, and is passed to BatchPrint
                // as is.
                var exportPath = "";
                if (this.rdoSaveOrder.IsChecked == true)
                {
                    exportPath = this.txtSaveExportDestination.Text;
                    if (!Directory.Exists(exportPath))
                    {
                        return;
                    }
                }

                if (Directory.Exists(directoryName))
                {
                    this.Designer.BatchPrint(directoryName, true,  true, exportPath);



                    this.SubmitOrderConfirmation.Visibility = Visibility.Collapsed;
                }

            }
            else
            {
                var d = new FlowMessageDialog("Batch Layout Render", "Layouts are currently being rendered, please wait for current task to finish.");
                d.CancelButtonVisible = false;
                d.ShowDialog();
            }
        }

        /// <summary>
        /// Shows the confirmation panel only if the settings check has enabled submit. The memory
        /// warning is shown whenever the process working set is above the limit, whether or not the
        /// panel opens.
        /// </summary>
        private void uxSubmitOrder_Click(object sender, RoutedEventArgs e)
        {
            VerifySubmitOrderSettings();

            if (uxSubmitOrder.IsEnabled)
                this.SubmitOrderConfirmation.Visibility = Visibility.Visible;

            if (System.Diagnostics.Process.GetCurrentProcess().WorkingSet64 > 524288000L)  // 500 mb
            {
                var d = new FlowMessageDialog(
                  "WARNING - Batch Layout Order Submit",
                  "WARNING!\n\nTo ensure all layouts are rendered and submitted successfully,\nYou should only submit a batch order if you have recently restarted Flow.");

                d.CancelButtonVisible = false;
                d.ShowDialog();
            }
            
        }

        private void CancelOrderButton_Click(object sender, RoutedEventArgs e)
        {
            this.SubmitOrderConfirmation.Visibility = Visibility.Collapsed;
        }

        private void rdoSubmitOrder_Click(object sender, RoutedEventArgs e)
        {
            VerifySubmitOrderSettings();
        }

        /// <summary>
        /// Order rule: both buttons are disabled without a designer, a project or a catalog product
        /// key of at least 1. Otherwise submit is enabled, and confirm is enabled too unless saving
        /// the order is chosen and the destination box is empty.
        /// </summary>
        private void VerifySubmitOrderSettings()
        {
            if (this.Designer == null || this.Designer.FlowProject == null)
            {
                this.ConfirmOrderButton.IsEnabled = false;
                this.uxSubmitOrder.IsEnabled = false;
                return;
            }

            // A key of 0 or below means no catalog product is set.
            if (this.Layout.CatalogProductKey < 1)
            {
                this.ConfirmOrderButton.IsEnabled = false;
                this.uxSubmitOrder.IsEnabled = false;
                return;
            }

            this.uxSubmitOrder.IsEnabled = true;

            if (this.rdoSaveOrder.IsChecked == true)
            {
                if (this.txtSaveExportDestination.Text == null || this.txtSaveExportDestination.Text.Length < 1)
                {
                    this.ConfirmOrderButton.IsEnabled = false;
                    return;
                }
            }

            this.ConfirmOrderButton.IsEnabled = true;
            
        }

        #endregion

        private void rdoSaveOrder_Click(object sender, RoutedEventArgs e)
        {
            VerifySubmitOrderSettings();
        }

        /// <summary>
        /// LoadLayoutsMenu clamps the parent back to the layouts root when it lies above it.
        /// </summary>
        private void uxUpDirectory_Click(object sender, RoutedEventArgs e)
        {
            TempLayoutDir = Directory.GetParent(TempLayoutDir).FullName;
            LoadLayoutsMenu();
            uxLoadbtn.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Extracts the zip into a new temp folder named with an 8-character ticket string. Files
        /// in its Graphics folder are copied to the graphics directory and files in its Layouts
        /// folder to the layouts directory, replacing files of the same name. Each copied layout is
        /// then loaded in turn, so the last one stays open.
        /// </summary>
        private void uxImport_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog ofd1 = new OpenFileDialog();
            ofd1.Filter = "Text Files (.zip)|*.zip|All Files (*.*)|*.*";
            ofd1.FilterIndex = 0;
            ofd1.Multiselect = false;

            if (ofd1.ShowDialog() == true)
            {
                // The check is on the text ending, so a file picked under the All Files filter is
                // imported only when its name ends in "zip".
                if (!ofd1.FileName.EndsWith("zip"))
                {
                    return;
                }

                var uploadFilename = Path.Combine(FlowContext.FlowTempDirPath, TicketGenerator.GenerateTicketString(8));
                FastZip fastZip = new FastZip();

                fastZip.ExtractZip(ofd1.FileName, uploadFilename, null);

                string layoutDirectoryName = Path.Combine(uploadFilename, "Layouts");
                string imageDirectoryName = Path.Combine(uploadFilename, "Graphics");

                //Grab images first
                if (System.IO.Directory.Exists(imageDirectoryName))
                {
                    var filePaths = System.IO.Directory.GetFiles(imageDirectoryName);

                    foreach( var f in filePaths)
                    {
                        var fInfo = new System.IO.FileInfo(f);
                        string imagePath = Path.Combine(FlowContext.FlowGraphicsDirPath, fInfo.Name);
                        File.Copy(f, imagePath, true);
                    }
                }


                if (Directory.Exists(layoutDirectoryName))
                {
                    var dirs = Directory.GetFiles(layoutDirectoryName);

                    foreach (var filePath in dirs)
                    {
                        var fi = new FileInfo(filePath);

                        var fileName = Path.Combine(FlowContext.FlowLayoutsDirPath, fi.Name);
                        File.Copy(filePath, fileName, true);

                        // Each load runs VerifyExistingLayoutSaved, so importing several layouts
                        // can prompt between them, and a Cancel skips that one layout.
                        this.LoadLayoutFromFile(new FileInfo(Path.Combine(FlowContext.FlowLayoutsDirPath, fi.Name)));
                    }

                }
            }

        }

        /// <summary>
        /// Packs the loaded layout file and the images it names into a zip that mirrors the import
        /// format: a Layouts folder and a Graphics folder. The file on disk is used, so edits that
        /// have not been saved are not exported.
        /// </summary>
        private void uxExport_Click(object sender, RoutedEventArgs e)
        {

            if (LoadedLayoutFile == null)
            {
                return;
            }

            // The 8-character ticket string gives each export its own temp folder; the deletes
            // below only run if that folder already exists.
            var probablyUnsafe = TicketGenerator.GenerateTicketString(8);
            var fDirectoryName = Path.Combine(FlowContext.FlowTempDirPath, probablyUnsafe);

            var layoutDirectoryName = Path.Combine(fDirectoryName, "Layouts");
            var imageDirectoryName = Path.Combine(fDirectoryName, "Graphics");

            if (Directory.Exists(layoutDirectoryName))
                Directory.Delete(layoutDirectoryName, true);

            if (Directory.Exists(imageDirectoryName))
                Directory.Delete(imageDirectoryName, true);


            Directory.CreateDirectory(layoutDirectoryName);
            Directory.CreateDirectory(imageDirectoryName);

            string src = LoadedLayoutFile.FullName;
            FileInfo fi = new FileInfo(src);


            System.IO.File.Copy(LoadedLayoutFile.FullName, System.IO.Path.Combine(layoutDirectoryName, fi.Name));

            XmlDocument xmlDoc = new XmlDocument();
            // Without a resolver, loading the file does not fetch external resources such as DTDs
            // or entities.
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(src);

            // Every ImageFilename element in the file is read, wherever it sits in the document.
            foreach(var imageLocation in xmlDoc.GetElementsByTagName("ImageFilename"))
            {
                string fileName = ((XmlNode)imageLocation).InnerText;
                if(!string.IsNullOrEmpty(fileName))
                {
                    FileInfo fiImg = new FileInfo(fileName);
                    var imgPath = Path.Combine(imageDirectoryName, fiImg.Name);
                     
                    // Images are stored by file name only, so two paths with the same file name
                    // give one copy, the first one found; paths that do not exist on disk are
                    // skipped.
                    if(!File.Exists(imgPath))
                    {
                        if(File.Exists(fileName))
                        {
                            File.Copy(fileName, imgPath);
                        }
                    }
                }
            }

            // The zip takes the layout's name with ".lyt" replaced, so "Portrait.lyt" gives
            // "Portrait.zip"; it is built from the temp folder, including its subfolders.
            string zipLocation = Path.Combine(FlowContext.FlowTempDirPath, LoadedLayoutFile.Name.Replace(".lyt", ".zip"));
            FastZip fastZip = new FastZip();

            fastZip.CreateZip(zipLocation, fDirectoryName, true, null);

            if (File.Exists(zipLocation))
            {

                System.Windows.Forms.FolderBrowserDialog sfd = new System.Windows.Forms.FolderBrowserDialog();
                // Cancelling the folder dialog leaves SelectedPath empty, and nothing is copied.
                sfd.ShowDialog();

                if (!string.IsNullOrWhiteSpace(sfd.SelectedPath))
                {
                    // A zip of that name already in the chosen folder is replaced. The temp zip
                    // keeps the same name too, and CreateZip replaces it each time.
                    File.Copy(zipLocation, Path.Combine(sfd.SelectedPath, LoadedLayoutFile.Name.Replace(".lyt", ".zip")), true);
                }
            }
        }

        /// <summary>
        /// Type-ahead for the load menu: pressing a letter focuses the entries whose header starts
        /// with it, including bracketed folder entries such as "[b...". Pressing the same letter
        /// again moves to the next match, and holding Ctrl moves to the previous one.
        /// </summary>
        private void uxLoadBtnMenu_KeyDown(object sender, KeyEventArgs e)
        {
            var startLetter = e.Key.ToString().ToLower();
            var startLetterDir = "[" + e.Key.ToString().ToLower();

            // Pressing the left Ctrl key on its own returns here, so it does not reset the letter
            // and the Ctrl+letter backward step keeps its place.
            if (startLetter == "leftctrl")
                return;  

            // A new letter resets the index, so the first plain press goes to match 0 and the
            // first Ctrl press goes to the last match.
            if(lastLetter != startLetter)
            {
                lastIndex = -1;
                lastLetter = startLetter.ToLower();
            }           
            // Key names are lowered, so B matches "b" and also "[b" for folder entries.
            var itemsThatStartWithLetter = uxLoadBtnMenu.Items.Cast<MenuItem>().Where(item => 
                item.Header.ToString().ToLower().StartsWith(startLetter) || item.Header.ToString().ToLower().StartsWith(startLetterDir)).ToList();

            if(itemsThatStartWithLetter.Count == 0)
            {
                return;
            }
            
            MenuItem itemToSelect = null;
            if(itemsThatStartWithLetter.Count == 1)
            {
                itemToSelect = itemsThatStartWithLetter.FirstOrDefault();
            }
            else
            {                
                // Ctrl is read from the WinForms Control.ModifierKeys, which gives the current
                // modifier state. With three matches, Ctrl presses from a reset go to index 2,
                // then 1, then 0, and then back to 2.
                if ((System.Windows.Forms.Control.ModifierKeys & System.Windows.Forms.Keys.Control) == System.Windows.Forms.Keys.Control)
                {
                    lastIndex--;
                    
                    if (lastIndex < 0)
                    {
                        lastIndex = itemsThatStartWithLetter.Count -1;
                    }
                }
                else
                {
                    lastIndex++;
                }
                // Plain presses wrap past the end: with three matches, the presses give 0, 1, 2
                // and then 0 again.
                if(itemsThatStartWithLetter.Count <= lastIndex)
                {
                    lastIndex = 0;
                }

                itemToSelect = itemsThatStartWithLetter[lastIndex];
            }
            
            if(itemToSelect != null)
            {
                itemToSelect.Focus();
            }
        }
    }
}
