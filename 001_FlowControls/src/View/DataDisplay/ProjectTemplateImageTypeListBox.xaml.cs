using System;
using System.Windows;
using System.Windows.Controls;
using Flow.Lib.Helpers;
using Flow.Schema.LinqModel.DataContext;

namespace Flow.Controls.View.DataDisplay
{
    /// <summary>
    /// A project template's image types; the host adds the types dropped on it and removes the one
    /// whose Remove button is clicked.
    /// </summary>
    public partial class ProjectTemplateImageTypeListBox : ListBox
    {
        public event EventHandler<EventArgs<ProjectTemplateImageType>> ProjectTemplateImageTypeRemove = delegate { };

        public ProjectTemplateImageTypeListBox()
        {
            InitializeComponent();
        }

        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as Button).DataContext is ProjectTemplateImageType imageType)
                ProjectTemplateImageTypeRemove(this, new EventArgs<ProjectTemplateImageType>(imageType));
        }
    }
}
