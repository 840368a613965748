/*
 * Wires the catalog dock panel's two editors to the master data context and reacts to their
 * buttons and edit-state changes. The first editor handles the project's own catalogs and the
 * second handles the lab catalogs they are built on. Main must run first: it stores the controller
 * and panel that every handler reads, sets the panel's data context, and subscribes all handlers.
 * Project catalog edits are driven by the button strip's edit states, where each old-to-new
 * transition decides whether to create, commit, cancel, revert or delete, and most paths end in
 * SubmitChanges on the shared context. Lab catalog import runs on a background worker that
 * marshals its view refreshes onto the panel's dispatcher and re-enables the application panel
 * when it completes.
 */
using System;
using AvalonDock;
using NLog;
using Flow.Lib;
using Flow.Lib.Helpers;
using System.Windows;
using System.ComponentModel;
using System.Linq;
using Flow.Lib.Helpers.NordaTia;
using Flow.Schema.LinqModel.DataContext;
using Flow.View.Catalog;
using Flow.View.Dialogs;
using Flow.Schema.Utility;
using System.Xml.Linq;
using Flow.Controls.View.RecordDisplay;

namespace Flow.Controller.Catalog
	{
	/// <summary>
	/// Holds no catalog data of its own; every handler reads and writes
	/// FlowController.ProjectController.FlowMasterDataContext, so all of them act on the same lists
	/// and the same current items.
	/// </summary>
	public class FlowCatalogController
		{
		private static Logger logger = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// Replaced on each import click and then read by CatalogSync and CatalogSync_Completed, so
		/// both depend on an import click having set it first.
		/// </summary>
		private NotificationProgressInfo _notificationInfo;

		internal FlowController FlowController { get; set; }
		internal CatalogDockPanel CatalogDockPanel { get; set; }
		/// <summary>
		/// Dereferences CatalogDockPanel without a check, so it throws before Main has stored a
		/// panel, unlike NordaTiaCatalogPanel below.
		/// </summary>
		internal FlowCatalogEditor FlowCatalogEditor { get { return CatalogDockPanel.FlowCatalogEditor; } }
		/// <summary>
		/// Yields null until Main has stored a panel.
		/// </summary>
		internal NordaTiaCatalogPanel NordaTiaCatalogPanel { get { if (CatalogDockPanel == null) return null; return CatalogDockPanel.NordaTiaCatalogPanel; } }

		public FlowCatalogController()
			{
			}

		/// <summary>
		/// Must be called once before any handler can run; each call adds the handlers to the
		/// events again, so a second call would make every event run its handler twice.
		/// </summary>
		public void Main(FlowController fc, CatalogDockPanel fce)
			{
			FlowController = fc;
			CatalogDockPanel = fce;
			// Bindings inside the panel resolve against the master data context from here on.
			CatalogDockPanel.DataContext = FlowController.ProjectController.FlowMasterDataContext;

			// When the lab catalog list is empty, the lab catalog tab is activated instead of
			// leaving the current tab in front.
			if (!FlowController.ProjectController.FlowMasterDataContext.NordaTiaCatalogList.HasItems)
				CatalogDockPanel.NordaTiaCatalogDocumentContent.SetAsActive();

			// The project catalog editor is wired first; InitializeNordaTiaCatalogEditor also
			// hooks the backup button that lives on FlowCatalogEditor.
			InitializeFlowCatalogEditor();
			InitializeNordaTiaCatalogEditor();


			FlowCatalogEditor.DuplicateCatalogClicked += FlowCatalogEditor_DuplicateCatalogClicked;
			}

		/// <summary>
		/// Copies the clicked catalog through the FlowCatalog copy constructor, adds the copy to
		/// the bound list and queues it for insert on the table, submits, and then reloads the list
		/// from the context.
		/// </summary>
		void FlowCatalogEditor_DuplicateCatalogClicked(object sender, Lib.Helpers.EventArgs<FlowCatalog> e)
			{
			logger.Info("Duplicate Catalog clicked: name='{0}' guid='{1}'", e.Data.FlowCatalogDesc, e.Data.FlowCatalogGuid);

			FlowCatalog fc = new FlowCatalog(e.Data);

			FlowController.ProjectController.FlowMasterDataContext.FlowCatalogList.Add(fc);

			FlowController.ProjectController.FlowMasterDataContext.FlowCatalogs.InsertOnSubmit(fc);

			FlowController.ProjectController.FlowMasterDataContext.SubmitChanges();

			FlowController.ProjectController.FlowMasterDataContext.RefreshFlowCatalogList();

			}

		/// <summary>
		/// Binds the strip to FlowCatalogList; the edit, save and delete handlers below all act on
		/// that list's CurrentItem.
		/// </summary>
		private void InitializeFlowCatalogEditor()
			{
			FlowCatalogEditor.FlowCatalogEditButtonStrip.SetSourceCollection(FlowController.ProjectController.FlowMasterDataContext.FlowCatalogList);
			FlowCatalogEditor.FlowCatalogEditButtonStrip.EditStateChanged += CollectionEditButtonStrip_EditStateChanged;
			FlowCatalogEditor.ConfirmDeleteButton.Click += ConfirmDeleteButton_Click;
			FlowCatalogEditor.CancelDeleteButton.Click += CancelDeleteButton_Click;
			FlowCatalogEditor.CreateProductPackageButton.Click += CreateProductPackageButton_Click;
			FlowCatalogEditor.EditItemInvoked += ProductCatalogEditor_EditItemInvoked;
			FlowCatalogEditor.DeleteItemInvoked += ProductCatalogEditor_DeleteItemInvoked;
			FlowCatalogEditor.SaveChangesInvoked += FlowCatalogEditor_SaveChangesInvoked;
			}

		/// <summary>
		/// Submits every pending change on the shared data context, not only changes made through
		/// this editor.
		/// </summary>
		void FlowCatalogEditor_SaveChangesInvoked(object sender, EventArgs e)
			{
			FlowController.ProjectController.FlowMasterDataContext.SubmitChanges();
			}

		/// <summary>
		/// Acts on the pair of old and new state. From Browse it opens the add, edit or delete UI;
		/// from AddNew it validates, then commits or cancels the new catalog; from Edit it saves or
		/// reverts; leaving Delete hides the prompt. Any pair not listed does nothing. Several
		/// branches end by setting the strip back to Browse and hiding the edit fields.
		/// </summary>
		private void CollectionEditButtonStrip_EditStateChanged(object sender, EditStateChangedEventArgs e)
			{
			switch (e.OldEditState)
				{
				case EditState.Browse:
					switch (e.NewEditState)
						{
						case EditState.AddNew:
							FlowCatalogEditor.EditingControlsEnabled = true;
							// CreateNew makes a blank current item; the AddNew branch below later
							// keeps it with CommitNew or drops it with CancelNew.
							FlowController.ProjectController.FlowMasterDataContext.FlowCatalogList.CreateNew();
							FlowCatalogEditor.addEditFlowCatalogFields.Visibility = Visibility.Visible;
							// With the first lab catalog preselected, the Save check on the combo
							// box fails only if the selection is cleared or nothing can be
							// selected.
							FlowCatalogEditor.NordaTiaCatalogsComboBox.SelectedIndex = 0;
							FlowCatalogEditor.FlowCatalogDescriptionTextBox.Focus();
							// Save starts enabled only when the description box already has text,
							// so for a blank new item it starts disabled.
							if (FlowCatalogEditor.FlowCatalogDescriptionTextBox.Text.Length > 0)
								{
								FlowCatalogEditor.FlowCatalogEditButtonStrip.IsSaveEnabled = true;
								}
							else
								{
								FlowCatalogEditor.FlowCatalogEditButtonStrip.IsSaveEnabled = false;
								}
							break;
						case EditState.Edit:
							FlowCatalogEditor.addEditFlowCatalogFields.Visibility = Visibility.Visible;
							FlowCatalogEditor.FlowCatalogDescriptionTextBox.Focus();
							FlowCatalogEditor.EditingControlsEnabled = true;
							if (FlowCatalogEditor.FlowCatalogDescriptionTextBox.Text.Length > 0)
								{
								FlowCatalogEditor.FlowCatalogEditButtonStrip.IsSaveEnabled = true;
								}
							else
								{
								FlowCatalogEditor.FlowCatalogEditButtonStrip.IsSaveEnabled = false;
								}
							break;
						case EditState.Delete:
							FlowCatalogEditor.DeleteConfirmationPrompt.Visibility = Visibility.Visible;
							break;
						default:
							break;
						}
					break;
				case EditState.AddNew:
					switch (e.NewEditState)
						{
						case EditState.Save:
							// A new catalog needs a non-empty description and a selected lab
							// catalog. Failing either check shows a message and calls CancelNew
							// rather than returning to editing, so whatever was entered is
							// discarded.
							if (FlowController.ProjectController.FlowMasterDataContext.FlowCatalogList.CurrentItem.FlowCatalogDesc == null || FlowController.ProjectController.FlowMasterDataContext.FlowCatalogList.CurrentItem.FlowCatalogDesc.Length < 1)
								{
								FlowMessageBox mb = new FlowMessageBox("Flow Catalog", "You Must fill in the Description field");
								mb.CancelButtonVisible = false;
								mb.ShowDialog();
								FlowController.ProjectController.FlowMasterDataContext.FlowCatalogList.CancelNew();
								FlowCatalogEditor.EditingControlsEnabled = false;
								FlowCatalogEditor.FlowCatalogEditButtonStrip.EditState = EditState.Browse;
								}
							else if (FlowCatalogEditor.NordaTiaCatalogsComboBox.SelectedItem == null || FlowCatalogEditor.NordaTiaCatalogsComboBox.SelectedIndex == -1)
								{
								FlowMessageBox mb = new FlowMessageBox("Flow Catalog", "You Must select a lab catalog");
								mb.CancelButtonVisible = false;
								mb.ShowDialog();
								FlowController.ProjectController.FlowMasterDataContext.FlowCatalogList.CancelNew();
								FlowCatalogEditor.EditingControlsEnabled = false;
								FlowCatalogEditor.FlowCatalogEditButtonStrip.EditState = EditState.Browse;
								}
							else
								{
								// The context reference and a new GUID are set on the item before
								// CommitNew and SubmitChanges, so the stored row carries both.
								FlowController.ProjectController.FlowMasterDataContext.FlowCatalogList.CurrentItem.FlowMasterDataContext = FlowController.ProjectController.FlowMasterDataContext;
								FlowController.ProjectController.FlowMasterDataContext.FlowCatalogList.CurrentItem.FlowCatalogGuid = Guid.NewGuid();
								FlowController.ProjectController.FlowMasterDataContext.FlowCatalogList.CommitNew();
								FlowController.ProjectController.FlowMasterDataContext.SubmitChanges();
								FlowCatalogEditor.EditingControlsEnabled = false;
								FlowCatalogEditor.FlowCatalogEditButtonStrip.EditState = EditState.Browse;
								// After the save, the catalog's options are built from its lab
								// catalog: the lab option list is refreshed, the project catalog's
								// options are initialized from it and refreshed, then rebound to
								// the option list control.
								FlowController.ProjectController.FlowMasterDataContext.FlowCatalogList.CurrentItem.NordaTiaCatalog.RefreshCatalogOptionList();
								FlowController.ProjectController.FlowMasterDataContext.FlowCatalogList.CurrentItem.InitCatalogOptions(
																FlowController.ProjectController.FlowMasterDataContext, FlowController.ProjectController.FlowMasterDataContext.FlowCatalogList.CurrentItem.NordaTiaCatalog);
								FlowController.ProjectController.FlowMasterDataContext.FlowCatalogList.CurrentItem.RefreshFlowCatalogOptions();
								FlowCatalogEditor.CatalogOptionList.ItemsSource = FlowController.ProjectController.FlowMasterDataContext.FlowCatalogList.CurrentItem.FlowCatalogOptionList;
								FlowCatalogEditor.CatalogOptionList.UpdateLayout();
								FlowCatalogEditor.addEditFlowCatalogFields.Visibility = Visibility.Collapsed;
								}
							break;
						case EditState.Cancel:
							FlowController.ProjectController.FlowMasterDataContext.FlowCatalogList.CancelNew();
							FlowCatalogEditor.EditingControlsEnabled = false;
							FlowCatalogEditor.FlowCatalogEditButtonStrip.EditState = EditState.Browse;
							FlowCatalogEditor.addEditFlowCatalogFields.Visibility = Visibility.Collapsed;
							break;
						default:
							break;
						}
					break;
				case EditState.Edit:
					switch (e.NewEditState)
						{
						case EditState.Save:
							// No commit call is made on the list here; the edited item is
							// persisted by SubmitChanges alone.
							FlowController.ProjectController.FlowMasterDataContext.SubmitChanges();
							FlowCatalogEditor.EditingControlsEnabled = false;
							FlowCatalogEditor.FlowCatalogEditButtonStrip.EditState = EditState.Browse;
							FlowCatalogEditor.addEditFlowCatalogFields.Visibility = Visibility.Collapsed;

							break;
						case EditState.Cancel:
							// Cancel undoes the edit in three steps: the list's current item, then
							// the context's pending changes, then a reload of the list so the view
							// shows the stored rows.
							FlowController.ProjectController.FlowMasterDataContext.FlowCatalogList.RevertCurrent();
							FlowController.ProjectController.FlowMasterDataContext.Revert();
							FlowController.ProjectController.FlowMasterDataContext.RefreshFlowCatalogList();
							FlowCatalogEditor.EditingControlsEnabled = false;
							FlowCatalogEditor.FlowCatalogEditButtonStrip.EditState = EditState.Browse;
							FlowCatalogEditor.addEditFlowCatalogFields.Visibility = Visibility.Collapsed;
							break;
						default:
							break;
						}
					break;
				case EditState.Delete:
					// Leaving Delete for any state hides the prompt; both the confirm and cancel
					// buttons leave it by setting Browse.
					FlowCatalogEditor.DeleteConfirmationPrompt.Visibility = Visibility.Collapsed;
					break;
				default:
					break;
				}
			}

		private void ConfirmDeleteButton_Click(object sender, RoutedEventArgs e)
			{
			logger.Info("Clicked Confirm Delete button");
			// The context reference is set before PrepareDelete, which runs before the item is
			// removed from the list and the deletion is submitted.
			FlowController.ProjectController.FlowMasterDataContext.FlowCatalogList.CurrentItem.FlowMasterDataContext = FlowController.ProjectController.FlowMasterDataContext;

			FlowController.ProjectController.FlowMasterDataContext.FlowCatalogList.CurrentItem.PrepareDelete();

			FlowController.ProjectController.FlowMasterDataContext.FlowCatalogList.DeleteCurrent();

			FlowController.ProjectController.FlowMasterDataContext.SubmitChanges();

			FlowCatalogEditor.FlowCatalogEditButtonStrip.EditState = EditState.Browse;
			}

		private void CancelDeleteButton_Click(object sender, RoutedEventArgs e)
			{
			logger.Info("Clicked Cancel Delete button");

			FlowCatalogEditor.FlowCatalogEditButtonStrip.EditState = EditState.Browse;
			}

		private void CreateProductPackageButton_Click(object sender, RoutedEventArgs e)
			{
			logger.Info("Clicked Create Product Package button");

			((sender as System.Windows.Controls.Button).DataContext as FlowMasterDataContext).FlowCatalogList.CurrentItem.RefreshPackageList();

			// The product view opens only when the catalog strip is in neither Edit nor AddNew;
			// otherwise the user is told to save or cancel first.
			if (FlowCatalogEditor.FlowCatalogEditButtonStrip.EditState == EditState.Edit || FlowCatalogEditor.FlowCatalogEditButtonStrip.EditState == EditState.AddNew)
				{
				FlowMessageBox mb = new FlowMessageBox("Edit in Progress", "You are currently adding or editing a catalog.\n\nYou must Save or Cancel before you can add/edit packages.");
				mb.CancelButtonVisible = false;
				mb.ShowDialog();
				}
			else
				{
				FlowController.Product();
				}
			}

		private void ProductCatalogEditor_EditItemInvoked(object sender, Lib.Helpers.EventArgs<ProductPackage> e)
			{
			// e.Data is not read; the handler only switches to the product view.
			FlowController.Product();
			}

		private void ProductCatalogEditor_DeleteItemInvoked(object sender, Lib.Helpers.EventArgs<ProductPackage> e)
			{
			// Removes the given package from the current project catalog; nothing here asks for
			// confirmation or calls SubmitChanges.
			FlowController.ProjectController.FlowMasterDataContext.FlowCatalogList.CurrentItem.DeleteProductPackage(e.Data);
			}

		private void InitializeNordaTiaCatalogEditor()
			{
			// Binds the lab catalog strip to NordaTiaCatalogList and subscribes the retrieve,
			// import and delete buttons. Clear catalogs and delete unused products each get a
			// show, cancel and confirm handler.
			NordaTiaCatalogPanel.DataContext = FlowController.ProjectController.FlowMasterDataContext;
			NordaTiaCatalogPanel.NordaTiaCatalogEditButtonStrip.SetSourceCollection(FlowController.ProjectController.FlowMasterDataContext.NordaTiaCatalogList);
			NordaTiaCatalogPanel.NordaTiaCatalogEditButtonStrip.EditStateChanged += NordaTiaCatalogEditButtonStrip_EditStateChanged;
			NordaTiaCatalogPanel.RetrieveNordaTiaCatalogListButton.Click += RetrieveNordaTiaCatalogListButton_Click;
			NordaTiaCatalogPanel.ImportNordaTiaCatalogsButton.Click += ImportNordaTiaCatalogsButton_Click;
			NordaTiaCatalogPanel.ConfirmDeleteButton.Click += NordaTiaCatalogConfirmDeleteButton_Click;
			NordaTiaCatalogPanel.CancelDeleteButton.Click += NordaTiaCatalogCancelDeleteButton_Click;
			NordaTiaCatalogPanel.ClearCatalogsButton.Click += ClearCatalogsButton_Click;
			NordaTiaCatalogPanel.CancelClearCatalogsButton.Click += CancelClearCatalogsButton_Click;
			NordaTiaCatalogPanel.ConfirmClearCatalogsButton.Click += ConfirmClearCatalogsButton_Click;
			// This button sits on the project catalog editor but is wired here with the lab
			// catalog buttons.
			FlowCatalogEditor.btnBackupCatalogs.Click += btnBackupCatalogs_Click;
			NordaTiaCatalogPanel.DeleteUnusedProductsButton.Click += DeleteUnusedProductsButton_Click;
			NordaTiaCatalogPanel.CancelDeleteUnusedProductsButton.Click += CancelDeleteUnusedProductsButton_Click;
			NordaTiaCatalogPanel.ConfirmDeleteUnusedProductsButton.Click += ConfirmDeleteUnusedProductsButton_Click;
			}

		void btnBackupCatalogs_Click(object sender, RoutedEventArgs e)
			{
            FlowController.BackupCatalogs();
			}

		private void NordaTiaCatalogEditButtonStrip_EditStateChanged(object sender, EditStateChangedEventArgs e)
			{
			// Only the delete prompt follows the strip's state here; add and edit transitions have
			// no effect on lab catalogs.
			switch (e.OldEditState)
				{
				case EditState.Browse:
					if (e.NewEditState == EditState.Delete)
						{
						NordaTiaCatalogPanel.DeleteConfirmationPrompt.Visibility = Visibility.Visible;
						}
					break;
				case EditState.Delete:
					NordaTiaCatalogPanel.DeleteConfirmationPrompt.Visibility = Visibility.Collapsed;
					break;
				default:
					break;
				}
			}

		/// <summary>
		/// Lab catalog source is chosen by the configured base URL: a ".pud" URL or a "sydevex.io" URL
		/// goes to its own controller with a forced update and returns early, and everything else
		/// uses the remote catalog list refresh below.
		/// </summary>
		private void RetrieveNordaTiaCatalogListButton_Click(object sender, RoutedEventArgs e)
			{
			logger.Info("Clicked Retrieve NordaTia Catalog List button");

			if (FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Upload.CatalogRequest.NordaTiaBaseUrl.Contains(".pud"))
				{
				// Each special source gets a new controller built from the base URL and this
				// instance, with forceUpdate set before processing starts.
				PUDCatalogController tmpPud = new PUDCatalogController(FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Upload.CatalogRequest.NordaTiaBaseUrl, this);
				tmpPud.forceUpdate = true;
				tmpPud.ProcessPUD();

				return;
				}
			if (FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Upload.CatalogRequest.NordaTiaBaseUrl.Contains("sydevex.io"))
				{
				SydevexCatalogController tmpSydevex = new SydevexCatalogController(FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Upload.CatalogRequest.NordaTiaBaseUrl, this);
				tmpSydevex.forceUpdate = true;
				tmpSydevex.ProcessSydevexCatalog();

				return;
				}

			// Any exception from the remote list refresh or the deletion loop reaches the catch
			// below and is reported as a connection error, leaving the import button unchanged.
			try
				{

				// A false result means no lab catalogs came back; the user is told and nothing
				// else changes.
				if (!FlowController.ProjectController.FlowMasterDataContext.RefreshRemoteNordaTiaCatalogList())
					{
					var v = new FlowMessageBox("Lab Catalogs", "There are no Lab Catalogs Available");
					v.CancelButtonVisible = false;
					v.ShowDialog();
					logger.Warn("There are no Lab Catalogs Available");
					return;
					}

				// A remote listing marked as deleted is removed locally only when no project
				// catalog refers to it, and each referring project catalog shows its own message.
				// For example, a deleted listing used by two project catalogs gives two messages
				// and is kept, while one used by none is removed.
				if (FlowController.ProjectController.FlowMasterDataContext.RemoteNordaTiaCatalogListDeletes.Count > 0)
					{
					foreach (NordaTiaCatalogListing listing in FlowController.ProjectController.FlowMasterDataContext.RemoteNordaTiaCatalogListDeletes)
						{
						int projectCount = 0;
						foreach (FlowCatalog fc in FlowController.ProjectController.FlowMasterDataContext.FlowCatalogList)
							{
							if (fc.NordaTiaCatalogID == listing.PrimaryKey)
								{
								projectCount++;
                            
								FlowMessageBox mb = new FlowMessageBox("Deleted Lab Products", "You have a catalog that is referencing a deleted lab catalog.\nYou must redo your catalog.\n" + listing.Label);
								mb.CancelButtonVisible = false;
								mb.ShowDialog();

								}
							}
						if (projectCount == 0)
							{
							NordaTiaCatalog iqc;
							iqc = FlowController.ProjectController.FlowMasterDataContext.NordaTiaCatalogList.FirstOrDefault(iq => iq.PrimaryKey == listing.PrimaryKey);
							if (iqc != null)
								{
								// PrepareForDeletion runs before the catalog leaves the bound list
								// and the table, and each removal is submitted by itself inside
								// the loop.
								iqc.PrepareForDeletion(FlowController.ProjectController.FlowMasterDataContext);
								FlowController.ProjectController.FlowMasterDataContext.NordaTiaCatalogList.Remove(iqc);
								FlowController.ProjectController.FlowMasterDataContext.NordaTiaCatalogs.DeleteOnSubmit(iqc);
								FlowController.ProjectController.FlowMasterDataContext.SubmitChanges();
								}
							}
						}
					}
				}
			catch (Exception ex)
				{
				var v = new FlowMessageBox("Lab Catalogs", "There was an error connecting to the catalog server.\nPlease check your catalog settings.\nPreferences -> Remote Connection -> Lab Catalog");
				v.CancelButtonVisible = false;
				v.ShowDialog();

				logger.ErrorException("There was an error connecting to the catalog server",ex);
				return;
				}

			// Import is enabled only after a retrieve that did not throw and left at least one
			// remote catalog in the list.
			if (FlowController.ProjectController.FlowMasterDataContext.RemoteNordaTiaCatalogList.Count() > 0)
				{
				NordaTiaCatalogPanel.ImportNordaTiaCatalogsButton.IsEnabled = true;
				}
			}

		private void ImportNordaTiaCatalogsButton_Click(object sender, RoutedEventArgs e)
			{
			logger.Info("Clicked Import NordaTia Catalogs button");
			// The progress display comes from the StructureMap container and is attached to a new
			// notification that CatalogSync reports through.
			var progressBw = StructureMap.ObjectFactory.GetInstance<IShowsNotificationProgress>();
			_notificationInfo = new NotificationProgressInfo("Catalog Download", "Downloading Catalog...");
			_notificationInfo.NotificationProgress = progressBw;

			// The application panel stays disabled until CatalogSync_Completed turns it back on.
			FlowController.ApplicationPanel.IsEnabled = false;

			var iqcCollection = FlowController.ProjectController.FlowMasterDataContext.NordaTiaCatalogList;

			// CatalogSync runs on the background worker, and CatalogSync_Completed is passed to
			// run when it finishes.
			FlowBackgroundWorkerManager.RunWorker(CatalogSync, CatalogSync_Completed);

			}

		/// <summary>
		/// Imports the marked remote catalogs, passing the notification and the panel's dispatcher,
		/// then submits and refreshes the current lab catalog's products before rebuilding the
		/// views on the UI thread.
		/// </summary>
		void CatalogSync(object sender, DoWorkEventArgs e)
			{
			FlowController.ProjectController.FlowMasterDataContext.ImportMarkedRemoteNordaTiaCatalogs(
		   this._notificationInfo, this.CatalogDockPanel.Dispatcher);

			FlowController.ProjectController.FlowMasterDataContext.SubmitChanges();

			// CurrentItem is null when no lab catalog was loaded or selected before the import.
			if (FlowController.ProjectController.FlowMasterDataContext.NordaTiaCatalogList.CurrentItem != null)
				FlowController.ProjectController.FlowMasterDataContext.NordaTiaCatalogList.CurrentItem.RefreshProductList();

			// Dispatcher.Invoke is synchronous, so the notification below completes only after the
			// lab list and product groups have been rebound.
			CatalogDockPanel.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background
			   , new Action(delegate
			   {
				   FlowController.ProjectController.FlowMasterDataContext.UpdateNordaTiaCatalogList();
				   if (FlowController.ProjectController.FlowMasterDataContext.NordaTiaCatalogList.CurrentItem != null)
					   FlowController.ProjectController.FlowMasterDataContext.NordaTiaCatalogList.CurrentItem.RefreshProductList();

				   // Setting ItemsSource to null before assigning the current item's product
				   // groups makes the list drop its old items and rebuild them from the new
				   // source.
				   NordaTiaCatalogPanel.CatalogProductGroupList.ItemsSource = null;
				   NordaTiaCatalogPanel.CatalogProductGroupList.UpdateLayout();

				   // With no current lab catalog the product group list is left empty.
				   if (FlowController.ProjectController.FlowMasterDataContext.NordaTiaCatalogList.CurrentItem != null)
					   NordaTiaCatalogPanel.CatalogProductGroupList.ItemsSource = FlowController.ProjectController.FlowMasterDataContext.NordaTiaCatalogList.CurrentItem.NordaTiaProductGroups;
				   NordaTiaCatalogPanel.CatalogProductGroupList.UpdateLayout();
				   FlowController.ProjectController.FlowMasterDataContext.UpdateNordaTiaCatalogList();
				   if (FlowController.ProjectController.FlowMasterDataContext.NordaTiaCatalogList.CurrentItem != null)
					   FlowController.ProjectController.FlowMasterDataContext.NordaTiaCatalogList.CurrentItem.RefreshProductList();
				   NordaTiaCatalogPanel.CatalogProductGroupList.UpdateLayout();

			   }));


			_notificationInfo.Complete("Finished downloading catalog");
			}

		/// <summary>
		/// Receives the worker result, with e.Error set if CatalogSync threw. On error the
		/// notification is completed with error text, because CatalogSync may not have reached its
		/// own Complete call, and a message is shown. Whatever the result, the current product list
		/// is refreshed and the application panel is re-enabled.
		/// </summary>
		void CatalogSync_Completed(object sender, RunWorkerCompletedEventArgs e)
			{
			Console.Write("-----------------\n-----------------\n" +
			   "DONE WITH CATALOG SYNC\n" +
			   "-----------------\n-----------------\n"
				 );
			if (e.Error != null)
				{
				logger.ErrorException("Error importing lab catalogs", e.Error);
				_notificationInfo.Complete("Error downloading catalog");
				FlowMessageBox mb = new FlowMessageBox("Lab Catalogs", "There was an error importing the lab catalogs.");
				mb.CancelButtonVisible = false;
				mb.ShowDialog();
				}
			if (FlowController.ProjectController.FlowMasterDataContext.NordaTiaCatalogList.CurrentItem != null)
				{
				FlowController.ProjectController.FlowMasterDataContext.NordaTiaCatalogList.CurrentItem.RefreshProductList();
				}
			FlowController.ApplicationPanel.IsEnabled = true;
			}

		void CatalogUpdate_Worker(object sender, DoWorkEventArgs e)
			{
			}

		private void NordaTiaCatalogConfirmDeleteButton_Click(object sender, RoutedEventArgs e)
			{
			logger.Info("Clicked NordaTia Catalog Confirm Delete button");
			// The data context deletes the current lab catalog itself; returning the strip to
			// Browse then hides the prompt through the edit-state handler.
			FlowController.ProjectController.FlowMasterDataContext.DeleteCurrentNordaTiaCatalog();
			NordaTiaCatalogPanel.NordaTiaCatalogEditButtonStrip.EditState = EditState.Browse;
			}

		private void NordaTiaCatalogCancelDeleteButton_Click(object sender, RoutedEventArgs e)
			{
			logger.Info("Clicked NordaTia Catalog Cancel Delete button");
			NordaTiaCatalogPanel.NordaTiaCatalogEditButtonStrip.EditState = EditState.Browse;
			}

		private void ClearCatalogsButton_Click(object sender, RoutedEventArgs e)
			{
			logger.Info("Clicked Clear Catalogs button");
			// Clearing catalogs and deleting unused products both confirm in two steps: this
			// button only shows a confirm panel, and the action runs from that panel's confirm
			// button.
			NordaTiaCatalogPanel.ClearCatalogsConfirmPanelVisibility = Visibility.Visible;
			}

		private void CancelClearCatalogsButton_Click(object sender, RoutedEventArgs e)
			{
			logger.Info("Clicked Cancel Clear Catalogs button");
			NordaTiaCatalogPanel.ClearCatalogsConfirmPanelVisibility = Visibility.Collapsed;
			}

		private void ConfirmClearCatalogsButton_Click(object sender, RoutedEventArgs e)
			{
			logger.Info("Clicked Confirm Clear Catalogs button");
			// BackUpFlowMasterSdf is called before ClearCatalogs, so the clear starts only after
			// that call returns.
			FlowController.BackUpFlowMasterSdf();
			FlowController.ProjectController.FlowMasterDataContext.ClearCatalogs();
			NordaTiaCatalogPanel.ClearCatalogsConfirmPanelVisibility = Visibility.Collapsed;
			}

		private void DeleteUnusedProductsButton_Click(object sender, RoutedEventArgs e)
			{
			logger.Info("Clicked Delete Unused Products button");
			NordaTiaCatalogPanel.DeleteUnusedProductsConfirmPanelVisibility = Visibility.Visible;
			}

		private void CancelDeleteUnusedProductsButton_Click(object sender, RoutedEventArgs e)
			{
			logger.Info("Clicked Cancel Delete Unused Products button");
			NordaTiaCatalogPanel.DeleteUnusedProductsConfirmPanelVisibility = Visibility.Collapsed;
			}

		private void ConfirmDeleteUnusedProductsButton_Click(object sender, RoutedEventArgs e)
			{
			logger.Info("Clicked Confirm Delete Unused Products button");
			// Unlike the clear action, this confirm ends by calling FlowController.Catalog after
			// hiding the confirm panel.
			FlowController.ProjectController.FlowMasterDataContext.DeleteUnusedProducts();
			NordaTiaCatalogPanel.DeleteUnusedProductsConfirmPanelVisibility = Visibility.Collapsed;
			
			FlowController.Catalog();
			}
		}
	}
