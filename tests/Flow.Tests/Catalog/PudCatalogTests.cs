/*
 * Seeds the master database with a lab catalog whose units and options already match every entry
 * of a .pud file, serves that file from a local HTTP listener, and runs PUDCatalogController's
 * sync step by reflection. The sync is expected to take the catalog's ModifyDate from the
 * Last-Modified header, product sizes and labels from the units, and options with their kind and
 * price from the RiplynxOption entries. The theory runs once with the invariant culture and once
 * with German, where the decimal separator is a comma, to show that the file's decimals are read
 * independently of the thread culture.
 */
using System;
using System.Data.SqlServerCe;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Flow.Controller;
using Flow.Controller.Catalog;
using Flow.Schema.LinqModel.DataContext;
using Flow.Tests.Controllers;
using Flow.Tests.Lib;
using Flow.Tests.Schema;
using Xunit;

namespace Flow.Tests.Catalog
{
	/// <summary>
	/// A lab catalog kept as a .pud file on the catalog server ("Retrieve" with a .pud
	/// address: PUDCatalogController with a forced update). Its sync hands every row it adds to
	/// the catalog screen's lists through Dispatcher.Invoke, which under Mono never returns, so
	/// only a refresh of a catalog whose rows are all there runs; the sync is the worker step the
	/// controller starts.
	/// </summary>
	[Collection("Schema")]
	public class PudCatalogTests
	{
		/// <summary>
		/// string.Format puts the per-run id into each Map, so the maps are unique to the run and
		/// match the ResourceURLs the test seeds.
		/// </summary>
		const string Pud = @"<Riplynx xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance'>
  <Unit><Description>8x10 Print</Description><X>8</X><Y>10</Y><Map>U810-{0}</Map></Unit>
  <Unit><Description>Wallets</Description><X>2.5</X><Y>3.5</Y><Map>UWAL-{0}</Map></Unit>
  <RiplynxOption><Map>BG-{0}</Map><Description>Backdrop</Description><Cost>4.50</Cost>
    <Primitive><PrimitivesArray><anyType><PrimitiveObject xsi:type='BackgroundImage'><Filename>Backgrounds/blue.jpg</Filename></PrimitiveObject></anyType></PrimitivesArray></Primitive></RiplynxOption>
  <RiplynxOption><Map>CM-{0}</Map><Description>Colour managed</Description><Cost>1</Cost>
    <Primitive><PrimitivesArray><anyType><PrimitiveObject xsi:type='ColorManagement' /></anyType></PrimitivesArray></Primitive></RiplynxOption>
</Riplynx>";

		public PudCatalogTests()
		{
			WpfStandIns.Register();
		}

		[Theory]
		[InlineData("")]
		[InlineData("de-DE")]
		public void ARefreshTakesUnitsAndOptionsFromThePudAndItsDate(string culture)
		{
			FlowController fc = ControllerBed.Start();
			FlowMasterDataContext fmdc = fc.ProjectController.FlowMasterDataContext;
			string id = Guid.NewGuid().ToString("N");
			string name = "lab-" + id + ".pud";
			// The old ModifyDate is replaced only if the refresh takes the date from the served
			// file.
			NordaTiaCatalog catalog = new NordaTiaCatalog { Label = name, PrimaryKey = name.GetHashCode(), ModifyDate = new DateTime(2020, 1, 1) };
			NordaTiaProductGroup units = new NordaTiaProductGroup { Label = "Units", NordaTiaCatalog = catalog };
			// Every unit and option is seeded with the ResourceURL its .pud map will produce and
			// the label "old", so the sync only updates existing rows and the asserts show the new
			// labels.
			foreach (string map in new[] { "U810-", "UWAL-" })
			{
				NordaTiaProduct product = new NordaTiaProduct { ResourceURL = map + id, Label = "old", NordaTiaCatalog = catalog, NordaTiaProductGroup = units };
				product.NordaTiaProductNodes.Add(new NordaTiaProductNode { ResourceURL = map + id });
			}
			NordaTiaCatalogOptionGroup imageOptions = new NordaTiaCatalogOptionGroup { Label = "Image Options", NordaTiaCatalog = catalog };
			foreach (string map in new[] { "BG-", "CM-" })
				imageOptions.NordaTiaCatalogOptions.Add(new NordaTiaCatalogOption { ResourceURL = map + id, Label = "old" });
			fmdc.NordaTiaCatalogs.InsertOnSubmit(catalog);
			fmdc.SubmitChanges();
			string folder = TestFolders.NewFolder();
			string file = Path.Combine(folder, name);
			File.WriteAllText(file, string.Format(Pud, id));
			// The file's write time becomes the Last-Modified header, so the saved ModifyDate is
			// expected to equal its local time.
			DateTime published = new DateTime(2024, 3, 1, 12, 30, 0, DateTimeKind.Utc);
			File.SetLastWriteTimeUtc(file, published);

			using (FileServer server = new FileServer(folder))
			{
				// The server uses only the file name from the URL path, so the "?v=2" query does
				// not affect which file is sent.
				PUDCatalogController pud = new PUDCatalogController(server.Root + name + "?v=2", new FlowCatalogController { FlowController = fc }) { forceUpdate = true };
				// The culture is set only around the sync and restored in finally, so it does not
				// leak into later tests on this thread.
				CultureInfo before = Thread.CurrentThread.CurrentCulture;
				Thread.CurrentThread.CurrentCulture = new CultureInfo(culture);
				try
				{
					// CatalogSync is not public; the two nulls stand for the worker's sender and
					// event arguments.
					typeof(PUDCatalogController).GetMethod("CatalogSync", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(pud, new object[] { null, null });
				}
				finally
				{
					Thread.CurrentThread.CurrentCulture = before;
				}
			}

			NordaTiaCatalog saved = new FlowMasterDataContext(new SqlCeConnection("Data Source=" + SchemaBed.MasterPath), false).NordaTiaCatalogs.Single(c => c.Label == name);
			Assert.Equal(published.ToLocalTime(), saved.ModifyDate);
			// Labels become the unit description, and Width and Height come from X and Y, 2.5 and
			// 3.5 included.
			Assert.Equal(new[] { "8x10 Print 8x10", "Wallets 2.5x3.5" },
				saved.NordaTiaProducts.OrderBy(p => p.Label).Select(p => p.Label + " " + p.Width + "x" + p.Height));
			// Each product's Map equals its ResourceURL, and its PrimaryKey equals its
			// NordaTiaProductID.
			Assert.All(saved.NordaTiaProducts, p => Assert.Equal(new object[] { p.ResourceURL, p.NordaTiaProductID }, new object[] { p.Map, p.PrimaryKey }));
			// The backdrop becomes a "Background" option labelled with its image file name, the
			// colour management one becomes an "Image" option with its description, and both
			// prices keep two decimals.
			Assert.Equal(new[] { "Background blue.jpg 4.50", "Image Colour managed 1.00" },
				saved.NordaTiaCatalogOptionGroups.Single().NordaTiaCatalogOptions.OrderBy(o => o.AppliesTo).Select(o => o.AppliesTo + " " + o.Label + " " + o.Price.Value.ToString("0.00")));
		}

		/// <summary>
		/// Stands in for the catalog server on 127.0.0.1: sends the files of a folder, with their
		/// write time as Last-Modified.
		/// </summary>
		sealed class FileServer : IDisposable
		{
			readonly HttpListener listener = new HttpListener();
			public readonly string Root;

			public FileServer(string folder)
			{
				// Binding to port 0 lets the system choose a free port; it is read, released and
				// then given to the HttpListener.
				TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				Root = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
				probe.Stop();
				listener.Prefixes.Add(Root);
				listener.Start();
				new Thread(() =>
				{
					try
					{
						while (listener.IsListening)
						{
							HttpListenerContext ctx = listener.GetContext();
							// Path.GetFileName drops the directories and the query, so only files
							// directly in the folder can be served.
							string path = Path.Combine(folder, Path.GetFileName(ctx.Request.Url.AbsolutePath));
							if (File.Exists(path))
							{
								// The "r" format writes the RFC 1123 date that a Last-Modified
								// header uses.
								ctx.Response.AddHeader("Last-Modified", File.GetLastWriteTimeUtc(path).ToString("r"));
								byte[] body = File.ReadAllBytes(path);
								ctx.Response.OutputStream.Write(body, 0, body.Length);
							}
							else
							{
								ctx.Response.StatusCode = 404;
							}
							// Closing the response sends it, for both 200 and 404.
							ctx.Response.Close();
						}
					}
					catch (HttpListenerException) { }
					catch (ObjectDisposedException) { }
				}) { IsBackground = true }.Start();
			}

			/// <summary>
			/// Closing the listener makes GetContext throw, and the two catch clauses then end the
			/// background thread.
			/// </summary>
			public void Dispose()
			{
				listener.Close();
			}
		}
	}
}
