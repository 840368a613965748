/*
 * Checks two ways a studio catalog is reproduced: the FlowCatalog copy constructor, and the XML
 * backup files that the drop-folder install reads back through the five-argument FlowCatalog
 * constructor. The test constructor builds one catalog with one package, which holds one
 * composition of one lab product, so each test can reach every level with Single(). The backup
 * test serializes the four files with XmlSerializer into a fresh temporary folder, reads them back
 * with the same types, and deletes the folder afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Flow.Schema.LinqModel.DataContext;
using Xunit;

namespace Flow.Tests.Catalog
{
    /// <summary>
    /// Duplicating a studio catalog and its XML backup read back by the drop folder
    /// install. The catalog is built in memory, as the rows the master data context
    /// would hand out.
    /// </summary>
    public class CatalogCopyAndBackupTests
    {
        /// <summary>
        /// The lab catalog the studio catalog points at; the install test passes this same object
        /// in as the local lab catalog.
        /// </summary>
        private readonly NordaTiaCatalog _lab;
        private readonly NordaTiaProduct _product;
        private readonly FlowCatalog _catalog;

        public CatalogCopyAndBackupTests()
        {
            _lab = new NordaTiaCatalog { NordaTiaCatalogID = 3, Label = "Lab", PrimaryKey = 7, ResourceURL = "https://lab/catalog" };
            // The product's PrimaryKey and ResourceURL are the only product data the backup stores
            // for a composition, as NordaTiaProductPk and PLICID; the install test expects these
            // to lead back to NordaTiaProductID 5.
            _product = new NordaTiaProduct { NordaTiaProductID = 5, Label = "8x10", PrimaryKey = 90001, ResourceURL = "p810", SKU = "S810", Map = "810" };
            _lab.NordaTiaProducts.Add(_product);
            _catalog = new FlowCatalog { FlowCatalogGuid = Guid.NewGuid(), FlowCatalogDesc = "Spring", TaxRate = 0.07m, NordaTiaCatalog = _lab };
            // The composition below has its own SKU, "old", which differs from the product's
            // "S810", so the copy test can tell which of the two SKUs the copy keeps.
            var package = new ProductPackage { ProductPackageGuid = Guid.NewGuid(), ProductPackageDesc = "Package A", Map = "A", Price = 25m };
            package.ProductPackageCompositions.Add(new ProductPackageComposition { NordaTiaProduct = _product, Quantity = 2, Layout = "two.lyt", SKU = "old" });
            _catalog.ProductPackages.Add(package);
        }

        [Fact]
        public void DuplicateGetsNewGuidsAndCopiesPackagesWithTheLabProducts()
        {
            // The copy is expected to add " (Copy)" to the description, give the catalog and each
            // package new guids, and keep the lab catalog ID, the price and the quantities.
            var copy = new FlowCatalog(_catalog);

            Assert.Equal("Spring (Copy)", copy.FlowCatalogDesc);
            Assert.NotEqual(_catalog.FlowCatalogGuid, copy.FlowCatalogGuid);
            Assert.Equal(3, copy.NordaTiaCatalogID);
            var package = copy.ProductPackages.Single();
            Assert.NotEqual(_catalog.ProductPackages.Single().ProductPackageGuid, package.ProductPackageGuid);
            Assert.Equal(25m, package.Price);
            var composition = package.ProductPackageCompositions.Single();
            Assert.Equal(5, composition.NordaTiaProductID);
            Assert.Equal(2, composition.Quantity);
            // The copy reports the product's SKU and ResourceURL here, not the composition's "old"
            // SKU.
            Assert.Equal("S810", composition.SKU);
            Assert.Equal("p810", composition.PLICID);
        }

        [Fact]
        public void BackupFilesInstallTheCatalogOnTheLabCatalogAgain()
        {
            // A guid in the folder name keeps runs from sharing or reusing a folder.
            string folder = Path.Combine(Path.GetTempPath(), "FlowCatalogBackup-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                // What the backup writes per catalog: catalog, options, packages, compositions.
                var packages = new List<Control_ProductPackage>();
                var comps = new List<Control_ProductPackageComposition>();
                foreach (var package in _catalog.ProductPackages)
                {
                    // Compositions are tied to this package object only through its
                    // ProductPackageGuid, so the guid has to be taken from newPackage once it is
                    // built.
                    var newPackage = new Control_ProductPackage(package, _catalog);
                    packages.Add(newPackage);
                    foreach (var packageComp in package.ProductPackageCompositions)
                        comps.Add(new Control_ProductPackageComposition
                        {
                            ProductPackageGuid = newPackage.ProductPackageGuid,
                            NordaTiaProductPk = packageComp.NordaTiaProduct.PrimaryKey,
                            Quantity = packageComp.Quantity,
                            Layout = packageComp.Layout,
                            PLICID = packageComp.NordaTiaProduct.ResourceURL,
                        });
                }
                Write(Path.Combine(folder, "catalog.xml"), new Control_FlowCatalog(_catalog));
                Write(Path.Combine(folder, "options.xml"), new List<Control_FlowCatalogOption>());
                Write(Path.Combine(folder, "packages.xml"), packages);
                Write(Path.Combine(folder, "comps.xml"), comps);

                // The compositions carry only the product's PrimaryKey, so the lab catalog is
                // passed in for them to be matched against.
                var installed = new FlowCatalog(Read<Control_FlowCatalog>(Path.Combine(folder, "catalog.xml")), _lab,
                    Read<List<Control_FlowCatalogOption>>(Path.Combine(folder, "options.xml")),
                    Read<List<Control_ProductPackage>>(Path.Combine(folder, "packages.xml")),
                    Read<List<Control_ProductPackageComposition>>(Path.Combine(folder, "comps.xml")));

                // Unlike the copy, the install keeps the original guid and the description without
                // a suffix.
                Assert.Equal(_catalog.FlowCatalogGuid, installed.FlowCatalogGuid);
                Assert.Equal("Spring", installed.FlowCatalogDesc);
                Assert.Equal(0.07m, installed.TaxRate);
                var installedPackage = installed.ProductPackages.Single();
                Assert.Equal("A", installedPackage.Map);
                var composition = installedPackage.ProductPackageCompositions.Single();
                Assert.Equal(5, composition.NordaTiaProductID);
                Assert.Equal("two.lyt", composition.Layout);
                Assert.Equal(2, composition.Quantity);
            }
            finally
            {
                // The folder is deleted recursively in finally, so it is removed even when an
                // assertion fails.
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// File.Create truncates an existing file, so a second write to the same name replaces the
        /// first.
        /// </summary>
        private static void Write<T>(string file, T value)
        {
            using (var writer = File.Create(file))
                new XmlSerializer(typeof(T)).Serialize(writer, value);
        }

        /// <summary>
        /// The type argument must match the one used in Write, because XmlSerializer reads back
        /// only the root type it was built for.
        /// </summary>
        private static T Read<T>(string file)
        {
            using (var reader = File.OpenRead(file))
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
        }
    }
}
