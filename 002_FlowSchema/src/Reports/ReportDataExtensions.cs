using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Reflection;

namespace Flow.Schema.Reports
{
	/// <summary>
	/// Turns the rows a report query selects into a table the reports print.
	/// </summary>
	public static class ReportDataExtensions
	{
		/// <summary>
		/// One column per public property of the query's element type (nullable types as their
		/// underlying type, missing values as DBNull), one row per element.
		/// </summary>
		public static DataTable ToDataTable(this IQueryable source)
		{
			DataTable table = new DataTable();
			PropertyInfo[] properties = source.ElementType.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.GetIndexParameters().Length == 0).ToArray();
			foreach (PropertyInfo property in properties)
			{
				table.Columns.Add(property.Name, Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType);
			}

			foreach (object item in (IEnumerable)source)
			{
				DataRow row = table.NewRow();
				foreach (PropertyInfo property in properties)
				{
					row[property.Name] = property.GetValue(item, null) ?? DBNull.Value;
				}
				table.Rows.Add(row);
			}
			return table;
		}

		/// <summary>
		/// True for the integral and floating point types and decimal.
		/// </summary>
		public static bool IsNumeric(this Type type)
		{
			switch (Type.GetTypeCode(Nullable.GetUnderlyingType(type) ?? type))
			{
				case TypeCode.Byte:
				case TypeCode.SByte:
				case TypeCode.Int16:
				case TypeCode.UInt16:
				case TypeCode.Int32:
				case TypeCode.UInt32:
				case TypeCode.Int64:
				case TypeCode.UInt64:
				case TypeCode.Single:
				case TypeCode.Double:
				case TypeCode.Decimal:
					return true;
				default:
					return false;
			}
		}
	}
}
