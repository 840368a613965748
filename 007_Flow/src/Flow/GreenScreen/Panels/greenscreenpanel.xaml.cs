/*
 * Hosts the main green-screen editor. Construction points the working directory at the application
 * folder, builds the XAML, and creates PanelData or DRAROTIXPanelData by variant. It then adds
 * that variant's side panel. ShowDialog wraps the control in a new window, initializes
 * ManagerTracker with the variant and settings, and shows the window modally. On load it runs
 * LoadedAction, brings the window to the front and selects the StartingIndex image. That order
 * matters because Window_Loaded and SelectedIndex both use ManagerTracker.DataManager, which
 * exists only after Initialize.
 */
using Flow.GreenScreen.Data;
using Flow.GreenScreen.Managers;
using Flow.GreenScreen.Managers.Panels;
using Flow.GreenScreen.Util;
using System;
using System.Drawing;
using System.IO;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace Flow.GreenScreen.Panels
{
    /// <summary>
    /// Interaction logic for GreenScreenPanel.xaml
    /// </summary>
    public partial class GreenScreenPanel : UserControl
    {
        public int StartingIndex = 0;

        /// <summary>
        /// The parameterless constructor, used when the control is built from XAML, always takes
        /// the DRAROTIX variant.
        /// </summary>
        public GreenScreenPanel() : this(VariantType.DRAROTIX) { }

        public GreenScreenPanel(VariantType type)
        {
            // Makes relative paths used afterwards resolve against the application folder rather
            // than the process's starting folder.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);

            InitializeComponent();

            // Data must exist before InitializeComponentUser, which branches on Data.Variant; a
            // variant other than Visible or DRAROTIX leaves Data null and fails here.
            InitializeClass(type);
            SetupEvents();
            InitializeComponentUser();
        }

        public RecordsetInfoPanel recordsetInfoPanel { get; set; }
        public DRAROTIXRotatePanel drarotixRotatePanel { get; set; }

        protected void InitializeComponentUser()
        {
            if (Data.Variant == VariantType.Visible)
            {
                recordsetInfoPanel = new RecordsetInfoPanel();
                recordsetInfoParent.Children.Add(recordsetInfoPanel);
            }
            else if (Data.Variant == VariantType.DRAROTIX)
            {
                drarotixRotatePanel = new DRAROTIXRotatePanel();
                recordsetInfoParent.Children.Add(drarotixRotatePanel);

                // One blank bitmap at render size, 414 × 619 after int truncation, is shared as
                // the placeholder source for all four image layers.
                var temp = BitmapInterop.ToBitmapImage(new System.Drawing.Bitmap((int)RenderWidth, (int)RenderHeight));
                imageRendered.Source = temp;

                imageBackground.Source = temp;
                imageForeground.Source = temp;
                imageWorking.Source = temp; 
            }
        }

        public PanelData Data
        {
            get { return _data; }
            set
            {
                _data = value;
                // Resetting DataContext makes XAML bindings pick up the replaced data.
                this.DataContext = _data;
            }
        }

        public Window Window { get; set; }
        protected PanelData _data;

        public static int DefaultDPI { get { return 300; } }
        public static double RenderWidth { get { return 414.72; } }
        public static double RenderHeight { get { return 619.52; } }

        public void ShowDialog(string defaultXmlSettings)
        {
            ShowDialog(true, defaultXmlSettings);
        }

        public Action LoadedAction { get; set; } = null;

        public void ShowDialog(bool virtualizeDisplay, string defaultXmlSettings)
        {
            // The window is built before Initialize, and Initialize runs before ShowDialog, so the
            // managers exist when Window_Loaded fires.
            InitializeWindow();
            Initialize(virtualizeDisplay, defaultXmlSettings);
            Window.ShowDialog();
        }

        public Window InitializeWindow()
        {
            // A reused instance must leave the old window's panel before the new one can add it,
            // because a WPF element can have only one logical parent.
            if (Window != null)
            {
                (Window.Content as StackPanel).Children.Clear();
            }

            Window = new Window();
            Window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Window.Loaded += Window_Loaded;

            StackPanel stackPanel = new StackPanel();
            stackPanel.Children.Add(this);

            Window.Content = stackPanel;
            Window.Title = JalriDex.Util.DRAROTIXSettings.Instance.AppDisplayName;
            Window.Icon = BitmapFrame.Create(new Uri(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "res", "rentelin.generic.ico")));

            return Window;
        }

        public void Initialize(string defaultXmlSettings)
        {
            Initialize(true, defaultXmlSettings);
        }

        public void Initialize(bool virtualizeDisplay, string defaultXmlSettings)
        {
            ManagerTracker.Initialize(this, Data.Variant, defaultXmlSettings);
            // Both overloads of ShowDialog and Initialize that omit virtualizeDisplay pass true.
            ManagerTracker.ImageFileVirtualizationManager.Active = virtualizeDisplay;
        }

        private string GetTmpFilename(string ext)
        {
            // GetTempFileName creates an empty file, so it is deleted and only its unique name is
            // kept with the new extension, for example "tmpAB12.tmp" becomes "tmpAB12.png".
            string name = System.IO.Path.GetTempFileName();
            File.Delete(name); // remove empty file :-(
            return System.IO.Path.ChangeExtension(name, ext);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs before the window is raised and before the starting image is selected.
            if (LoadedAction != null)
            {
                LoadedAction();
            }

            (sender as Window).Topmost = true;
            (sender as Window).WindowState = WindowState.Normal;
            (sender as Window).Visibility = Visibility.Visible;

            // Topmost is set and then cleared after Activate, which brings the window in front
            // once without pinning it above other windows.
            Window window = sender as Window;
            window.Activate();
            window.Topmost = false;

            // Selection waits until load, when the managers created in Initialize exist.
            ManagerTracker.DataManager.UpdateSelectedImage(StartingIndex);
        }

        public int SelectedIndex
        {
            set
            {
                // Write-only; each set forwards to the data manager, so Initialize must have run
                // first.
                ManagerTracker.DataManager.UpdateSelectedImage(value);
            }
        }

        private void InitializeClass(VariantType type)
        {
            if (type == VariantType.Visible)
            {
                Data = new PanelData();
            }
            else if (type == VariantType.DRAROTIX)
            {
                Data = new DRAROTIXPanelData();
            }

            // Shared defaults applied to either variant after the data object is chosen.
            Data.AllowClose = false;
            Data.Variant = type;
            this.DataContext = Data;
        }

        private void SetupEvents()
        {
        }

        public static void SaveImageToPNG(BitmapSource image, string path)
        {
            // FileMode.Create overwrites any existing file at path.
            FileStream stream = new FileStream(path, FileMode.Create);
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(image));
            encoder.Save(stream);
            stream.Close();
        }
    }
}
