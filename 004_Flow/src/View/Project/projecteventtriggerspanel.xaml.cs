/*
 * Code-behind for a project panel that only loads its XAML layout; its handlers for the group box
 * loading and the data context changing are empty, so they change nothing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

using Flow.Schema.LinqModel.DataContext;
using Flow.View.Project.Base;

namespace Flow.View.Project
{
  /// <summary>
  /// Interaction logic for ProjectEventTriggersPanel.xaml
  /// </summary>
  public partial class ProjectEventTriggersPanel : ProjectPanelBase
  {
    public ProjectEventTriggersPanel()
      : base()
    {
      this.InitializeComponent();
    }

    private void EventTriggerTypeGroupBox_Loaded(object sender, RoutedEventArgs e)
    {
    }

    private void ProjectTemplatePanelBase_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
    }


  }
}
