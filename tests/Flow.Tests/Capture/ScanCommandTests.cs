using System;
using System.Linq;
using System.Windows.Input;
using Flow.Controller;
using Flow.Schema.LinqModel.DataContext;
using Flow.Tests.Controllers;
using Flow.Tests.Schema;
using Xunit;

namespace Flow.Tests.Capture
{
	/// <summary>
	/// Barcode commands read key by key by the ScanController: ".sub.&lt;id&gt;" finds a
	/// subject, ".fN.&lt;value&gt;" writes a subject field; the keys of a command do not reach the
	/// focused control, other keys do.
	/// </summary>
	[Collection("Schema")]
	public class ScanCommandTests
	{
		public ScanCommandTests()
		{
			WpfStandIns.Register();
		}

		static bool[] Scan(ScanController scanController, string text)
		{
			return text.Select(c => scanController.addKeyStroke(
				c == '.' ? Key.OemPeriod : c == '\r' ? Key.Return : char.IsDigit(c) ? Key.D0 + (c - '0') : Key.A + (char.ToUpper(c) - 'A'))).ToArray();
		}

		[Fact]
		public void SubjectAndFieldCommandsActAndKeepTheirKeys()
		{
			FlowController fc = ControllerBed.Start();
			FlowProject project = ControllerBed.Open(fc, ControllerBed.Find(fc, SchemaBed.NewProject("Scan Day")));
			Subject smith = SchemaBed.AddSubject(project, "Smith", "Anna", "1");
			Subject jones = SchemaBed.AddSubject(project, "Jones", "Ben", "2");
			project.FlowProjectDataContext.SubmitChanges();
			project.SubjectList.CurrentItem = smith;

			bool[] keys = Scan(fc.ScanController, ".sub." + jones.SubjectID + "\r");

			Assert.Same(jones, project.SubjectList.CurrentItem);
			Assert.Equal(Enumerable.Repeat(false, 5).Concat(Enumerable.Repeat(true, keys.Length - 5)), keys);

			Scan(fc.ScanController, ".f3.paid\r");
			Scan(fc.ScanController, ".f4.shortdate\r");

			Assert.Equal("PAID", jones.SubjectData[3].Value);
			Assert.Contains("Finished Adding Custom Value: PAID TO " + jones.SubjectData[3].Field, ControllerBed.Notifications.Messages);
			Assert.Equal(DateTime.Now.ToShortDateString(), jones.SubjectData[4].Value);
			Assert.Equal(new[] { false, false, false }, Scan(fc.ScanController, "abc"));
			Assert.Equal(new[] { false, false, false, false, false }, Scan(fc.ScanController, ".xy.z"));
			Assert.Same(jones, project.SubjectList.CurrentItem);

			// An ID no subject has (and past Int16) is reported; a package scan outside capture ends.
			Scan(fc.ScanController, ".sub.40000\r");
			Assert.Same(jones, project.SubjectList.CurrentItem);
			Scan(fc.ScanController, ".pkg.abc\r");
			Assert.Equal(new[] { false, false, false }, Scan(fc.ScanController, "abc"));
		}
	}
}
