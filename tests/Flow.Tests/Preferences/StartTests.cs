/*
 * Starts a FlowController after placing files in the common, install and config folders, then
 * checks what the start takes from them. Main is run three times without a confirmed activation,
 * with scripted dialog answers, and each run must exit once and create nothing. Custom settings
 * and checklist XML files are written, then reloaded and checked against the preferences. The
 * finally blocks delete the placed files and restore the AppDomain master path, because tests in
 * the "Schema" collection share it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;
using Flow.Controller;
using Flow.Lib;
using Flow.Lib.Preferences;
using Flow.Lib.Preferences.PreCaptureCheckList;
using Flow.Tests.Controllers;
using Flow.Tests.Schema;
using Flow.View;
using Xunit;

namespace Flow.Tests.Preferences
{
	/// <summary>
	/// The program's start (FlowController's constructor and Main): the installed databases, the
	/// flag files, the activation choice, the activation check, and the custom settings every
	/// screen reads (the pre-capture checklist among them).
	/// </summary>
	[Collection("Schema")]
	public class StartTests
	{
		public StartTests()
		{
			WpfStandIns.Register();
		}

		[Fact]
		public void StartTakesNewInstalledDatabasesFlagFilesAndTheChosenActivation()
		{
			Assert.NotNull(SchemaBed.Master);
			string common = FlowContext.FlowCommonAppDataDirPath;
			// A "New" folder holding a copy of the install master must be gone after the start,
			// and the install file's bytes must be unchanged.
			string newDir = Directory.CreateDirectory(Path.Combine(FlowContext.FlowDbInstallDirPath, "New")).FullName;
			File.Copy(FlowContext.FlowMasterInstallFilePath, Path.Combine(newDir, "FlowMaster.sdf"));
			byte[] installed = File.ReadAllBytes(FlowContext.FlowMasterInstallFilePath);
			// The keys vary in case and spacing. The assertions expect forceflowmaster and
			// importimagesautoassign to be on while ForceFlowServer stays off.
			File.WriteAllText(Path.Combine(common, "settings.txt"), "ForceFlowServer = 1\r\n  forceflowmaster=1 \r\nimportimagesautoassign=1\r\n");
			File.WriteAllText(Path.Combine(common, "choose.txt"), "");
			// The activation file and the master copied below share the suffix "_7". The start
			// must pick both of them, and must also publish that master path in the AppDomain
			// data.
			File.WriteAllText(Path.Combine(common, "Activation_7.dat"), "");
			string tenantMaster = Path.Combine(FlowContext.FlowConfigDirPath, "FlowMaster_7.sdf");
			File.Copy(SchemaBed.MasterPath, tenantMaster, true);
			try
			{
				FlowController fc = ControllerBed.Start();

				Assert.False(Directory.Exists(newDir));
				Assert.Equal(installed, File.ReadAllBytes(FlowContext.FlowMasterInstallFilePath));
				Assert.Equal(new[] { true, false, true }, new[] { fc.ForceFlowMaster, fc.ForceFlowServer, fc.ImportImagesAutoAssign });
				Assert.Equal(Path.Combine(common, "Activation_7.dat"), fc.ActivationKeyFile);
				Assert.Equal(tenantMaster, fc.FlowMasterFile);
				Assert.Equal(tenantMaster, AppDomain.CurrentDomain.GetData("PathToFlowMaster"));
				Assert.NotNull(fc.ProjectController.FlowMasterDataContext);
			}
			finally
			{
				foreach (string file in new[] { "settings.txt", "choose.txt", "Activation_7.dat" })
					File.Delete(Path.Combine(common, file));
				// Restores the master path that later tests read from the AppDomain.
				AppDomain.CurrentDomain.SetData("PathToFlowMaster", SchemaBed.MasterPath);
			}
		}

		/// <summary>
		/// Without an activation the start shows the activation dialog; closing it, or a key the
		/// activation service does not confirm, shuts the program down before anything of it runs.
		/// An activation file that is not XML makes the check throw; the start ends the same way.
		/// </summary>
		[Fact]
		public void StartWithoutAConfirmedActivationShutsTheProgramDown()
		{
			// Each attempt uses a new controller, and each must end the same way.
			foreach (string attempt in new[] { "closed", "key", "corrupt file" })
			{
				bool enterKey = attempt == "key";
				FlowController fc = ControllerBed.Start();
				// WPF allows only one Application per AppDomain, so an existing one is reused.
				Application application = Application.Current ?? new Application();
				new MainWindow(fc.ApplicationPanel);
				int exits = 0;
				ExitEventHandler exit = (s, e) => exits++;
				// The handler is removed after Main, so each attempt counts its own Exit events.
				application.Exit += exit;
				List<string> shown = new List<string>();
				// Dialogs other than activation are answered true. The activation dialog gets a
				// key and true on the "key" attempt, and a null key and a null result otherwise,
				// as if it were closed.
				WpfStandIns.AnswerDialogs(w =>
				{
					shown.Add(((Window)w).Title);
					if (((Window)w).Title != "Flow Activation")
						return true;
					fc.ActivationKey = enterKey ? "ABCD-EFGH-IJKL" : null;
					return enterKey ? true : (bool?)null;
				});
				// A file that is not XML makes the activation check throw before any dialog is
				// shown, so the assertions below expect no activation dialog.
				if (attempt == "corrupt file")
					File.WriteAllText(fc.ActivationKeyFile, "not xml");

				bool started = fc.Main(fc.ApplicationPanel);
				application.Exit -= exit;
				// Deleting the file leaves the next attempt without an activation.
				File.Delete(fc.ActivationKeyFile);

				Assert.False(started);
				Assert.Equal(1, exits);
				Assert.Equal(attempt != "corrupt file", shown.Contains("Flow Activation"));
				// Only an entered key reaches the activation service and its failure dialog.
				Assert.Equal(enterKey, shown.Contains("Internet Activation - Failed"));
				Assert.Null(fc.LabOrderUploader);
				Assert.Null(fc.FlowServer);
			}
		}

		[Fact]
		public void CustomSettingsAreWrittenWhenMissingAndSwitchPreferencesOn()
		{
			string folder = Path.Combine(FlowContext.FlowAppDataDirPath, "CustomSettings");
			string settingsFile = Path.Combine(folder, "CustomSettings.xml");
			string checkListFile = Path.Combine(folder, "PreCaptureCheckList.xml");
			// Without the file the start writes one, and a LoginLength of 4 is then expected.
			File.Delete(settingsFile);
			FlowController fc = ControllerBed.Start();
			Assert.True(File.Exists(settingsFile));
			Assert.Equal(4, fc.ProjectController.CustomSettings.LoginLength);

			// The serialized settings replace the file the start wrote. Force8x10Crop should
			// become the forced crop "8x10 | 10x8", and RemovedLayouts should delete Old.lyt while
			// Kept.lyt stays.
			CustomSettings settings = new CustomSettings { Force8x10Crop = true, TurnOffLabOrderUploader = true, RemovedLayouts = new List<string> { "Old.lyt" } };
			using (StreamWriter writer = new StreamWriter(settingsFile))
				new XmlSerializer(typeof(CustomSettings)).Serialize(writer, settings);
			PreCaptureCheckList checkList = new PreCaptureCheckList();
			checkList.CheckListItems.Add(new CheckListItem { Description = "Lights on" });
			using (StreamWriter writer = new StreamWriter(checkListFile))
				new XmlSerializer(typeof(PreCaptureCheckList)).Serialize(writer, checkList);
			File.WriteAllText(Path.Combine(FlowContext.FlowLayoutsDirPath, "Old.lyt"), "");
			File.WriteAllText(Path.Combine(FlowContext.FlowLayoutsDirPath, "Kept.lyt"), "");
			try
			{
				fc.ProjectController.LoadCustomSettings();

				PreferenceManager prefs = fc.ProjectController.FlowMasterDataContext.PreferenceManager;
				Assert.Equal("8x10 | 10x8", prefs.Capture.ForcedCrop);
				Assert.True(prefs.Application.TurnOffLabOrderUploader);
				Assert.False(File.Exists(Path.Combine(FlowContext.FlowLayoutsDirPath, "Old.lyt")));
				Assert.True(File.Exists(Path.Combine(FlowContext.FlowLayoutsDirPath, "Kept.lyt")));
				Assert.Equal(new[] { "Lights on" }, fc.ProjectController.PreCaptureCheckList.CheckListItems.Select(i => i.Description));
			}
			finally
			{
				// Both files are removed so later starts write the defaults again.
				File.Delete(settingsFile);
				File.Delete(checkListFile);
			}
		}
	}
}
