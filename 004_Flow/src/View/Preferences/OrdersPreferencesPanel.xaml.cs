/*
 * Lets the user edit the list of credit card types in the order preferences and start a mass
 * update of package summaries. The handlers reach the preferences through the panel's DataContext,
 * which must be a FlowMasterDataContext. Added or edited types stay in memory until Save writes
 * all preferences; Cancel reloads the stored preferences instead.
 */
namespace Flow.View.Preferences
{
  using System;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Media.Animation;

  using Flow.Controller;
  using Flow.Controller.Preferences;
  using Flow.Schema.LinqModel.DataContext;
  using Flow.View.Project.ProjectTemplate.Base;

  using System.Windows.Threading;
  using Flow.Lib.Helpers;
  /// <summary>
  /// Interaction logic for OrdersPreferencesPanel.xaml
  /// </summary>
  public partial class OrdersPreferencesPanel : ProjectTemplatePanelBase
	{

    /// <summary>
    /// Registered as a dependency property so XAML bindings can read and set the current card type.
    /// </summary>
    public CreditCardType CurrentCreditCardType {
      get { return (CreditCardType)GetValue(CurrentCreditCardTypeProperty); }
      set { SetValue(CurrentCreditCardTypeProperty, value); }
    }

    protected static DependencyProperty CurrentCreditCardTypeProperty =
      DependencyProperty.Register("CurrentCreditCardType",
      typeof(CreditCardType),
      typeof(OrdersPreferencesPanel));


    public PreferencesController PreferencesController { get; set; }
    
    public FlowController FlowController { get; set; }

    /// <summary>
    /// Returns null when DataContext is not a FlowMasterDataContext, and the handlers then fail on
    /// dereference.
    /// </summary>
    private FlowMasterDataContext FlowMasterDataContext
    {
      get
      {
        return DataContext as FlowMasterDataContext;
      }
    }

    public OrdersPreferencesPanel()
    {
      InitializeComponent();
    }

      private void btnAddCreditCardType_Click(object sender, RoutedEventArgs e)
      {
        // The new type is added and selected for editing but is not persisted until Save.
        CreditCardType newType = new CreditCardType("New Type");
        FlowMasterDataContext.PreferenceManager.Orders.CreditCardTypeCollection.Add(newType);
        lstCreditCardTypes.SelectedItem = newType;
      }

      private void btnCancelCreditCardTypeEdit_Click(object sender, RoutedEventArgs e)
      {
        // RestorePreferences reloads the stored preferences, so the selection is restored by
        // position rather than by item.
        int index = lstCreditCardTypes.SelectedIndex;
        FlowMasterDataContext.RestorePreferences();
        lstCreditCardTypes.SelectedIndex = index;
      }

      private void btnSaveCreditCardType_Click(object sender, RoutedEventArgs e)
      {
        // Saves all preferences, not only the credit card types.
        FlowMasterDataContext.SavePreferences();
      }

      private void btnFixPackageSummary_Click(object sender, RoutedEventArgs e)
      {
        FlowController.ProjectController.MassUpdatePackageSummary();
      }
    }
}
