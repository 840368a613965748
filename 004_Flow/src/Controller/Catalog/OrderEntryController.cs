using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Flow.Controller.Edit;
using Flow.Controller.Project;
using Flow.Lib.Helpers;
using Flow.Schema.LinqModel.DataContext;
using Flow.View.Catalog;
using NLog;

namespace Flow.Controller.Catalog
{
	/// <summary>
	/// Order entry for the current subject, shared by capture and edit: it carries out what the
	/// order entry panel asks for (packages, catalog options, image options, the image of each
	/// product node) on the subject and saves the project. Keys typed on the panel build a key map;
	/// when it spells a package's map code, that package is added.
	/// </summary>
	public class OrderEntryController
	{
		private static Logger logger = LogManager.GetCurrentClassLogger();

		private string _keyMap = "";
		private bool _scanInProgress;

		public ProjectController ProjectController { get; set; }
		public EditContentController EditContentController { get; set; }
		public OrderEntryPanel OrderEntryPanel { get; private set; }

		public event EventHandler<RoutedEventArgs> CloseOrderEntryRequested = delegate { };

		private FlowProject CurrentFlowProject
		{
			get { return ProjectController.CurrentFlowProject; }
		}

		private Subject CurrentSubject
		{
			get { return CurrentFlowProject.SubjectList.CurrentItem; }
		}

		public void Main(OrderEntryPanel pnl)
		{
			OrderEntryPanel = pnl;
			pnl.DataContext = ProjectController;
			pnl.OrderEntryController = this;

			pnl.AddOrderPackageInvoked += OrderEntryPanel_AddOrderPackageInvoked;
			pnl.AddOrderPackageToAllInvoked += OrderEntryPanel_AddOrderPackageToAllInvoked;
			pnl.DuplicateOrderPackageInvoked += OrderEntryPanel_DuplicateOrderPackageInvoked;
			pnl.RemoveOrderPackageInvoked += OrderEntryPanel_RemoveOrderPackageInvoked;
			pnl.AddCatalogOptionInvoked += OrderEntryPanel_AddCatalogOptionInvoked;
			pnl.RemoveImageOptionInvoked += OrderEntryPanel_RemoveImageOptionInvoked;
			pnl.RemoveSubjectOrderOptionInvoked += OrderEntryPanel_RemoveSubjectOrderOptionInvoked;
			pnl.AssignPreviousImageRequested += OrderEntryPanel_AssignPreviousImageRequested;
			pnl.AssignNextImageRequested += OrderEntryPanel_AssignNextImageRequested;
			pnl.AssignNullImageRequested += OrderEntryPanel_AssignNullImageRequested;
			pnl.CloseOrderEntryRequested += (s, e) => CloseOrderEntryRequested(s, e);
			pnl.ClearKeyHistoryRequested += (s, e) => clearKeyMap();
			pnl.KeyUp += OrderEntryPanel_KeyUp;
		}

		public void SetDefaultFocus()
		{
			if (OrderEntryPanel != null)
				OrderEntryPanel.SetDefaultFocus();
		}

		#region Key map

		public void clearKeyMap()
		{
			_keyMap = "";
			if (OrderEntryPanel != null)
				OrderEntryPanel.lblCurrentKeyMap.Content = "";
		}

		/// <summary>
		/// Letters and digits are added to the key map. A period starts a barcode scan (.pkg. and
		/// the like, which ScanController handles), so keys are ignored until its Return.
		/// </summary>
		private void OrderEntryPanel_KeyUp(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.OemPeriod || e.Key == Key.Decimal)
			{
				_scanInProgress = true;
				clearKeyMap();
				return;
			}
			if (e.Key == Key.Return)
			{
				_scanInProgress = false;
				clearKeyMap();
				return;
			}
			if (_scanInProgress)
				return;

			string typed = KeyText(e.Key);
			if (typed == null)
				return;

			_keyMap += typed;
			OrderEntryPanel.lblCurrentKeyMap.Content = _keyMap;

			if (CurrentFlowProject == null || CurrentFlowProject.FlowCatalog == null || CurrentSubject == null)
				return;
			ProductPackage package = CurrentFlowProject.FlowCatalog.ProductPackages
				.FirstOrDefault(p => !string.IsNullOrEmpty(p.Map) && p.Map.ToLower() == _keyMap);
			if (package != null)
			{
				logger.Info("Key map '{0}' adds package '{1}'", _keyMap, package.ProductPackageDesc);
				AddOrderPackage(package, CurrentSubject);
				clearKeyMap();
			}
		}

		private static string KeyText(Key key)
		{
			if (key >= Key.A && key <= Key.Z)
				return key.ToString().ToLower();
			if (key >= Key.D0 && key <= Key.D9)
				return ((int)(key - Key.D0)).ToString();
			if (key >= Key.NumPad0 && key <= Key.NumPad9)
				return ((int)(key - Key.NumPad0)).ToString();
			return null;
		}

		#endregion

		#region Packages and options

		public OrderPackage AddOrderPackage(ProductPackage package, Subject subject)
		{
			logger.Info("Adding package '{0}' to subject '{1}'", package.ProductPackageDesc, subject.TicketCode);
			OrderPackage orderPackage = subject.AddOrderPackage(package, false);
			subject.FlagForMerge = true;
			subject.ForcePropertyChange("PackageSummary");
			return orderPackage;
		}

		public void AddCatalogOption(FlowCatalogOption catalogOption)
		{
			logger.Info("Adding catalog option '{0}' to the current subject", catalogOption.Map);
			CurrentSubject.AddCatalogOption(catalogOption);
			CurrentSubject.FlagForMerge = true;
			CurrentSubject.ForcePropertyChange("PackageSummary");
		}

		/// <summary>
		/// Records the option picked for a product of a package: its short resource URL (PUD and
		/// SYDEVEX projects; the map ProjectController reconnects options by, NVarChar(16)) and its
		/// group label go on the product option, which is saved with the project.
		/// </summary>
		public void AddImageOption(OrderProductOption productOption, string label, string groupLabel, string resourceURL)
		{
			logger.Info("Option '{0}' of group '{1}' picked ({2})", label, groupLabel, resourceURL ?? "");
			productOption.Map = resourceURL != null && resourceURL.Length < 16 ? resourceURL : null;
			if (!string.IsNullOrEmpty(groupLabel))
				productOption.OptionGroupLabel = groupLabel;
			CurrentFlowProject.FlowProjectDataContext.SubmitChanges();
		}

		private void OrderEntryPanel_AddOrderPackageInvoked(object sender, EventArgs<ProductPackage> e)
		{
			AddOrderPackage(e.Data, CurrentSubject);
		}

		/// <summary>
		/// Adds the package, for the image type given with it, to every subject in the current
		/// filter, then saves once.
		/// </summary>
		private void OrderEntryPanel_AddOrderPackageToAllInvoked(object sender, EventArgs<KeyValuePair<ProductPackage, string>> e)
		{
			List<Subject> subjects = CurrentFlowProject.SubjectList.View.Cast<Subject>().ToList();
			logger.Info("Adding package '{0}' to {1} subjects", e.Data.Key.ProductPackageDesc, subjects.Count);
			foreach (Subject subject in subjects)
			{
				subject.AddOrderPackage(e.Data.Key, true, e.Data.Value, null, false);
				subject.FlagForMerge = true;
			}
			CurrentFlowProject.FlowProjectDataContext.SubmitChanges();
		}

		private void OrderEntryPanel_DuplicateOrderPackageInvoked(object sender, EventArgs<OrderPackage> e)
		{
			CurrentSubject.DuplicateOrderPackage(e.Data);
			CurrentSubject.FlagForMerge = true;
		}

		private void OrderEntryPanel_RemoveOrderPackageInvoked(object sender, EventArgs<OrderPackage> e)
		{
			CurrentSubject.RemoveOrderPackage(e.Data);
			CurrentSubject.FlagForMerge = true;
			CurrentSubject.ForcePropertyChange("PackageSummary");
		}

		private void OrderEntryPanel_AddCatalogOptionInvoked(object sender, EventArgs<FlowCatalogOption> e)
		{
			AddCatalogOption(e.Data);
		}

		private void OrderEntryPanel_RemoveImageOptionInvoked(object sender, EventArgs<OrderImageOption> e)
		{
			CurrentSubject.RemoveCatalogOption(e.Data);
			CurrentFlowProject.FlowProjectDataContext.SubmitChanges();
		}

		private void OrderEntryPanel_RemoveSubjectOrderOptionInvoked(object sender, EventArgs<OrderSubjectOrderOption> e)
		{
			CurrentSubject.RemoveCatalogOption(e.Data);
			CurrentFlowProject.FlowProjectDataContext.SubmitChanges();
		}

		#endregion

		#region Product node images

		private void OrderEntryPanel_AssignPreviousImageRequested(object sender, EventArgs<OrderProductNode> e)
		{
			StepNodeImage(e.Data, -1);
		}

		private void OrderEntryPanel_AssignNextImageRequested(object sender, EventArgs<OrderProductNode> e)
		{
			StepNodeImage(e.Data, 1);
		}

		private void OrderEntryPanel_AssignNullImageRequested(object sender, EventArgs<OrderProductNode> e)
		{
			e.Data.SubjectImage = null;
			CurrentFlowProject.FlowProjectDataContext.SubmitChanges();
		}

		/// <summary>
		/// Moves the node to the subject's previous or next image, wrapping around the image list; a
		/// node without an image starts from the first one.
		/// </summary>
		private void StepNodeImage(OrderProductNode node, int step)
		{
			List<SubjectImage> images = CurrentSubject.SubjectImages.ToList();
			if (images.Count == 0)
				return;
			int index = images.IndexOf(node.SubjectImage);
			index = (index < 0) ? 0 : (index + step + images.Count) % images.Count;
			node.SubjectImage = images[index];
			CurrentFlowProject.FlowProjectDataContext.SubmitChanges();
		}

		#endregion
	}
}
