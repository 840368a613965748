using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Flow.Controller;
using Flow.Controller.Project;
using Flow.Schema.LinqModel.DataContext;
using Flow.Tests.Controllers;
using Flow.Tests.Schema;
using NetServ.Net.Json;
using Xunit;

namespace Flow.Tests.LabOrders
{
	/// <summary>
	/// The image list of a lab order's JSON. SendOrder itself cannot run here: it looks
	/// products up through the project's Dispatcher.Invoke, which under Mono never returns; its
	/// image step is called as SendOrder calls it.
	/// </summary>
	[Collection("Schema")]
	public class LabOrderJsonTests
	{
		public LabOrderJsonTests()
		{
			WpfStandIns.Register();
		}

		[Fact]
		public void ImagesCarryTheirCropCentreInPercentUnlessRendered()
		{
			FlowController fc = ControllerBed.Start();
			FlowProject project = ControllerBed.Open(fc, ControllerBed.Find(fc, SchemaBed.NewProject("Order Images")));
			Subject smith = SchemaBed.AddSubject(project, "Smith", "Anna", "1");
			smith.AssignImage("a.jpg", true, "studio-pc");
			smith.AssignImage("b.jpg", true, "studio-pc");
			SubjectImage cropped = smith.ImageList.Single(i => i.ImageFileName == "a.jpg");
			cropped.CropL = 0.1;
			cropped.CropT = 0.2;
			cropped.CropW = 0.5;
			cropped.CropH = double.NaN;
			cropped.Orientation = 90;
			SubjectImage rendered = smith.ImageList.Single(i => i.ImageFileName == "b.jpg");
			rendered.CropL = rendered.CropT = rendered.CropW = rendered.CropH = 0.3;
			rendered.Orientation = 180;
			List<SubjectImagePlus> images = new List<SubjectImagePlus>
			{
				new SubjectImagePlus(cropped, null, "A_1.jpg", "a", false),
				new SubjectImagePlus(rendered, null, "B_1.jpg", "b", true),
			};
			// getImageData is private and found by its exact parameters; if its name or signature
			// changes, GetMethod returns null and the Invoke below throws.
			MethodInfo getImageData = typeof(SendLabOrderNew).GetMethod("getImageData", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(List<SubjectImagePlus>), typeof(bool) }, null);

			JsonArray json = (JsonArray)getImageData.Invoke(new SendLabOrderNew(project, fc), new object[] { images, false });

			string[] Fields(JsonObject o) => new[] { "name", "cropX", "cropY", "cropW", "cropH", "orientation", "source" }.Select(k => o[k].ToString()).ToArray();
			// The crop is sent as its centre, in percent: x is (0.1 + 0.5 / 2) * 100 = 35. The NaN
			// height counts as 0, so y is 0.2 * 100 = 20. Source is the station given to
			// AssignImage.
			Assert.Equal(new[] { "A_1.jpg", "35", "20", "50", "0", "90", "studio-pc" }, Fields((JsonObject)json[0]));
			// A rendered image already carries its crop and turn, so all of them are sent as 0.
			Assert.Equal(new[] { "B_1.jpg", "0", "0", "0", "0", "0", "studio-pc" }, Fields((JsonObject)json[1]));
			// The NaN height is also written back to the image as 0.
			Assert.Equal(0, cropped.CropH);
		}
	}
}
