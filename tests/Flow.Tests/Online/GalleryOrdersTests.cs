using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using Flow.Controller.Project;
using Flow.Schema.LinqModel.DataContext;
using Flow.Tests.Lib;
using Flow.Tests.Schema;
using NetServ.Net.Json;
using Xunit;

namespace Flow.Tests.Online
{
	/// <summary>
	/// Pulling online orders starts with the gallery's order list from the gallery
	/// service, asked with the studio's credentials (a stand-in of the service on this machine).
	/// </summary>
	[Collection("Schema")]
	public class GalleryOrdersTests
	{
		public GalleryOrdersTests()
		{
			WpfStandIns.Register();
		}

		[Fact]
		public void GalleryOrdersAreListedForTheStudioAndNothingOnRefusal()
		{
			FlowMasterDataContext fmdc = SchemaBed.Master;
			var online = fmdc.PreferenceManager.Upload.OnlineOrder;
			string oldId = online.NordaTiaCustomerID, oldPassword = online.NordaTiaCustomerPassword;
			using (GalleryService service = new GalleryService("studio7", "pw"))
			{
				service.Orders["EV100"] = new[] { 5, 7 };
				string url = service.Root + "/customer/studio7/gallery/EV100/orders";
				try
				{
					online.NordaTiaCustomerID = "studio7";
					online.NordaTiaCustomerPassword = "pw";
					JsonArray orders = new PullOnlineOrder(fmdc).GetGalleryStats(url, "EV100");

					Assert.Equal(new[] { 5.0, 7.0 }, orders.Cast<JsonObject>().Select(o => ((JsonNumber)o["orderID"]).Value));
					Assert.Equal("studio7", service.IqUsers.Single());

					online.NordaTiaCustomerPassword = "wrong";
					Assert.Null(new PullOnlineOrder(fmdc).GetGalleryStats(url, "EV100"));
				}
				finally
				{
					online.NordaTiaCustomerID = oldId;
					online.NordaTiaCustomerPassword = oldPassword;
				}
			}
		}

		/// <summary>
		/// Stands in for the gallery service on 127.0.0.1: lists a gallery's order ids to a GET
		/// with the gallery header and the right basic credentials (asked for with a challenge).
		/// </summary>
		sealed class GalleryService : LoopbackHttpService
		{
			readonly string user, password;
			public readonly Dictionary<string, int[]> Orders = new Dictionary<string, int[]>();
			public readonly List<string> IqUsers = new List<string>();

			public GalleryService(string user, string password)
			{
				this.user = user;
				this.password = password;
			}

			protected override void Handle(HttpListenerContext ctx)
			{
				HttpListenerRequest request = ctx.Request;
				string expected = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));
				string gallery = request.Headers["x-iq-galleryid"];
				if (request.Headers["Authorization"] != expected)
				{
					ctx.Response.StatusCode = 401;
					ctx.Response.AddHeader("WWW-Authenticate", "Basic realm=\"gallery\"");
				}
				else if (request.HttpMethod == "GET" && gallery != null && Orders.ContainsKey(gallery)
					&& request.Url.AbsolutePath == "/customer/" + user + "/gallery/" + gallery + "/orders")
				{
					lock (IqUsers)
						IqUsers.Add(request.Headers["x-iq-user"]);
					byte[] body = Encoding.UTF8.GetBytes("[" + string.Join(",", Orders[gallery].Select(id => "{\"orderID\":" + id + "}")) + "]");
					ctx.Response.OutputStream.Write(body, 0, body.Length);
				}
				else
				{
					ctx.Response.StatusCode = 404;
				}
			}
		}
	}
}
