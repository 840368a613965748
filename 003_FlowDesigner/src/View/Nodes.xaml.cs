/*
 * Code-behind for the node list, which shows layout items and re-raises its selection changes
 * through NodeSelectionChanged. Picking a single group expands the selection to the group's
 * children, and a mouse-up on the list clears the selection. Callers read the selection count or a
 * filtered list of the selected layout items.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Flow.Designer.Model;
using Flow.Designer.Model.Designer;
using Microsoft.Win32;
using Flow.Lib.Helpers;
using Flow.Designer.Lib;

namespace Flow.Designer.View
{
    /// <summary>
    /// Interaction logic for Nodes.xaml
    /// </summary>
    public partial class Nodes : UserControl
    {
        public event SelectionChangedEventHandler NodeSelectionChanged;

        public Nodes()
        {
            InitializeComponent();
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var listBox = sender as ListBox;

            // When we select a single group (a stack), automatically select the contained items
            if (listBox.SelectedItems.Count == 1 && listBox.SelectedItem is LayoutGroup)
            {
                // Adding the children changes the selection again; with more than one item now
                // selected, that nested change takes the else branch and is what gets forwarded to
                // listeners.
                foreach (var item in (listBox.SelectedItem as LayoutGroup).Children)
                {
                    listBox.SelectedItems.Add(item);
                }
            }
            else if (NodeSelectionChanged != null)
            {
                NodeSelectionChanged(this, e);
            }
        }

        public int SelectedNodes
        {
            get { return this.uxNodesList.SelectedItems.Count; }
        }

        private void uxRenameNode_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show(@"Rename Sender data context: " + (sender as MenuItem).DataContext);
        }


        protected List<ILayoutItem> SelectedItems
        {
            get
            {
                // Skips any selected entry that is not an ILayoutItem, so the count may be smaller
                // than SelectedNodes.
                var items = new List<ILayoutItem>();

                foreach (var item in uxNodesList.SelectedItems)
                {
                    if (item is ILayoutItem)
                    {
                        items.Add(item as ILayoutItem);
                    }
                }

                return items;
            }
        }
        private void uxGroupNodes_Click(object sender, RoutedEventArgs e)
        {

        }

        private void uxNodesList_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Index -1 deselects everything, which in turn raises SelectionChanged.
            uxNodesList.SelectedIndex = -1;
        }
    }
}
