/*
 * Hosts a WebView2 browser that shows the change-log page whose address comes from application
 * settings. The browser is set up when the panel loads or first becomes visible. After that, every
 * time it becomes visible it is pointed back at that address.
 */
using Flow.Controller.Project;
using Flow.Lib;
using Flow.View.Project.Base;
using Microsoft.Web.WebView2.Core;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace Flow.View.Project
{
	/// <summary>
	/// Interaction logic for FlowChangeLogPanel.xaml
	/// </summary>
	public partial class FlowChangeLogPanel : ProjectPanelBase
	{
		public FlowChangeLogPanel()
		{
			InitializeComponent();

			browser.SourceChanged += Browser_SourceChanged;
		}

		private void Browser_SourceChanged(object sender, CoreWebView2SourceChangedEventArgs e)
		{
		}

		/// <summary>
		/// Set only after InitWebviewAsync finishes without an exception; while it is false, a
		/// visibility change starts setup instead of navigating.
		/// </summary>
		bool initied = false;

		private void _this_Loaded(object sender, RoutedEventArgs e)
		{
			InitWebviewAsync();
		}

		async void InitWebviewAsync()
		{
			try
			{
				var currentDllPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
				// The WebView2 user data folder is placed in the application's temp directory.
				var environment = await CoreWebView2Environment.CreateAsync(null, FlowContext.FlowTempDirPath);
				if (browser != null)
				{
					// The core must exist before Source is assigned, so navigation waits for this
					// call.
					await browser.EnsureCoreWebView2Async(environment);
					string defaultSource = Flow.Properties.Settings.Default.ChangeLogUrl;
					browser.Source = new Uri(defaultSource);
				}

				initied = true;
			}
			catch (Exception)
			{
			}
		}


		private void browser_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (browser.IsVisible)
			{
				if (!initied)
				{
					InitWebviewAsync();
					return;
				}

				// Reassigning Source whenever the panel is shown returns the browser to the
				// configured change-log address.
				string defaultSource = Flow.Properties.Settings.Default.ChangeLogUrl;
				browser.Source = new Uri(defaultSource); ;
			}
		}

		[System.Runtime.InteropServices.ComVisible(true)]
		public class ScriptingHelper
		{
			public void ShowMessage(string message)
			{
				MessageBox.Show(message);
			}
		}
	}
}
