// Part of the ComponentOne Reports stand-in (internal): reads one report of a report definition
// file (XML: Reports/Report with Name, DataSource, Layout, Font, Groups, Sections and Fields, as
// the report designer saves them) into a C1Report. Section types are numbered Detail 0, Header 1,
// Footer 2, page header 3, page footer 4, then a header and a footer per group; booleans are
// -1/0 (or true/false). A field's Subreport names another report of the same file. What the
// stand-in does not print (pictures, charts, scripts) is skipped.
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace C1.C1Report
{
	internal static class ReportDefinitionReader
	{
		internal static void Load(C1Report report, string fileName, string reportName)
		{
			XDocument document = XDocument.Load(fileName);
			XElement definition = document.Descendants("Report").FirstOrDefault(r => (string)r.Element("Name") == reportName);
			if (definition == null)
			{
				throw new ArgumentException("Report '" + reportName + "' not found in " + fileName + ".");
			}

			report.Clear();
			report.ReportName = reportName;
			XElement source = definition.Element("DataSource");
			if (source != null)
			{
				report.DataSource.ConnectionString = (string)source.Element("ConnectionString");
				report.DataSource.RecordSource = (string)source.Element("RecordSource");
			}
			XElement layout = definition.Element("Layout");
			if (layout != null)
			{
				report.Layout.Width = Number(layout, "Width", report.Layout.Width);
				report.Layout.MarginLeft = Number(layout, "MarginLeft", report.Layout.MarginLeft);
				report.Layout.MarginTop = Number(layout, "MarginTop", report.Layout.MarginTop);
				report.Layout.MarginRight = Number(layout, "MarginRight", report.Layout.MarginRight);
				report.Layout.MarginBottom = Number(layout, "MarginBottom", report.Layout.MarginBottom);
				report.Layout.Orientation = Number(layout, "Orientation", 1) == 2 ? OrientationEnum.Landscape : OrientationEnum.Portrait;
			}
			ReadFont(definition.Element("Font"), report.Font);

			foreach (XElement group in Children(definition, "Groups", "Group"))
			{
				report.Groups.Add((string)group.Element("Name"), (string)group.Element("GroupBy"),
					Number(group, "Sort", 0) == 1 ? SortEnum.Ascending : SortEnum.NoSort);
			}
			foreach (XElement element in Children(definition, "Sections", "Section"))
			{
				Section section = SectionOf(report, element.Element("Type"));
				if (section != null)
				{
					section.Height = Number(element, "Height", 0);
					section.Visible = Flag(element, "Visible", true);
					section.CanGrow = Flag(element, "CanGrow", false);
					section.KeepTogether = Flag(element, "KeepTogether", false);
					section.Repeat = Flag(element, "Repeat", false);
					section.ForcePageBreak = PageBreak(element);
				}
			}
			foreach (XElement element in Children(definition, "Fields", "Field"))
			{
				Section section = SectionOf(report, element.Element("Section"));
				if (section == null)
				{
					continue;
				}
				Field field = section.Fields.Add((string)element.Element("Name"), (string)element.Element("Text") ?? "",
					Number(element, "Left", 0), Number(element, "Top", 0), Number(element, "Width", 0), Number(element, "Height", 0));
				field.Calculated = Flag(element, "Calculated", false);
				field.Visible = Flag(element, "Visible", true);
				field.CanGrow = Flag(element, "CanGrow", false);
				field.HideDuplicates = Flag(element, "HideDuplicates", false);
				field.Format = (string)element.Element("Format");
				field.Align = Align((int)Number(element, "Align", 0));
				field.BorderStyle = Number(element, "BorderStyle", 0) > 0 ? BorderStyleEnum.Solid : BorderStyleEnum.Transparent;
				field.LineSlant = Number(element, "LineSlant", 0) > 0 ? LineSlantEnum.Forward : LineSlantEnum.NoSlant;
				field.ForcePageBreak = PageBreak(element);
				ReadFont(element.Element("Font"), field.Font);
				string subreport = (string)element.Element("Subreport");
				if (!string.IsNullOrEmpty(subreport) && subreport != reportName)
				{
					field.Subreport = new C1Report();
					field.Subreport.Load(fileName, subreport);
				}
			}
		}

		private static System.Collections.Generic.IEnumerable<XElement> Children(XElement parent, string list, string item)
		{
			XElement container = parent.Element(list);
			return container == null ? Enumerable.Empty<XElement>() : container.Elements(item);
		}

		// Sections by type number: 0-4 the report's own, then header and footer of each group.
		private static Section SectionOf(C1Report report, XElement type)
		{
			int number;
			if (type == null || !int.TryParse(type.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
			{
				SectionTypeEnum named;
				return type != null && Enum.TryParse(type.Value, out named) ? report.Sections[named] : null;
			}
			if (number <= 4)
			{
				return number < 0 ? null : report.Sections[(SectionTypeEnum)number];
			}
			int group = (number - 5) / 2;
			if (group >= report.Groups.Count)
			{
				return null;
			}
			return (number - 5) % 2 == 0 ? report.Groups[group].SectionHeader : report.Groups[group].SectionFooter;
		}

		private static void ReadFont(XElement element, ReportFont font)
		{
			if (element == null)
			{
				return;
			}
			if (element.Element("Name") != null)
			{
				font.Name = (string)element.Element("Name");
			}
			if (element.Element("Size") != null)
			{
				font.Size = Number(element, "Size", 0);
			}
			if (element.Element("Bold") != null)
			{
				font.Bold = Flag(element, "Bold", false);
			}
			if (element.Element("Underline") != null)
			{
				font.Underline = Flag(element, "Underline", false);
			}
		}

		// Alignment numbers run left, centre, right across top, middle and bottom rows.
		private static FieldAlignEnum Align(int value)
		{
			int horizontal = value >= 0 && value <= 8 ? value % 3 : 0;
			bool top = value < 3;
			if (horizontal == 1)
			{
				return FieldAlignEnum.CenterMiddle;
			}
			if (horizontal == 2)
			{
				return top ? FieldAlignEnum.RightTop : FieldAlignEnum.RightMiddle;
			}
			return top ? FieldAlignEnum.LeftTop : FieldAlignEnum.LeftMiddle;
		}

		private static ForcePageBreakEnum PageBreak(XElement element)
		{
			double value = Number(element, "ForcePageBreak", 0);
			return value == 1 ? ForcePageBreakEnum.Before : value == 2 ? ForcePageBreakEnum.After : ForcePageBreakEnum.None;
		}

		private static double Number(XElement parent, string name, double fallback)
		{
			XElement element = parent.Element(name);
			double value;
			return element != null && double.TryParse(element.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : fallback;
		}

		private static bool Flag(XElement parent, string name, bool fallback)
		{
			XElement element = parent.Element(name);
			if (element == null)
			{
				return fallback;
			}
			string value = element.Value.Trim();
			return value == "-1" || value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase);
		}
	}
}
