/*
 * Edits the organization structure of a project template. Two lists, of organizational unit types
 * and subject types, are filtered by the organization type chosen in a combo box. Each list has
 * Add, Save and Cancel buttons backed by a private current object that a description text box
 * edits. Items dropped onto the tree become nodes whose Tag holds the dropped object, giving a
 * hierarchy of units with subject types as leaves. The tree is rebuilt from the template's stored
 * structure whenever the template changes, and SaveOrgStructureFromTreeView writes it back from
 * the root down.
 */
using Flow.Schema.LinqModel.DataContext;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Flow.View.Project.ProjectTemplate.Base;
namespace Flow.View.Project.ProjectTemplate
{
	/// <summary>
	/// Interaction logic for OrganizationPanel.xaml
	/// </summary>
	public partial class OrganizationPanel : ProjectTemplatePanelBase
	{
		/// <summary>
		/// The object the description text box is editing: a new instance with ID 0 after Add,
		/// otherwise the item selected in the list.
		/// </summary>
		private OrganizationalUnitType _currentOrganizationalUnitType;
		private SubjectType _currentSubjectType;

		public OrganizationPanel() : base()
		{
			InitializeComponent();
		}

		protected override void OnCurrentProjectTemplateChanged()
		{
			if (CurrentProjectTemplate != null)
			{
				SetTreeViewFromOrgStructure();
			}
		}

		private void RefreshOrganizationTypeChildren()
		{
			// The int cast of SelectedValue needs a selection; with index -1 both lists keep their
			// previous contents.
			if (cmbOrganizationType.SelectedIndex > -1)
			{
				int orgTypeID = (int)cmbOrganizationType.SelectedValue;
				this.RefreshOrganizationalUnitTypeList(orgTypeID);
				this.RefreshSubjectTypeList(orgTypeID);
			}
		}

		private void RefreshOrganizationalUnitTypeList(int organizationTypeID)
		{
			// Selecting index 0 fires lstOrganizationalUnitType_SelectionChanged, which loads the
			// first item's description into the text box.
			lstOrganizationalUnitType.ItemsSource = from u in FlowMasterDataContext.OrganizationalUnitTypeList where u.OrganizationTypeID == organizationTypeID select u;
			if (lstOrganizationalUnitType.Items.Count > 0)
			{
				lstOrganizationalUnitType.SelectedIndex = 0;
			}
		}

		private void RefreshSubjectTypeList(int organizationTypeID)
		{
			lstSubjectType.ItemsSource = from s in FlowMasterDataContext.SubjectTypeList where s.OrganizationTypeID == organizationTypeID select s;
			if (lstSubjectType.Items.Count > 0)
			{
				lstSubjectType.SelectedIndex = 0;
			}
		}

		private void cmbOrganizationType_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			RefreshOrganizationTypeChildren();
		}

		private void lstOrganizationalUnitType_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			SynchCurrentOrganizationalUnitTypeWithList();
		}

		private void lstSubjectType_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			SynchCurrentSubjectTypeWithList();
		}

		private void btnAddOrganizationlUnitType_Click(object sender, RoutedEventArgs e)
		{
			// The new unit type joins the data context only on save, so pressing Add and then
			// abandoning the edit leaves the list untouched.
			_currentOrganizationalUnitType = new OrganizationalUnitType();
			txtOrganizationalUnitTypeDesc.Text = "";
		}

		private void btnSaveOrganizationalUnitType_Click(object sender, RoutedEventArgs e)
		{
			// Saving without first pressing Add creates a new unit type instead of failing.
			if (_currentOrganizationalUnitType == null)
			{
				_currentOrganizationalUnitType = new OrganizationalUnitType();
			}
			_currentOrganizationalUnitType.OrganizationalUnitTypeDesc = txtOrganizationalUnitTypeDesc.Text;
			_currentOrganizationalUnitType.OrganizationTypeID = (int)cmbOrganizationType.SelectedValue;
			if (_currentOrganizationalUnitType.OrganizationalUnitTypeID == 0)
			{
				//add only if it's new.  It's already in the list if it is an existing item
				FlowMasterDataContext.OrganizationalUnitTypeList.Add(_currentOrganizationalUnitType);
			}

			// RefreshOrganizationalUnitTypeList then re-queries the list and selects index 0, so
			// the selection and the current object end on the first item of the filtered list.
			lstOrganizationalUnitType.SelectedItem = _currentOrganizationalUnitType;
			RefreshOrganizationalUnitTypeList((int)cmbOrganizationType.SelectedValue);
		}

		private void btnCancelOrganizationalUnitTypeEdit_Click(object sender, RoutedEventArgs e)
		{
			// Cancel discards text box edits by reloading the selected item's description; the
			// entity itself only changes on save.
			SynchCurrentOrganizationalUnitTypeWithList();
		}

		private void SynchCurrentOrganizationalUnitTypeWithList()
		{
			if (lstOrganizationalUnitType.SelectedIndex > -1)
			{
				_currentOrganizationalUnitType = lstOrganizationalUnitType.SelectedItem as OrganizationalUnitType;
				txtOrganizationalUnitTypeDesc.Text = _currentOrganizationalUnitType.OrganizationalUnitTypeDesc;
			}
		}

		private void btnAddSubjectType_Click(object sender, RoutedEventArgs e)
		{
			_currentSubjectType = new SubjectType();
			txtSubjectTypeDesc.Text = "";
		}

		/// <summary>
		/// Follows the same steps as the unit type save: an ID of 0 decides whether the object is
		/// added to SubjectTypeList.
		/// </summary>
		private void btnSaveSubjectType_Click(object sender, RoutedEventArgs e)
		{
			_currentSubjectType.SubjectTypeDesc = txtSubjectTypeDesc.Text;
			_currentSubjectType.OrganizationTypeID = (int)cmbOrganizationType.SelectedValue;
			if (_currentSubjectType.SubjectTypeID == 0)
			{
				//add only if it's new.  It's already in the list if it is an existing item
				FlowMasterDataContext.SubjectTypeList.Add(_currentSubjectType);
			}

			lstSubjectType.SelectedItem = _currentSubjectType;
			RefreshSubjectTypeList((int)cmbOrganizationType.SelectedValue);
		}

		private void btnCancelSubjectTypeEdit_Click(object sender, RoutedEventArgs e)
		{
			SynchCurrentSubjectTypeWithList();
		}

		private void SynchCurrentSubjectTypeWithList()
		{
			if (lstSubjectType.SelectedIndex > -1)
			{
				_currentSubjectType = lstSubjectType.SelectedItem as SubjectType;
				txtSubjectTypeDesc.Text = _currentSubjectType.SubjectTypeDesc;
			}
		}

		/// <summary>
		/// Rebuilds the tree from the stored structure. A template with no structure leaves the
		/// tree empty, which lets a root unit be dropped in.
		/// </summary>
		internal void SetTreeViewFromOrgStructure()
		{
			Flow.Schema.LinqModel.DataContext.ProjectTemplate item = this.CurrentProjectTemplate;
			if (CurrentProjectTemplate.OrganizationalStructure == null)
			{
				trvOrganizationStructure.Items.Clear();
				return;
			}

			trvOrganizationStructure.Items.Clear();
			trvOrganizationStructure.Items.Add(this.NewTreeViewItem(CurrentProjectTemplate.OrganizationalStructure));

		}

		/// <summary>
		/// Recursively maps a stored unit to a node: its subject types come first as leaves, then
		/// its child units as nested subtrees. Each node keeps its data object in Tag for save and
		/// drop to read back. Example: a root with two subject types and one child unit yields a
		/// node with two leaves followed by one expanded branch.
		/// </summary>
		private TreeViewItem NewTreeViewItem(ProjectTemplateOrganizationalUnitType dataItem)
		{
			TreeViewItem item = new TreeViewItem();
			item.Header = dataItem.ProjectTemplateOrganizationalUnitTypeDesc;
			item.Tag = dataItem;
			item.IsExpanded = true;
			foreach (ProjectTemplateSubjectType subjectType in dataItem.ProjectTemplateSubjectTypes) {
				TreeViewItem subjtype = new TreeViewItem();
				subjtype.Header = subjectType.ProjectTemplateSubjectTypeDesc;
				subjtype.Tag = subjectType;
				subjtype.IsExpanded = true;
				item.Items.Add(subjtype);
			}			
			foreach (ProjectTemplateOrganizationalUnitType unit in dataItem.ProjectTemplateOrganizationalUnitTypes)
			{
				//recursively add child items
				item.Items.Add(NewTreeViewItem(unit));
			}
			return item;
		}

		/// <summary>
		/// Only the first top-level node is saved. The tree can hold at most one, because a drop on
		/// the bare TreeView adds a node only when it has no items.
		/// </summary>
		public void SaveOrgStructureFromTreeView()
		{
			if (!trvOrganizationStructure.HasItems)
			{
				return;
			}
			TreeViewItem topLevelItem = trvOrganizationStructure.Items[0] as TreeViewItem;
			ProjectTemplateOrganizationalUnitType rootOrgItem = OrganizationalUnitType.ConvertFrom(topLevelItem.Tag);

			// The root is submitted before the recursion so its ID is set when the children copy
			// it into their parent ID.
			rootOrgItem.ProjectTemplateID = CurrentProjectTemplate.ProjectTemplateID;
			CurrentProjectTemplate.ProjectTemplateOrganizationalUnitTypes.Add(rootOrgItem);
			FlowMasterDataContext.SubmitChanges();

			this.AddOrgStructureItems(topLevelItem, rootOrgItem);
		}

		private void AddOrgStructureItems(TreeViewItem parentItem, ProjectTemplateOrganizationalUnitType parentDataItem)
		{
			foreach (object item in parentItem.Items) {
				TreeViewItem subItem = item as TreeViewItem;
				// A non-null result from SubjectType.ConvertFrom marks a subject-type leaf, which
				// joins the parent unit's subject list. Every other node is treated as a child
				// unit.
				ProjectTemplateSubjectType subjType = SubjectType.ConvertFrom(subItem.Tag);
				if (subjType != null)
				{
					subjType.ProjectTemplateID = parentDataItem.ProjectTemplateID;
					parentDataItem.ProjectTemplateSubjectTypes.Add(subjType);
				}
				else
				{
					//add child organizational units
					ProjectTemplateOrganizationalUnitType childItem = OrganizationalUnitType.ConvertFrom(subItem.Tag);
					childItem.ProjectTemplateID = parentDataItem.ProjectTemplateID;
					childItem.ProjectTemplateOrganizationalUnitTypeParentID = parentDataItem.ProjectTemplateOrganizationalUnitTypeID;
					// Each child unit is submitted before recursing, so its own ID exists when its
					// children read it at the parent-ID step.
					CurrentProjectTemplate.ProjectTemplateOrganizationalUnitTypes.Add(childItem);
					FlowMasterDataContext.SubmitChanges();
					if (subItem.HasItems)
					{
						AddOrgStructureItems(subItem, childItem);
					}
				}
			}
		}

		private void trvOrganizationStructure_Drop(object sender, DragEventArgs e)
		{
			OrganizationalUnitType transferItem = null;
			SubjectType subjectType = null;

			// Accepts an OrganizationalUnitType or a SubjectType carried under the UnicodeText
			// format; any other data ends the drop.
			transferItem = e.Data.GetData(DataFormats.UnicodeText, true) as OrganizationalUnitType;
			if (transferItem == null)
			{
				subjectType = e.Data.GetData(DataFormats.UnicodeText, true) as SubjectType;
				if (subjectType == null)
				{
					return;
				}
			}

			FrameworkElement source = e.Source as FrameworkElement;
			// A drop on the bare tree creates the root only for a unit type and only while the
			// tree is empty. A subject type dropped there falls to the else branch, where source
			// is not a TreeViewItem, so nothing is added.
			if (source.GetType() == typeof(TreeView) && transferItem != null)
			{
				if (!trvOrganizationStructure.HasItems)
				{
					TreeViewItem newItem = new TreeViewItem();
					newItem.Tag = transferItem;
					newItem.Header = transferItem.OrganizationalUnitTypeDesc;
					newItem.IsExpanded = true;
					trvOrganizationStructure.Items.Add(newItem);
				}
			}
			else
			{
				// Dropping on a node appends the item as its child. Subject-type nodes, whether
				// newly dropped or loaded from the template, are leaves and refuse children.
				TreeViewItem parentItem = source as TreeViewItem;
				if (parentItem != null)
				{
					if (parentItem.Tag is SubjectType || parentItem.Tag is ProjectTemplateSubjectType) {
						return; //can not add child items to subject type
					}
					TreeViewItem childItem = new TreeViewItem();
					if (transferItem != null) { 
						childItem.Tag = transferItem;
						childItem.Header = transferItem.OrganizationalUnitTypeDesc;
					} else
					{
						childItem.Tag = subjectType;
						childItem.Header = subjectType.SubjectTypeDesc;
					}
					childItem.IsExpanded = true;
					parentItem.Items.Add(childItem);
				}
			}
		}
	}
}
