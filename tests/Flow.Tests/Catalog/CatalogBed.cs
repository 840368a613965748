/*
 * Builds catalog records in the master database for tests. LabCatalog saves a lab catalog with one
 * group of priced products, NewCatalog makes a catalog over such a lab and fills its options, and
 * NewPackage adds a priced package of that catalog's products. Each method saves through
 * SubmitChanges before returning, so callers receive rows already stored. A lab from LabCatalog is
 * what NewCatalog takes, and its products are what NewPackage takes.
 */
using System;
using System.Linq;
using Flow.Schema.LinqModel.DataContext;

namespace Flow.Tests.Catalog
{
	/// <summary>
	/// Catalogs in the master database, made the way the catalog editor saves them
	/// (FlowCatalogController's add and save, ProductPackageController's add package and add
	/// product), on a lab catalog as its download leaves it.
	/// </summary>
	public static class CatalogBed
	{
		/// <summary>
		/// Only grows, so every key handed out differs from earlier ones. The first LabCatalog call
		/// with two labels gives lab and group 1100 and products 1101 and 1102; the next call
		/// starts at 1202.
		/// </summary>
		static int key = 1000;

		/// <summary>
		/// A lab catalog with one product group holding products of the given labels.
		/// </summary>
		public static NordaTiaCatalog LabCatalog(FlowMasterDataContext fmdc, params string[] productLabels)
		{
			key += 100;
			NordaTiaCatalog lab = new NordaTiaCatalog { PrimaryKey = key, Label = "Lab Prints " + key, ResourceURL = "https://lab.invalid/catalog/" + key };
			NordaTiaProductGroup group = new NordaTiaProductGroup { PrimaryKey = key, Label = "Prints", NordaTiaCatalog = lab };
			foreach (string label in productLabels)
			{
				NordaTiaProduct product = new NordaTiaProduct { PrimaryKey = ++key, Label = label, Price = 1.25m, SKU = "SKU-" + label, Map = label, ResourceURL = "p" + key };
				lab.NordaTiaProducts.Add(product);
				group.NordaTiaProducts.Add(product);
			}
			// Only the lab is inserted; the group and products are linked to it and go in with it.
			fmdc.NordaTiaCatalogs.InsertOnSubmit(lab);
			fmdc.SubmitChanges();
			return lab;
		}

		public static FlowCatalog NewCatalog(FlowMasterDataContext fmdc, string desc, decimal taxRate, NordaTiaCatalog lab)
		{
			fmdc.FlowCatalogList.CreateNew();
			FlowCatalog catalog = fmdc.FlowCatalogList.CurrentItem;
			catalog.FlowCatalogDesc = desc;
			catalog.TaxRate = taxRate;
			catalog.NordaTiaCatalog = lab;
			catalog.FlowMasterDataContext = fmdc;
			catalog.FlowCatalogGuid = Guid.NewGuid();
			fmdc.FlowCatalogList.CommitNew();
			fmdc.SubmitChanges();
			// Options are filled only after the catalog is saved, from the lab's refreshed option
			// list.
			catalog.NordaTiaCatalog.RefreshCatalogOptionList();
			catalog.InitCatalogOptions(fmdc, catalog.NordaTiaCatalog);
			catalog.RefreshFlowCatalogOptions();
			return catalog;
		}

		public static ProductPackage NewPackage(FlowCatalog catalog, string desc, string map, decimal price, bool taxed, params NordaTiaProduct[] products)
		{
			FlowObservableCollection<ProductPackage> packages = catalog.ProductPackageList;
			packages.CreateNew();
			ProductPackage package = packages.NewItem;
			package.ProductPackageDesc = desc;
			package.Map = map;
			package.Price = price;
			package.Taxed = taxed;
			packages.CommitNew();
			catalog.FlowMasterDataContext.SubmitChanges();
			catalog.RefreshPackageList();
			foreach (NordaTiaProduct product in products)
			{
				catalog.ProductPackageList.CurrentItem.AddItemToPackage(product);
			}
			catalog.FlowMasterDataContext.SubmitChanges();
			return catalog.ProductPackageList.Single(p => p.ProductPackageGuid == package.ProductPackageGuid);
		}
	}
}
