/*
 * Signs a user in to a remote API at the root address passed in, and stores the returned access
 * token and user name in application preferences. Authenticate returns JSON text, which is
 * deserialized into AuthenticateResults. When the preference asks for it, the token and user are
 * also posted along with the activation key loaded from the controller's key file. Preferences are
 * saved last, and then the window closes with true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Flow.Controller;
using Flow.Controller.Catalog;
using Flow.Controller.Project;
using Flow.Lib.Activation;
using Flow.Lib.PropertySetter;
using Flow.Schema.LinqModel.DataContext;
using NLog;

using System.Web.Script.Serialization;

namespace Flow.View.Dialogs
{
    public partial class SydevexLogin : Window
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private FlowMasterDataContext FlowMasterDataContext { get; set; }
        private string ApiRoot { get; set; }
        private FlowController FlowController { get; set; }
        

        public SydevexLogin(FlowMasterDataContext fmdc, string apiRoot, FlowController fc)
        {
            FlowMasterDataContext = fmdc;
            ApiRoot = apiRoot;
            FlowController = fc;

            InitializeComponent();

            logger.Info("Sydevex Login Dialog");

            // The user name is prefilled from the stored preference, which a successful login
            // below overwrites, so focus goes straight to the password box.
            txtSydevexUserName.Text = fmdc.PreferenceManager.Application.SydevexUser;
            txtSydevexPassword.Focus();
        }

        private void buttonOkay_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Clicked Okay button on Sydevex login box");

            if (txtSydevexUserName.Text.Length < 1 || txtSydevexPassword.Password.Length < 1)
            {
                lblRequired.Visibility = Visibility.Visible;
                return;
            }

            

            String sydevexToken = "";

            

            // Any exception from Authenticate leaves the token empty, so a failed call shows the
            // same label as blank fields.
            try
            {
                sydevexToken = SydevexController.Authenticate(txtSydevexUserName.Text, txtSydevexPassword.Password, ApiRoot);
            }
            catch (System.Exception)
            {

            }

            if (sydevexToken.Length < 1)
            {
                lblRequired.Visibility = Visibility.Visible;
                return;
            }

            // MaxJsonLength is raised to int.MaxValue so the serializer's default size limit
            // cannot reject a large response.
            var ser = new JavaScriptSerializer() { MaxJsonLength = int.MaxValue };
            AuthenticateResults results = ser.Deserialize<AuthenticateResults>(sydevexToken);

            

            FlowMasterDataContext.PreferenceManager.Application.SydevexToken = results.access_token;
            FlowMasterDataContext.PreferenceManager.Application.SydevexUser = txtSydevexUserName.Text;



            //Update Sydevex Token
            if (FlowMasterDataContext.PreferenceManager.Application.ShareSYDEVEXTokenWithActivationKey) 
            {
                var propertyStoreOptions = new PropertySetterStore();
                // The activation key is loaded from the key file on each login and posted together
                // with the new token and user name.
                ActivationStore activationStore = new ActivationValidator(FlowController.ActivationKeyFile).Repository.Load();
                propertyStoreOptions.ActivationKey = activationStore.ActivationKey;
                propertyStoreOptions.SydevexToken = FlowMasterDataContext.PreferenceManager.Application.SydevexToken;
                propertyStoreOptions.SydevexUser = FlowMasterDataContext.PreferenceManager.Application.SydevexUser;
                new PropertySetterPost().Post(propertyStoreOptions);
            }

            // Preferences are saved only on this success path; a cancelled or failed login leaves
            // the stored token and user unchanged.
            FlowMasterDataContext.SavePreferences();

            DialogResult = true;
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Clicked Cancel button on Sydevex login box");

            DialogResult = false;
        }
    }
}
