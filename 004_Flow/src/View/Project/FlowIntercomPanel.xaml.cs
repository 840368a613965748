/*
 * Hosts a WebView2 browser for the online support page and falls back to showing support contact
 * details. When the control loads, it creates a WebView2 environment whose user data lives in the
 * application's temp directory and navigates to SupportPageUrl. Each time the panel becomes
 * visible, it shows the browser only if a connectivity check succeeds and the IsNotBasic
 * preference is set; otherwise it shows the support email and phone. The close button hides the
 * panel through the FlowController that is its DataContext.
 */
#region Using Directives

using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using Flow.Controller;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;

#endregion

namespace Flow.View.Project
{
    /// <summary>
    /// Interaction logic for FlowIntercomPanel.xaml
    /// </summary>
    public partial class FlowIntercomPanel
    {
        /// <summary>
        /// ComVisible exposes this type to COM; ShowMessage shows the given text in a modal message
        /// box.
        /// </summary>
        [ComVisible(true)]
        public class ScriptingHelper
        {
            public void ShowMessage(string message)
            {
                MessageBox.Show(message);
            }
        }

        public FlowIntercomPanel()
        {
            InitializeComponent();

            browser.SourceChanged += Browser_SourceChanged;
        }

        private void Browser_SourceChanged(object sender, CoreWebView2SourceChangedEventArgs e)
        {
            // && binds tighter than ||, so this reads as: the source is null, or it is non-null
            // and renders as an empty string; either case returns to the support page.
            if (browser.Source == null || browser.Source != null && string.IsNullOrEmpty(browser.Source.ToString()))
            {
                browser.Source = new Uri(Flow.Properties.Settings.Default.SupportPageUrl);
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            var flowcontroller = DataContext as FlowController;
            flowcontroller.ApplicationPanel.OnlineSupportPanel.Visibility = Visibility.Collapsed;
        }

        private void btnHome_Click(object sender, RoutedEventArgs e)
        {
            browser.Source = new Uri(Flow.Properties.Settings.Default.SupportPageUrl);
        }

        private void _this_Loaded(object sender, RoutedEventArgs e)
        {
            InitWebviewAsync();
        }

        /// <summary>
        /// Declared async void, so exceptions are caught here and shown in a message box instead of
        /// reaching the caller. The null first argument lets WebView2 use the installed runtime.
        /// </summary>
        private async void InitWebviewAsync()
        {
            try
            {
                var environment = await CoreWebView2Environment.CreateAsync(null, Lib.FlowContext.FlowTempDirPath);

                // browser is checked only after the environment has been created, just before it
                // is used.
                if (browser != null)
                {
                    await browser.EnsureCoreWebView2Async(environment);


                    string url;

                    url = Flow.Properties.Settings.Default.SupportPageUrl;
                    browser.Source = new Uri(url);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message.ToString());
            }
        }

        private void Grid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only runs when the panel becomes visible; hiding it changes nothing.
            if (IsVisible)
            {
                string pingServer = null;
                var flowController = DataContext as FlowController;
                try
                {
                    // Any failure reading the preference leaves no address to ping.
                    pingServer = flowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application
                        .PingTestURL;
                }
                catch (Exception)
                {
                }


                // The ping runs only when the general connectivity check fails, and pingServer may
                // still be null here.
                bool isInternetConnected = Lib.Net.Emailer.CheckForInternetConnection() || Lib.Net.Emailer.PingServer(pingServer);


                if (isInternetConnected)
                {
                    // Both checks must pass for the browser to show; any other case falls through
                    // to the contact fallback below.
                    if (flowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application
                        .IsNotBasic)
                    {
                        browser.Visibility = Visibility.Visible;
                        grdCallSupport.Visibility = Visibility.Collapsed;
                        return;
                    }
                }


                browser.Visibility = Visibility.Collapsed;
                grdCallSupport.Visibility = Visibility.Visible;

                // The contact labels are filled only on the fallback path, each time the panel is
                // shown.
                lblSupportEmail.Content = flowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.SupportEmail;
                lblSupportPhone.Content = flowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.SupportPhone;
            }
        }
    }
}
