/*
 * Builds a layout through DesignerController with a text item and a QR item, saves it with
 * ObjectSerializer and reads it back, then checks the page size, the product key and every
 * property that was set. The second test selects all three items and applies each
 * LayoutItemAligner method in turn from the same starting positions. It expects every item to move
 * onto the one selected last, which itself stays in place.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Flow.Designer.Controller;
using Flow.Designer.Lib.SurfaceUi;
using Flow.Designer.Model;
using Flow.Lib.Persister;
using Flow.Tests.Lib;
using Flow.Tests.Schema;
using Xunit;

namespace Flow.Tests.Designer
{
	/// <summary>
	/// A layout designed with the designer's own steps, saved to a .lyt file and opened
	/// again as the surface saves and opens it. Image items cannot be made under Mono:
	/// their constructor freezes WPF effects, and Mono's Freezable.Freeze throws.
	/// </summary>
	public class LayoutFileTests
	{
		public LayoutFileTests()
		{
			WpfStandIns.Register();
		}

		[Fact]
		public void ALayoutSavedAsLytOpensWithItsPageTextAndQrItems()
		{
			// NewText and NewQRCode each add an item and select it, so SelectedItem is the item
			// just made.
			DesignerController designer = new DesignerController();
			designer.NewText();
			LayoutText text = (LayoutText)designer.SelectableLayout.SelectedItem;
			text.Text = "[First Name] [Last Name]";
			text.FontFamilyName = "Georgia";
			text.Color = Color.FromRgb(10, 20, 200);
			text.Bold = true;
			text.TextAlignment = TextAlignment.Center;
			text.Location = new Rect(12, 34, 300, 40);
			designer.NewQRCode();
			LayoutQR qr = (LayoutQR)designer.SelectableLayout.SelectedItem;
			qr.Text = "[Ticket Code]";
			qr.RotateAngle = 90;
			Layout layout = designer.SelectableLayout.Layout;
			// Sets the page to 5 by 7; the reopened layout is expected to report 5 and 7 as
			// doubles.
			layout.SetLayoutWidthHeight(5, 7);
			layout.CatalogProductKey = 4711;
			string file = Path.Combine(TestFolders.NewFolder(), "Portrait.lyt");

			ObjectSerializer.SerializeFile(file, layout);
			Layout opened = ObjectSerializer.FromXmlFile<Layout>(file);

			Assert.Equal(new object[] { 5d, 7d, 4711 }, new object[] { opened.LayoutWidth, opened.LayoutHeight, opened.CatalogProductKey });
			LayoutText openedText = (LayoutText)opened.LayoutItems[0];
			Assert.Equal("[First Name] [Last Name]", openedText.Text);
			Assert.Equal("Georgia", openedText.FontFamily.Source);
			Assert.Equal(Color.FromRgb(10, 20, 200), openedText.Color);
			Assert.True(openedText.Bold);
			Assert.Equal(TextAlignment.Center, openedText.TextAlignment);
			Assert.Equal(new Rect(12, 34, 300, 40), openedText.Location);
			LayoutQR openedQr = (LayoutQR)opened.LayoutItems[1];
			Assert.Equal(new object[] { "[Ticket Code]", 90d }, new object[] { openedQr.Text, openedQr.RotateAngle });
			// After opening, each item refers back to the reopened layout object.
			Assert.Same(opened, openedQr.Layout);
		}

		/// <summary>
		/// The surface's align buttons move the selected items to the item selected last, keeping
		/// their sizes.
		/// </summary>
		[Fact]
		public void SelectedItemsAlignToTheItemSelectedLast()
		{
			DesignerController designer = new DesignerController();
			designer.NewText();
			designer.NewQRCode();
			designer.NewText();
			ILayoutItem[] items = designer.SelectableLayout.Layout.LayoutItems.ToArray();
			designer.SelectableLayout.SelectItems(items);
			LayoutItemAligner aligner = new LayoutItemAligner();
			// Resets all three rectangles, aligns the current selection and compares; the third
			// item, selected last, keeps 40,60,200,80 every time.
			Action<Action<ILayoutItem[]>, Rect, Rect> expect = (align, first, second) =>
			{
				items[0].Location = new Rect(10, 20, 100, 30);
				items[1].Location = new Rect(200, 300, 50, 50);
				items[2].Location = new Rect(40, 60, 200, 80);
				align(designer.SelectableLayout.SelectedItems.ToArray());
				Assert.Equal(new[] { first, second, new Rect(40, 60, 200, 80) }, items.Select(i => i.Location));
			};

			// Anchor 40,60,200,80: left 40; right edge 240 gives 140 and 190; centre 140 gives 90
			// and 115; top 60; bottom 140 gives 110 and 90; middle 100 gives 85 and 75.
			expect(aligner.AlignLefts, new Rect(40, 20, 100, 30), new Rect(40, 300, 50, 50));
			expect(aligner.AlignRights, new Rect(140, 20, 100, 30), new Rect(190, 300, 50, 50));
			expect(aligner.AlignHMiddles, new Rect(90, 20, 100, 30), new Rect(115, 300, 50, 50));
			expect(aligner.AlignTops, new Rect(10, 60, 100, 30), new Rect(200, 60, 50, 50));
			expect(aligner.AlignBottoms, new Rect(10, 110, 100, 30), new Rect(200, 90, 50, 50));
			expect(aligner.AlignVMiddles, new Rect(10, 85, 100, 30), new Rect(200, 75, 50, 50));

			// With only the first item selected it is its own anchor and the others are not
			// selected, so no location changes.
			designer.SelectableLayout.SelectedItem = items[0];
			expect(aligner.AlignLefts, new Rect(10, 20, 100, 30), new Rect(200, 300, 50, 50));
		}
	}
}
