/*
 * Lets the user reorder incoming merge project files and move them between two lists: one bound to
 * the project controller's incoming collection and one to its QC collection. Every list item
 * starts a move drag on left mouse down. A drop on an item goes to that list's item handler, while
 * Incoming_Drop and qc_Drop place a drop after the last item. A drop within one list reorders the
 * bound collection. A file whose folder belongs to the other list is instead moved on disk into
 * the sibling "incoming" or "qc" folder, and neither collection changes. The diddrop flag, set by
 * item handlers and cleared by the list-level ones, keeps one drop from being handled twice.
 */
namespace Flow.View.Project
{
    using booltype = System.Boolean;

    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using Flow.Controller;
    using Flow.View.Project.Base;
    using System.Windows.Input;

    using System.IO;
    using Flow.Lib.Helpers;
    using Flow.View.Dialogs;
    /// <summary>
    /// Project panel for manually performing Flow Server operations for incoming merge projects.
    /// </summary>
    /// <seealso cref="System.Windows.Controls.UserControl" />
    /// <seealso cref="Flow.View.Project.Base.IProjectPanel" />
    public partial class FlowServerPanel : ProjectPanelBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FlowServerPanel"/> class.
        /// </summary>
        public FlowServerPanel()
        {

            this.InitializeComponent();

            // Item sources are bound only when the DataContext changes, so both lists stay empty
            // until a FlowController is assigned.
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(FlowServerPanel_DataContextChanged);

            IncomingList.AllowDrop = true;
            QCList.AllowDrop = true;

            // Each list gets its own item container style, so every generated ListBoxItem accepts
            // drops, starts a drag on left mouse down, and routes item drops to its own list's
            // handler: listbox1_Drop for incoming, listbox2_Drop for QC.
            Style style = new Style(typeof(ListBoxItem));
            style.Setters.Add(new Setter(ListBoxItem.AllowDropProperty, true));
            style.Setters.Add(new EventSetter(ListBoxItem.PreviewMouseLeftButtonDownEvent,
            new MouseButtonEventHandler(s_PreviewMouseLeftButtonDown)));
            style.Setters.Add(new EventSetter(ListBoxItem.DropEvent, new DragEventHandler(listbox1_Drop)));
            IncomingList.ItemContainerStyle = style;


            Style style1 = new Style(typeof(ListBoxItem));
            style1.Setters.Add(new Setter(ListBoxItem.AllowDropProperty, true));
            style1.Setters.Add(new EventSetter(ListBoxItem.PreviewMouseLeftButtonDownEvent,
            new MouseButtonEventHandler(s_PreviewMouseLeftButtonDown)));
            style1.Setters.Add(new EventSetter(ListBoxItem.DropEvent, new DragEventHandler(listbox2_Drop)));
            QCList.ItemContainerStyle = style1;
        }


        /// <summary>
        /// Handles the DataContextChanged event of the FlowServerPanel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        void FlowServerPanel_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Assumes the new DataContext is a FlowController; both lists show the controller's
            // observable collections directly, so inserts and removals in the drop handlers appear
            // at once.
            IncomingList.ItemsSource = (DataContext as FlowController).ProjectController.IncomingClientProjects;
            QCList.ItemsSource = (DataContext as FlowController).ProjectController.IncomingClientProjectsQC;
        }

        /// <summary>
        /// Handles the PreviewMouseLeftButtonDown event of the s control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        void s_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is ListBoxItem)
            {
                var draggedItem = sender as ListBoxItem;
                // DoDragDrop blocks until the drag ends, so the item is selected only afterwards;
                // the payload is the item's data object, which the drop handlers read back as an
                // IncomingProjectFile.
                DragDrop.DoDragDrop(draggedItem, draggedItem.DataContext, DragDropEffects.Move);
                draggedItem.IsSelected = true;
            }
        }


        /// <summary>
        /// Handles the Drop event of the listbox1 control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DragEventArgs"/> instance containing the event data.</param>
        void listbox1_Drop(object sender, DragEventArgs e)
        {
            // Marks this drop as handled at item level, so Incoming_Drop, if it runs for the same
            // drop, clears the flag and returns instead of moving the item again.
            diddrop = true;
            var target = (((ListBoxItem)(sender)).DataContext as IncomingProjectFile);
            int targetIndex = IncomingList.Items.IndexOf(target);
            IncomingProjectFile droppedData = e.Data.GetData(typeof(IncomingProjectFile)) as IncomingProjectFile;
            int removedIdx = IncomingList.Items.IndexOf(droppedData);
            // list (removed from) and listold (inserted into) start as the same collection; the
            // cross-list branch reassigns list but returns before using it.
            ObservableCollection<IncomingProjectFile> list = (DataContext as FlowController).ProjectController.IncomingClientProjects;
            ObservableCollection<IncomingProjectFile> listold = (DataContext as FlowController).ProjectController.IncomingClientProjects;

            // A file stored in a folder named "qc" came from the QC list, so this drop moves it
            // between lists rather than reordering.
            if (new FileInfo(droppedData.FilePath).Directory.Name == "qc")
            {
                removedIdx = QCList.Items.IndexOf(droppedData);
                list = (DataContext as FlowController).ProjectController.IncomingClientProjectsQC;
                // The target is the sibling "incoming" folder under the same parent, e.g.
                // jobs\qc\a.sdf goes to jobs\incoming\a.sdf.
                string dir = Path.Combine(new FileInfo(droppedData.FilePath).Directory.Parent.FullName, "incoming");
                string old = droppedData.FilePath;
                string newf = Path.Combine(dir, droppedData.FileName);

                droppedData = new IncomingProjectFile(FlowController, newf);
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                // A file already at the destination is first renamed by putting an underscore and
                // a 4-character ticket string before ".sdf", so the move below does not collide
                // with it.
                if (File.Exists(newf))
                {
                    File.Move(newf, newf.Replace(".sdf", "_" + TicketGenerator.GenerateTicketString(4) + ".sdf"));
                }
                File.Move(old, newf);
                // Returns without touching either collection; only the file on disk moves.
                return;
            }

            // Dragging down: inserting after the target first keeps removedIdx valid. E.g.
            // [A,B,C,D], drag A (0) onto C (2): insert at 3 gives [A,B,C,A,D], remove at 0 gives
            // [B,C,A,D].
            if (removedIdx < targetIndex)
            {
                listold.Insert(targetIndex + 1, droppedData);
                list.RemoveAt(removedIdx);
            }
            else
            {
                // Dragging up or onto itself: inserting at targetIndex, which is no greater than
                // removedIdx, shifts the original one place right, hence +1. E.g. drag D (3) onto
                // B (1): insert at 1 gives [A,D,B,C,D], remove at 4 gives [A,D,B,C]. A targetIndex
                // of -1 skips the move.
                int remIdx = removedIdx + 1;
                if (listold.Count + 1 > remIdx && targetIndex >= 0)
                {
                    listold.Insert(targetIndex, droppedData);
                    list.RemoveAt(remIdx);
                }
            }

        }

        /// <summary>
        /// Handles the Drop event of the Incoming control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DragEventArgs"/> instance containing the event data.</param>
        private void Incoming_Drop(object sender, DragEventArgs e)
        {

            // A drop already handled by listbox1_Drop arrives with the flag set; clearing it
            // readies the flag for the next drag.
            if (diddrop)
            {
                diddrop = false;
                return;
            }

            // The drop lands at the last position; an empty list gives -1, which is clamped to 0.
            int targetIndex = (DataContext as FlowController).ProjectController.IncomingClientProjects.Count() - 1;
            if (targetIndex < 0)
            {
                targetIndex = 0;
            }

            IncomingProjectFile droppedData = e.Data.GetData(typeof(IncomingProjectFile)) as IncomingProjectFile;
            // Data that is not an IncomingProjectFile is ignored.
            if (droppedData == null)
            {
                return;
            }
            int removedIdx = IncomingList.Items.IndexOf(droppedData);
            ObservableCollection<IncomingProjectFile> list = (DataContext as FlowController).ProjectController.IncomingClientProjects;
            ObservableCollection<IncomingProjectFile> listold = (DataContext as FlowController).ProjectController.IncomingClientProjects;

            if (new FileInfo(droppedData.FilePath).Directory.Name == "qc")
            {
                removedIdx = QCList.Items.IndexOf(droppedData);
                list = (DataContext as FlowController).ProjectController.IncomingClientProjectsQC;
                string dir = Path.Combine(new FileInfo(droppedData.FilePath).Directory.Parent.FullName, "incoming");
                string old = droppedData.FilePath;
                string newf = Path.Combine(dir, droppedData.FileName);

                droppedData = new IncomingProjectFile(FlowController, newf);
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                if (File.Exists(newf))
                {
                    File.Move(newf, newf.Replace(".sdf", "_" + TicketGenerator.GenerateTicketString(4) + ".sdf"));
                }
                File.Move(old, newf);
                return;
            }

            // Any item above the last one moves to the end, e.g. [A,B,C], drag A: insert at 3
            // gives [A,B,C,A], remove at 0 gives [B,C,A].
            if (removedIdx < targetIndex)
            {

                listold.Insert(targetIndex + 1, droppedData);
                list.RemoveAt(removedIdx);
            }
            else
            {

                // Reached when the dragged item is already last; with no +1, the copy just
                // inserted at that index is removed again, so dragging C in [A,B,C] leaves
                // [A,B,C].
                int remIdx = removedIdx;
                if (listold.Count + 1 > remIdx && targetIndex >= 0)
                {
                    listold.Insert(targetIndex, droppedData);
                    list.RemoveAt(remIdx);
                }
            }

        }

        /// <summary>
        /// Handles the Drop event of the listbox2 control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DragEventArgs"/> instance containing the event data.</param>
        void listbox2_Drop(object sender, DragEventArgs e)
        {
            // Item-level handler for the QC list; the flag it sets is consumed by qc_Drop.
            diddrop = true;
            var target = (((ListBoxItem)(sender)).DataContext as IncomingProjectFile);
            int targetIndex = QCList.Items.IndexOf(target);
            IncomingProjectFile droppedData = e.Data.GetData(typeof(IncomingProjectFile)) as IncomingProjectFile;
            int removedIdx = QCList.Items.IndexOf(droppedData);
            ObservableCollection<IncomingProjectFile> list = (DataContext as FlowController).ProjectController.IncomingClientProjectsQC;
            ObservableCollection<IncomingProjectFile> listold = (DataContext as FlowController).ProjectController.IncomingClientProjectsQC;

            // Reverse direction: a file in an "incoming" folder moves to the sibling "qc" folder,
            // with the same rename-on-collision and early return as listbox1_Drop.
            if (new FileInfo(droppedData.FilePath).Directory.Name == "incoming")
            {
                removedIdx = IncomingList.Items.IndexOf(droppedData);
                list = (DataContext as FlowController).ProjectController.IncomingClientProjects;
                string dir = Path.Combine(new FileInfo(droppedData.FilePath).Directory.Parent.FullName, "qc");
                string old = droppedData.FilePath;
                string newf = Path.Combine(dir, droppedData.FileName);

                droppedData = new IncomingProjectFile(FlowController, newf);
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                if (File.Exists(newf))
                {
                    File.Move(newf, newf.Replace(".sdf", "_" + TicketGenerator.GenerateTicketString(4) + ".sdf"));
                }
                File.Move(old, newf);
                return;
            }

            if (removedIdx < targetIndex)
            {
                listold.Insert(targetIndex + 1, droppedData);
                list.RemoveAt(removedIdx);
            }
            else
            {
                int remIdx = removedIdx + 1;
                if (listold.Count + 1 > remIdx && targetIndex >= 0)
                {
                    listold.Insert(targetIndex, droppedData);
                    list.RemoveAt(remIdx);
                }
            }
        }

        /// <summary>
        /// Handles the Drop event of the qc control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DragEventArgs"/> instance containing the event data.</param>
        private void qc_Drop(object sender, DragEventArgs e)
        {
            // Mirrors Incoming_Drop for the QC list, skipping drops already handled by
            // listbox2_Drop.
            if (diddrop)
            {
                diddrop = false;
                return;
            }

            int targetIndex = (DataContext as FlowController).ProjectController.IncomingClientProjectsQC.Count() - 1;
            if (targetIndex < 0)
            {
                targetIndex = 0;
            }

            IncomingProjectFile droppedData = e.Data.GetData(typeof(IncomingProjectFile)) as IncomingProjectFile;
            if (droppedData == null)
            {
                return;
            }
            int removedIdx = QCList.Items.IndexOf(droppedData);
            ObservableCollection<IncomingProjectFile> list = (DataContext as FlowController).ProjectController.IncomingClientProjectsQC;
            ObservableCollection<IncomingProjectFile> listold = (DataContext as FlowController).ProjectController.IncomingClientProjectsQC;

            if (new FileInfo(droppedData.FilePath).Directory.Name == "incoming")
            {
                removedIdx = IncomingList.Items.IndexOf(droppedData);
                list = (DataContext as FlowController).ProjectController.IncomingClientProjects;
                string dir = Path.Combine(new FileInfo(droppedData.FilePath).Directory.Parent.FullName, "qc");
                string old = droppedData.FilePath;
                string newf = Path.Combine(dir, droppedData.FileName);

                droppedData = new IncomingProjectFile(FlowController, newf);
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                if (File.Exists(newf))
                {
                    File.Move(newf, newf.Replace(".sdf", "_" + TicketGenerator.GenerateTicketString(4) + ".sdf"));
                }
                File.Move(old, newf);
                return;
            }

            if (removedIdx < targetIndex)
            {

                listold.Insert(targetIndex + 1, droppedData);
                list.RemoveAt(removedIdx);
            }
            else
            {

                // Unlike Incoming_Drop, this adds 1; dragging the last item gives the same result,
                // e.g. [A,B,C] drag C: insert at 2 gives [A,B,C,C], remove at 3 gives [A,B,C].
                int remIdx = removedIdx + 1;
                if (listold.Count + 1 > remIdx && targetIndex >= 0)
                {
                    listold.Insert(targetIndex, droppedData);
                    list.RemoveAt(remIdx);
                }
            }
        }

        /// <summary>
        /// Handles the Click event of the Button control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Only a confirmed dialog proceeds; cancelling leaves every file in place.
            FlowMessageBox m = new FlowMessageBox("Are you sure?", "You are about to delete all of these incoming merge projects, are you sure you want to do that?");
            if (m.ShowDialog() == true)
            {
                // Deletes from disk the file of each entry in the QC collection and skips paths
                // that no longer exist; this loop does not modify the collection itself.
                foreach (IncomingProjectFile ip in (DataContext as FlowController).ProjectController.IncomingClientProjectsQC)
                {
                    if (File.Exists(ip.FilePath))
                    {
                        File.Delete(ip.FilePath);
                    }
                }
            }
        }

        /// <summary>
        /// Shared between the item-level drop handlers, which set it, and Incoming_Drop and
        /// qc_Drop, which clear it and skip that drop.
        /// </summary>
        booltype diddrop = false;

        /// <summary>
        /// Handles the Click event of the btnInitProjects control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void btnInitProjects_Click(object sender, RoutedEventArgs e)
        {
            // Initialization runs only while the Flow Server is off; otherwise the click does
            // nothing.
            if(FlowController.ProjectController.FlowServerIsOn)
            {
                return;
            }
            FlowController.FlowServer.DoInit();
        }
    }
}
