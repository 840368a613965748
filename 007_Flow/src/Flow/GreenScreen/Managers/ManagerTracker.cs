/*
 * Holds one instance of each panel, tool and data manager for a green-screen panel and serves them
 * through static getters keyed by type. Initialize must run first: it replaces the static
 * instance, initializes PanelTracker with the panel's data, and then builds the managers in a
 * fixed order from the panel's canvases, images and window. Most managers receive the same
 * PanelData, which this class also keeps through its base. Every getter reads the current
 * instance, so a getter called before Initialize, or for a manager that was never registered,
 * throws instead of returning null.
 */
using Flow.GreenScreen.Data;
using Flow.GreenScreen.Managers.Data;
using Flow.GreenScreen.Panels;
using RenteLin.CommonWpfControls.Util;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Flow.GreenScreen.Managers
{
    /// <summary>
    /// Derives from GenericManager, so the panel data passed to the constructor is kept in the
    /// inherited _data field.
    /// </summary>
    public class ManagerTracker : GenericManager
    {
        /// <summary>
        /// Kept outside the dictionary, so AddManager cannot register or replace it.
        /// </summary>
        ImageFileVirtualizationManager _imageFileVirtualizationManager;
        /// <summary>
        /// Keys are exact Types and lookups do not follow inheritance, so each manager is reachable
        /// only under the key it was added with; the ISettingsPanelManager and
        /// DefaultToolbarManager keys hold other concrete classes.
        /// </summary>
        Dictionary<Type, GenericManager> _managerList;
        /// <summary>
        /// Replaced on each Initialize call; every static member reads through it, so all of them
        /// fail with a null reference until Initialize has run.
        /// </summary>
        static ManagerTracker _instance;
        /// <summary>
        /// The variant passed to Initialize; InitializeManagers compares this value, not
        /// data.Variant, when choosing the settings and toolbar managers.
        /// </summary>
        Managers.Panels.VariantType _variant;

        /// <summary>
        /// Private, so instances come only from Initialize.
        /// </summary>
        private ManagerTracker(GreenScreenPanel greenScreenPanel, Managers.Panels.VariantType variant)
            : base(greenScreenPanel.Data)
        {
            this._managerList = new Dictionary<Type, GenericManager>();
            this._variant = variant;
            // Runs before InitializeManagers, which later reads
            // PanelTracker.ISettingPanel.CanvasData for the Bezier, color picker, polygon
            // selection and toolbar managers.
            PanelTracker.Initialize(greenScreenPanel.Data);
        }

        #region Getter/Setter Properties
        /// <summary>
        /// Present only when greenScreenPanel.Data.Variant is DRAROTIX; that is checked apart from the
        /// variant argument used for the settings panel and toolbar.
        /// </summary>
        public static Managers.Tools.DRAROTIXRotatePanelManager DRAROTIXRotatePanelManager
        {
            // For other variants no entry exists, and the indexer throws KeyNotFoundException
            // rather than returning null.
            get { return _instance._managerList[typeof(Managers.Tools.DRAROTIXRotatePanelManager)] as Managers.Tools.DRAROTIXRotatePanelManager; }
        }
        public static Managers.Data.DataManager DataManager
        {
            // Like the other dictionary getters except UndoRedoManager, this uses "as", so an
            // entry of another type under the key yields null instead of an exception.
            get { return _instance._managerList[typeof(Managers.Data.DataManager)] as Managers.Data.DataManager; }
        }
        public static RenderManager RenderManager
        {
            get { return _instance._managerList[typeof(RenderManager)] as RenderManager; }
        }
        public static Managers.Panels.ColorPickerDataPanelManager ColorPickerDataPanelManager
        {
            get { return _instance._managerList[typeof(Managers.Panels.ColorPickerDataPanelManager)] as Managers.Panels.ColorPickerDataPanelManager; }
        }
        public static Managers.Panels.CurvePanelManager CurvePanelManager
        {
            get { return _instance._managerList[typeof(Managers.Panels.CurvePanelManager)] as Managers.Panels.CurvePanelManager; }
        }
        public static Managers.Panels.ImageDisplayManager ImageDisplayManager
        {
            get { return _instance._managerList[typeof(Managers.Panels.ImageDisplayManager)] as Managers.Panels.ImageDisplayManager; }
        }
        public static Managers.Panels.MainDisplayManager MainDisplayManager
        {
            get { return _instance._managerList[typeof(Managers.Panels.MainDisplayManager)] as Managers.Panels.MainDisplayManager; }
        }
        public static Managers.Panels.SelectionDataPanelManager SelectionDataPanelManager
        {
            get { return _instance._managerList[typeof(Managers.Panels.SelectionDataPanelManager)] as Managers.Panels.SelectionDataPanelManager; }
        }
        /// <summary>
        /// Keyed by the interface; the stored class is ImageMatchSettingPanelManager or
        /// DRAROTIXSettingsPanelManager depending on the variant, and neither is stored for any other
        /// variant.
        /// </summary>
        public static Managers.Panels.ISettingsPanelManager SettingsPanelManager
        {
            // For a variant other than ImageMatch or DRAROTIX the key is absent, and this throws
            // KeyNotFoundException.
            get { return _instance._managerList[typeof(Managers.Panels.ISettingsPanelManager)] as Managers.Panels.ISettingsPanelManager; }
        }
        /// <summary>
        /// For DRAROTIX the entry stored under this key is a DRAROTIXToolbarManager; "as" gives null if that
        /// object is not a DefaultToolbarManager.
        /// </summary>
        public static Managers.Tools.DefaultToolbarManager ImageMatchToolbarManager
        {
            // Also throws KeyNotFoundException for variants other than ImageMatch and DRAROTIX.
            get { return _instance._managerList[typeof(Managers.Tools.DefaultToolbarManager)] as Managers.Tools.DefaultToolbarManager; }
        }
        public static Managers.Tools.BackgroundDefinitionToolManager BackgroundDefinitionToolManager
        {
            get { return _instance._managerList[typeof(Managers.Tools.BackgroundDefinitionToolManager)] as Managers.Tools.BackgroundDefinitionToolManager; }
        }
        public static Managers.Tools.BrushToolManager BrushToolManager
        {
            get { return _instance._managerList[typeof(Managers.Tools.BrushToolManager)] as Managers.Tools.BrushToolManager; }
        }
        public static Managers.Tools.BezierToolManager BezierToolManager
        {
            get { return _instance._managerList[typeof(Managers.Tools.BezierToolManager)] as Managers.Tools.BezierToolManager; }
        }
        public static Managers.Tools.ColorPickerToolManager ColorPickerToolManager
        {
            get { return _instance._managerList[typeof(Managers.Tools.ColorPickerToolManager)] as Managers.Tools.ColorPickerToolManager; }
        }
        public static Managers.Tools.HandToolManager HandToolManager
        {
            get { return _instance._managerList[typeof(Managers.Tools.HandToolManager)] as Managers.Tools.HandToolManager; }
        }
        public static Managers.Tools.PolygonSelectionToolManager PolygonSelectionToolManager
        {
            get { return _instance._managerList[typeof(Managers.Tools.PolygonSelectionToolManager)] as Managers.Tools.PolygonSelectionToolManager; }
        }
        public static Managers.Tools.ZoomToolManager ZoomToolManager
        {
            get { return _instance._managerList[typeof(Managers.Tools.ZoomToolManager)] as Managers.Tools.ZoomToolManager; }
        }
        public static RenteLin.CommonWpfControls.Util.ImageFileVirtualizationManager ImageFileVirtualizationManager
        {
            // Reads the field, not the dictionary, so it answers for every variant once Initialize
            // has run.
            get { return _instance._imageFileVirtualizationManager; }
        }
        public static Managers.Data.UndoRedoManager<PathGeometry[]> UndoRedoManager
        {
            // Uses a cast rather than "as", so an entry of another type throws
            // InvalidCastException instead of returning null.
            get { return ((Managers.Data.UndoRedoManager<PathGeometry[]>)_instance._managerList[typeof(Managers.Data.UndoRedoManager<PathGeometry[]>)]); }
        }
        #endregion

        /// <summary>
        /// Call this before using any getter; a later call builds a fresh tracker and a new set of
        /// managers, and the getters then return only the new ones. defaultXmlSettings reaches only
        /// the DRAROTIX settings manager.
        /// </summary>
        public static void Initialize(GreenScreenPanel greenScreenPanel, Managers.Panels.VariantType variant, string defaultXmlSettings)
        {
            // The instance is published before the managers are built, so a manager constructor
            // that uses these getters sees only the entries added before it.
            _instance = new ManagerTracker(greenScreenPanel, variant);
            // The image list is passed as null, so DataManager receives a null list on this path.
            _instance.InitializeManagers(null, greenScreenPanel.canvasImageDisplay, greenScreenPanel.imageWorking, greenScreenPanel.imageRendered,
                greenScreenPanel.imageBackground, greenScreenPanel.imageForeground, greenScreenPanel.canvasImageDisplayClip, greenScreenPanel.Data,
                greenScreenPanel.Window, greenScreenPanel, defaultXmlSettings);
        }

        private void InitializeManagers(RenteLin.ImageThumbnailer.PlImageList imageList,Canvas canvasImageDisplay, Image imageWorking, Image imageRendered, Image imageBackground, Image imageForeground,
            Canvas canvasImageDisplayClip, PanelData data, Window mainWindow, GreenScreenPanel greenScreenPanel, string defaultXmlSettings)
        {
            // The virtualization size is four fifths of the render size, rounded up: a 1001 by 500
            // render gives 800.8, rounded to 801, by 400.
            this._imageFileVirtualizationManager = new RenteLin.CommonWpfControls.Util.ImageFileVirtualizationManager(new System.Windows.Size(Math.Ceiling(GreenScreenPanel.RenderWidth * 4.0 / 5.0), Math.Ceiling(GreenScreenPanel.RenderHeight * 4.0 / 5.0)));
            // DataManager is registered ahead of every other manager.
            this._managerList.Add(typeof(Managers.Data.DataManager), new Managers.Data.DataManager(imageList,imageRendered,data));
            if (data.Variant == Managers.Panels.VariantType.DRAROTIX)
            {
                this._managerList.Add(typeof(Managers.Tools.DRAROTIXRotatePanelManager), new Tools.DRAROTIXRotatePanelManager(greenScreenPanel.drarotixRotatePanel, data));
            }
            this._managerList.Add(typeof(Data.RenderManager), new Data.RenderManager(canvasImageDisplay,imageWorking,imageRendered, imageBackground, imageForeground, data));
            this._managerList.Add(typeof(Managers.Panels.ColorPickerDataPanelManager), new Panels.ColorPickerDataPanelManager(data));
            this._managerList.Add(typeof(Managers.Panels.CurvePanelManager), new Panels.CurvePanelManager(data));
            this._managerList.Add(typeof(Managers.Panels.ImageDisplayManager), new Panels.ImageDisplayManager(data, imageBackground, imageRendered, canvasImageDisplay, canvasImageDisplayClip));
            this._managerList.Add(typeof(Managers.Panels.MainDisplayManager), new Panels.MainDisplayManager(greenScreenPanel, data));
            this._managerList.Add(typeof(Managers.Panels.SelectionDataPanelManager), new Panels.SelectionDataPanelManager(data));

            // Any variant other than ImageMatch or DRAROTIX registers no settings manager and no
            // toolbar manager.
            if (this._variant == Managers.Panels.VariantType.ImageMatch)
            {
                this._managerList.Add(typeof(Managers.Panels.ISettingsPanelManager), new Panels.ImageMatchSettingPanelManager(greenScreenPanel, mainWindow, data));
            }
            else if (this._variant == Managers.Panels.VariantType.DRAROTIX)
            {
                this._managerList.Add(typeof(Managers.Panels.ISettingsPanelManager), new Panels.DRAROTIXSettingsPanelManager(greenScreenPanel, mainWindow, data, defaultXmlSettings));
            }

            this._managerList.Add(typeof(Managers.Tools.BackgroundDefinitionToolManager), new Managers.Tools.BackgroundDefinitionToolManager(data));
            this._managerList.Add(typeof(Managers.Tools.BezierToolManager), new Managers.Tools.BezierToolManager(imageRendered, imageBackground, PanelTracker.ISettingPanel.CanvasData, data));
            this._managerList.Add(typeof(Managers.Tools.BrushToolManager), new Managers.Tools.BrushToolManager(canvasImageDisplay, imageForeground, imageBackground, imageRendered, imageWorking, data));
            this._managerList.Add(typeof(Managers.Tools.ColorPickerToolManager), new Managers.Tools.ColorPickerToolManager(canvasImageDisplay, PanelTracker.ISettingPanel.CanvasData, imageBackground, imageRendered, data));
            this._managerList.Add(typeof(Managers.Tools.HandToolManager), new Managers.Tools.HandToolManager(canvasImageDisplay, imageForeground, imageBackground, imageRendered, data));
            this._managerList.Add(typeof(Managers.Tools.PolygonSelectionToolManager), new Managers.Tools.PolygonSelectionToolManager(canvasImageDisplay, PanelTracker.ISettingPanel.CanvasData, imageBackground, imageRendered, data));
            
            if (this._variant == Managers.Panels.VariantType.ImageMatch)
            {
                this._managerList.Add(typeof(Managers.Tools.DefaultToolbarManager), new Managers.Tools.DefaultToolbarManager(PanelTracker.ISettingPanel.CanvasData, greenScreenPanel.gridToolBar, data));
            }
            else if (this._variant == Managers.Panels.VariantType.DRAROTIX)
            {
                // The DRAROTIX toolbar is stored under the DefaultToolbarManager key, so
                // ImageMatchToolbarManager is the only getter that reaches it.
                this._managerList.Add(typeof(Managers.Tools.DefaultToolbarManager), new Managers.Tools.DRAROTIXToolbarManager(PanelTracker.ISettingPanel.CanvasData, greenScreenPanel.gridToolBar, data));
            }

            this._managerList.Add(typeof(Managers.Tools.ZoomToolManager), new Managers.Tools.ZoomToolManager(imageForeground, imageBackground, imageRendered, imageWorking, canvasImageDisplay, data));
            // The undo-redo manager holds PathGeometry arrays and is built with no panel objects;
            // its key is the closed generic type, so the getter must use the same type argument.
            this._managerList.Add(typeof(Managers.Data.UndoRedoManager<PathGeometry[]>), new Managers.Data.UndoRedoManager<PathGeometry[]>());
        }

        /// <summary>
        /// Registers an extra manager once Initialize has run; a key already present, including any
        /// built-in manager, makes Dictionary.Add throw ArgumentException, so existing entries
        /// cannot be replaced this way.
        /// </summary>
        public static void AddManager(Type managerType, GenericManager manager)
        {
            _instance._managerList.Add(managerType, manager);
        }
    }
}
