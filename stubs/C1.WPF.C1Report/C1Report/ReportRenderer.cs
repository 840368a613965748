// Part of the ComponentOne Reports stand-in (internal): renders a report into a print document. The
// stand-in does not lay out pages itself: it prints, in order, the page header, the report header,
// the rows (sorted and split by the groups, each group between its header and footer, one detail
// section per row; the detail once when there is no data), the report footer and the page footer,
// each once (a break forced after the last group is dropped). A section's fields on the same line
// (same Top) become one row of a table whose columns follow the fields' Left positions; rows of the
// same layout share a table. Empty slanted or bordered fields become lines, subreport fields their
// subreport, and forced page breaks page breaks. Calculated fields are evaluated as: a column name
// (optionally in brackets) gives the row's value; "text" literals; a & b concatenates; Sum(column)
// adds the column over the group (or report); Now is the time; Page and Pages are 1. Anything else
// prints as written.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using C1.C1Preview;

namespace C1.C1Report
{
	internal class ReportRenderer
	{
		private const double TwipsPerInch = 1440;

		private readonly C1Report _report;
		private readonly RenderObjectCollection _output;
		private readonly Dictionary<Field, string> _lastValues = new Dictionary<Field, string>();
		private DataTable _data;
		private RenderTable _table;
		private string _tableLayout;
		private bool _pendingBreak;

		private ReportRenderer(C1Report report, RenderObjectCollection output)
		{
			_report = report;
			_output = output;
		}

		internal static void Render(C1Report report, C1PrintDocument document)
		{
			PageSettings page = document.PageLayout.PageSettings;
			bool landscape = report.Layout.Orientation == OrientationEnum.Landscape;
			if (landscape != (page.Width.Value > page.Height.Value))
			{
				Unit width = page.Width;
				page.Width = page.Height;
				page.Height = width;
			}
			if (report.Layout.MarginLeft > 0)
			{
				page.LeftMargin = Unit.FromInches(report.Layout.MarginLeft / TwipsPerInch);
			}
			if (report.Layout.MarginTop > 0)
			{
				page.TopMargin = Unit.FromInches(report.Layout.MarginTop / TwipsPerInch);
			}
			document.Body.Children.Clear();
			new ReportRenderer(report, document.Body.Children).Run();
		}

		private void Run()
		{
			_report.RaiseStartPage();
			object recordset = _report.DataSource.Recordset;
			_data = recordset is DataView ? ((DataView)recordset).ToTable() : recordset as DataTable;
			List<DataRow> rows = _data == null ? null : Sorted(_data.Rows.Cast<DataRow>().ToList());
			DataRow first = rows == null ? null : rows.FirstOrDefault();
			DataRow last = rows == null ? null : rows.LastOrDefault();

			Emit(_report.Sections[SectionTypeEnum.PageHeader], first, rows);
			Emit(_report.Sections[SectionTypeEnum.Header], first, rows);
			if (rows == null)
			{
				Emit(_report.Sections[SectionTypeEnum.Detail], null, null);
			}
			else
			{
				EmitGroups(0, rows);
			}
			// A page break forced after the last row or group does not push the footers onto a
			// page of their own.
			_pendingBreak = false;
			Emit(_report.Sections[SectionTypeEnum.Footer], last, rows);
			Emit(_report.Sections[SectionTypeEnum.PageFooter], last, rows);
			_report.RaiseEndPage();
		}

		private List<DataRow> Sorted(List<DataRow> rows)
		{
			IOrderedEnumerable<DataRow> ordered = null;
			Comparer<object> comparer = Comparer<object>.Create(CompareValues);
			for (int i = 0; i < _report.Groups.Count; i++)
			{
				Group group = _report.Groups[i];
				if (group.Sort != SortEnum.Ascending || !_data.Columns.Contains(group.GroupBy))
				{
					continue;
				}
				string column = group.GroupBy;
				ordered = ordered == null ? rows.OrderBy(r => r[column], comparer) : ordered.ThenBy(r => r[column], comparer);
			}
			return ordered == null ? rows : ordered.ToList();
		}

		private static int CompareValues(object a, object b)
		{
			if (a is IComparable && a.GetType() == b.GetType())
			{
				return ((IComparable)a).CompareTo(b);
			}
			return string.Compare(Convert.ToString(a, CultureInfo.CurrentCulture), Convert.ToString(b, CultureInfo.CurrentCulture), StringComparison.CurrentCulture);
		}

		private void EmitGroups(int level, List<DataRow> rows)
		{
			if (level == _report.Groups.Count)
			{
				foreach (DataRow row in rows)
				{
					Emit(_report.Sections[SectionTypeEnum.Detail], row, rows);
				}
				return;
			}
			Group group = _report.Groups[level];
			bool hasColumn = _data.Columns.Contains(group.GroupBy);
			int start = 0;
			while (start < rows.Count)
			{
				int end = start + 1;
				while (hasColumn && end < rows.Count && Equals(rows[end][group.GroupBy], rows[start][group.GroupBy]))
				{
					end++;
				}
				if (!hasColumn)
				{
					end = rows.Count;
				}
				List<DataRow> part = rows.GetRange(start, end - start);
				_lastValues.Clear();
				Emit(group.SectionHeader, part[0], part);
				EmitGroups(level + 1, part);
				Emit(group.SectionFooter, part[part.Count - 1], part);
				start = end;
			}
		}

		private void Emit(Section section, DataRow row, List<DataRow> scope)
		{
			if (!section.Visible)
			{
				return;
			}
			if (section.ForcePageBreak == ForcePageBreakEnum.Before)
			{
				_pendingBreak = true;
			}
			foreach (IGrouping<double, Field> line in section.Fields.Items.Where(f => f.Visible).GroupBy(f => f.Top).OrderBy(g => g.Key))
			{
				// Fields at the same place print over each other: the last one added shows.
				List<Field> fields = line.GroupBy(f => f.Left).Select(g => g.Last()).OrderBy(f => f.Left).ToList();
				if (fields.Any(f => f.IsLine))
				{
					Add(new RenderLine());
				}
				foreach (Field field in fields.Where(f => f.Subreport != null))
				{
					if (field.ForcePageBreak == ForcePageBreakEnum.Before)
					{
						_pendingBreak = true;
					}
					ReportRenderer sub = new ReportRenderer(field.Subreport, _output) { _pendingBreak = _pendingBreak };
					sub.Run();
					_pendingBreak = sub._pendingBreak || field.ForcePageBreak == ForcePageBreakEnum.After;
					_table = null;
				}
				List<Field> texts = fields.Where(f => !f.IsLine && f.Subreport == null).ToList();
				if (texts.Count > 0)
				{
					AddRow(texts, row, scope);
				}
			}
			if (section.ForcePageBreak == ForcePageBreakEnum.After)
			{
				_pendingBreak = true;
			}
		}

		private void AddRow(List<Field> fields, DataRow row, List<DataRow> scope)
		{
			string layout = string.Join(";", fields.Select(f => f.Left.ToString(CultureInfo.InvariantCulture) + ":" + f.Width.ToString(CultureInfo.InvariantCulture)));
			int offset = fields[0].Left > 0 ? 1 : 0;
			if (_table == null || _pendingBreak || layout != _tableLayout)
			{
				_table = new RenderTable();
				_tableLayout = layout;
				if (offset == 1)
				{
					_table.Cols[0].Width = Unit.FromInches(fields[0].Left / TwipsPerInch);
				}
				for (int i = 0; i < fields.Count; i++)
				{
					double width = i + 1 < fields.Count ? Math.Min(fields[i].Width, fields[i + 1].Left - fields[i].Left) : fields[i].Width;
					if (width <= 0)
					{
						width = fields[i].Width;
					}
					_table.Cols[i + offset].Width = Unit.FromInches(Math.Max(0, width) / TwipsPerInch);
				}
				Add(_table);
			}
			int r = _table.RowCount;
			for (int i = 0; i < fields.Count; i++)
			{
				Field field = fields[i];
				string value = Evaluate(field, row, scope);
				if (field.HideDuplicates)
				{
					string previous;
					bool repeated = _lastValues.TryGetValue(field, out previous) && previous == value;
					_lastValues[field] = value;
					if (repeated)
					{
						value = "";
					}
				}
				TableCell cell = _table.Cells[r, i + offset];
				cell.Text = value;
				ApplyStyle(cell.Style, field);
			}
		}

		private void ApplyStyle(Style style, Field field)
		{
			style.FontName = field.Font.Name ?? _report.Font.Name;
			style.FontSize = field.Font.SizeValue ?? _report.Font.SizeValue;
			style.FontBoldValue = field.Font.BoldValue ?? _report.Font.BoldValue;
			style.FontUnderlineValue = field.Font.UnderlineValue ?? _report.Font.UnderlineValue;
			style.TextAlignHorzValue = field.Align == FieldAlignEnum.RightTop || field.Align == FieldAlignEnum.RightMiddle ? AlignHorzEnum.Right
				: field.Align == FieldAlignEnum.CenterMiddle ? AlignHorzEnum.Center : AlignHorzEnum.Left;
			style.BackColor = field.BackArgb;
		}

		private void Add(RenderObject o)
		{
			if (_pendingBreak)
			{
				o.BreakBefore = true;
				_pendingBreak = false;
			}
			if (!(o is RenderTable))
			{
				_table = null;
			}
			_output.Add(o);
		}

		private string Evaluate(Field field, DataRow row, List<DataRow> scope)
		{
			string text = field.Text ?? "";
			if (!field.Calculated)
			{
				return text;
			}
			List<string> terms = SplitTerms(text);
			object value = terms.Count == 1
				? Term(terms[0], row, scope)
				: string.Concat(terms.Select(t => Convert.ToString(Term(t, row, scope), CultureInfo.CurrentCulture)));
			return Format(value, field.Format);
		}

		// The expression's parts between & signs outside quotes.
		private static List<string> SplitTerms(string expression)
		{
			List<string> terms = new List<string>();
			StringBuilder current = new StringBuilder();
			bool quoted = false;
			foreach (char c in expression)
			{
				if (c == '"')
				{
					quoted = !quoted;
				}
				if (c == '&' && !quoted)
				{
					terms.Add(current.ToString());
					current.Clear();
				}
				else
				{
					current.Append(c);
				}
			}
			terms.Add(current.ToString());
			return terms;
		}

		private object Term(string term, DataRow row, List<DataRow> scope)
		{
			string t = term.Trim();
			if (t.Length >= 2 && t[0] == '"' && t[t.Length - 1] == '"')
			{
				return t.Substring(1, t.Length - 2).Replace("\"\"", "\"");
			}
			if (t.Length >= 2 && t[0] == '[' && t[t.Length - 1] == ']')
			{
				t = t.Substring(1, t.Length - 2);
			}
			if (_data != null && _data.Columns.Contains(t))
			{
				return row == null || row[t] == DBNull.Value ? "" : row[t];
			}
			if (t.Equals("Now", StringComparison.OrdinalIgnoreCase) || t.Equals("Now()", StringComparison.OrdinalIgnoreCase))
			{
				return DateTime.Now;
			}
			if (t.Equals("Page", StringComparison.OrdinalIgnoreCase) || t.Equals("Pages", StringComparison.OrdinalIgnoreCase))
			{
				return 1;
			}
			if (t.StartsWith("Sum(", StringComparison.OrdinalIgnoreCase) && t.EndsWith(")", StringComparison.Ordinal))
			{
				string column = t.Substring(4, t.Length - 5).Trim().Trim('[', ']');
				if (_data != null && _data.Columns.Contains(column))
				{
					double sum = 0;
					foreach (DataRow r in scope ?? new List<DataRow>())
					{
						double number;
						if (r[column] != DBNull.Value && double.TryParse(Convert.ToString(r[column], CultureInfo.CurrentCulture), NumberStyles.Any, CultureInfo.CurrentCulture, out number))
						{
							sum += number;
						}
					}
					return sum;
				}
			}
			return term;
		}

		private static string Format(object value, string format)
		{
			if (!string.IsNullOrEmpty(format))
			{
				double number;
				if (value is string && double.TryParse((string)value, NumberStyles.Any, CultureInfo.CurrentCulture, out number))
				{
					value = number;
				}
				if (value is IFormattable)
				{
					try
					{
						return ((IFormattable)value).ToString(format, CultureInfo.CurrentCulture);
					}
					catch (FormatException)
					{
					}
				}
			}
			return Convert.ToString(value, CultureInfo.CurrentCulture);
		}
	}
}
