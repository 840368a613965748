/*
 * Keeps the areas of the settings being edited in step with a list box and an undo history. Each
 * SelectionArea gets a frozen PathGeometry of its own that serves as its key in _areas, and undo
 * states are arrays of these geometries in order. Every edit builds a new _geometries list and
 * goes through Commit, which writes the areas back into Configuration.Selections, pushes the
 * state, refreshes the list and reports the edit. Undo and redo go through Restore, which does the
 * same without pushing. A new Configuration reloads everything and restarts the history.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Flow.GreenScreen.Data;
using Flow.GreenScreen.Panels;

namespace Flow.GreenScreen.Managers.Panels
{
    /// <summary>
    /// Owns the selection data panel (brush size, opacity, keep or drop mode, the list of painted
    /// areas) and the areas of the settings being edited. Each area has a geometry that stands for
    /// it in ManagerTracker.UndoRedoManager, whose states are the geometries in order; undo and
    /// redo put the areas of a state back into the settings.
    /// </summary>
    public class SelectionDataPanelManager : GenericManager
    {
        /// <summary>
        /// Entries are removed only in LoadSelections, so areas dropped by remove or apply stay
        /// here and an undo that brings their geometries back can still look them up. Keys compare
        /// by reference, so every Register call gives a distinct key even for equal points.
        /// </summary>
        Dictionary<PathGeometry, SelectionArea> _areas = new Dictionary<PathGeometry, SelectionArea>();
        /// <summary>
        /// The current areas in order; the position here plus one is the number shown in the list
        /// box.
        /// </summary>
        List<PathGeometry> _geometries = new List<PathGeometry>();

        public SelectionDataPanelManager(PanelData data)
            : base(data)
        {
            Panel = new SelectionDataPanel();
            // The panel resizes this ellipse with the brush size; the brush tool shows it.
            Panel.CursorEllipse = Panel.CreateEllipseBrush(null);
            // Extended selection lets remove and apply act on several areas at once.
            Panel.listBoxSelections.SelectionMode = SelectionMode.Extended;
            Panel.buttonSelectNone.Click += (s, e) => Panel.listBoxSelections.UnselectAll();
            Panel.buttonSelectAll.Click += (s, e) => Panel.listBoxSelections.SelectAll();
            Panel.buttonRemoveSelection.Click += (s, e) => RemoveSelected();
            Panel.buttonApplySelected.Click += (s, e) => ApplyToSelected();
            _data.PropertyChanged += data_PropertyChanged;
        }

        public SelectionDataPanel Panel { get; private set; }

        /// <summary>
        /// The brush or polygon opacity, 0 to 1.
        /// </summary>
        public double Opacity
        {
            get { return Panel.sliderBrushOpacity.Value; }
        }

        void data_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Configuration")
                LoadSelections();
        }

        void LoadSelections()
        {
            _areas.Clear();
            // Each area is registered in Selections order, so geometry i stands for area i.
            _geometries = _data.Configuration.Selections.Select(Register).ToList();
            // Called right after _areas.Clear(): older undo states hold geometries that are no
            // longer keys in _areas, and Restore would throw on them.
            ManagerTracker.UndoRedoManager.Reset(_geometries.ToArray());
            RefreshList();
        }

        PathGeometry Register(SelectionArea area)
        {
            PathGeometry geometry = new PathGeometry();
            // Each polygon becomes one closed figure, its first point the start and the remaining
            // points one polyline segment.
            foreach (System.Drawing.PointF[] polygon in area.GetPolygons(1, 1))
            {
                PathFigure figure = new PathFigure { StartPoint = new Point(polygon[0].X, polygon[0].Y), IsClosed = true };
                figure.Segments.Add(new PolyLineSegment(polygon.Skip(1).Select(p => new Point(p.X, p.Y)), true));
                geometry.Figures.Add(figure);
            }
            // Frozen because the geometry is a dictionary key and is held in undo states, so it
            // must not change afterwards.
            geometry.Freeze();
            _areas[geometry] = area;
            return geometry;
        }

        /// <summary>
        /// The closed outlines of a geometry, flattened to corner points.
        /// </summary>
        public static List<List<Point>> GetFigures(Geometry geometry)
        {
            List<List<Point>> figures = new List<List<Point>>();
            // Flattening turns the curves of a widened outline (round caps and joins) into
            // straight pieces, so only PolyLineSegment and LineSegment need handling; other
            // segment types add no points.
            foreach (PathFigure figure in geometry.GetFlattenedPathGeometry().Figures)
            {
                List<Point> points = new List<Point> { figure.StartPoint };
                foreach (PathSegment segment in figure.Segments)
                {
                    if (segment is PolyLineSegment)
                        points.AddRange(((PolyLineSegment)segment).Points);
                    else if (segment is LineSegment)
                        points.Add(((LineSegment)segment).Point);
                }
                // Fewer than three points cannot enclose an area, so such figures are dropped.
                if (points.Count >= 3)
                    figures.Add(points);
            }
            return figures;
        }

        /// <summary>
        /// Adds an area drawn on the working image (figures in its pixels) to the settings.
        /// </summary>
        public void AddSelection(IEnumerable<IEnumerable<Point>> figures, bool isBackground, double opacity)
        {
            // The figures are in working-image pixels and FormatPoints is given that image's size;
            // with no working image nothing is added.
            System.Drawing.Bitmap working = _data.WorkingBitmap;
            if (working == null)
                return;
            SelectionArea area = new SelectionArea
            {
                IsBackground = isBackground,
                Opacity = opacity,
                Points = SelectionArea.FormatPoints(figures, working.Width, working.Height)
            };
            // An empty point string stores nothing and pushes no undo state.
            if (string.IsNullOrEmpty(area.Points))
                return;
            _geometries.Add(Register(area));
            Commit();
        }

        public void Undo()
        {
            Restore(ManagerTracker.UndoRedoManager.Undo());
        }

        public void Redo()
        {
            Restore(ManagerTracker.UndoRedoManager.Redo());
        }

        void Restore(PathGeometry[] state)
        {
            // A null state leaves everything as it is.
            if (state == null)
                return;
            _geometries = state.ToList();
            // Unlike Commit there is no Push here, so moving through the history does not add to
            // it.
            _data.Configuration.Selections = _geometries.Select(g => _areas[g]).ToList();
            RefreshList();
            _data.NotifyConfigurationEdited();
        }

        IEnumerable<PathGeometry> SelectedGeometries()
        {
            // Item tags hold the geometries set in RefreshList; the list is copied because the
            // callers rebuild the list box afterwards.
            return Panel.listBoxSelections.SelectedItems.Cast<ListBoxItem>().Select(item => (PathGeometry)item.Tag).ToList();
        }

        void RemoveSelected()
        {
            List<PathGeometry> selected = SelectedGeometries().ToList();
            if (selected.Count == 0)
                return;
            // Except matches by reference, so only the chosen geometries go and the rest keep
            // their order.
            _geometries = _geometries.Except(selected).ToList();
            Commit();
        }

        /// <summary>
        /// Gives the selected areas the panel's mode (keep or drop) and opacity.
        /// </summary>
        void ApplyToSelected()
        {
            List<PathGeometry> selected = SelectedGeometries().ToList();
            if (selected.Count == 0)
                return;
            // Each chosen area is replaced in place by a newly registered one with the same
            // Points; the old area is left unchanged, so an undo brings back its old mode and
            // opacity.
            _geometries = _geometries.Select(g => !selected.Contains(g) ? g : Register(new SelectionArea
            {
                IsBackground = Panel.IsBackgroundMode,
                Opacity = Opacity,
                Points = _areas[g].Points
            })).ToList();
            Commit();
        }

        void Commit()
        {
            // Settings are written before the state is pushed and the edit reported, so listeners
            // see the new areas.
            _data.Configuration.Selections = _geometries.Select(g => _areas[g]).ToList();
            ManagerTracker.UndoRedoManager.Push(_geometries.ToArray());
            RefreshList();
            _data.NotifyConfigurationEdited();
        }

        void RefreshList()
        {
            Panel.listBoxSelections.Items.Clear();
            for (int i = 0; i < _geometries.Count; i++)
            {
                SelectionArea area = _areas[_geometries[i]];
                Panel.listBoxSelections.Items.Add(new ListBoxItem
                {
                    Content = (i + 1) + ". " + (area.IsBackground ? "Drop" : "Keep") + " " + (int)(area.Opacity * 100) + "%",
                    Tag = _geometries[i]
                });
            }
            Panel.RefreshList();
        }
    }
}
