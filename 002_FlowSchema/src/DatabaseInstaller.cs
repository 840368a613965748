/*
 * Creates the two SQL Server Compact databases an install ships with, each only when its file is
 * missing. EnsureInstallDatabases checks each path and calls CreateFlowMaster or
 * CreateFlowProjectTemplate. Each of these goes through CreateDatabase, which makes the file, runs
 * the statements ReadScript splits from an embedded script, and returns the open connection. The
 * creator then fills rows through Insert and Scalar and disposes the connection. Many master rows
 * refer to earlier ones by number, so the order of the Insert calls and of the rows inside them
 * matters.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using System.Reflection;
using Flow.Lib;
using NLog;

namespace Flow.Schema
{
	/// <summary>
	/// Creates the databases an install ships with, FlowMaster.sdf and FlowProjectTemplate.sdf,
	/// from the schema scripts built into this assembly (Sql/*.sql) and the lookup rows below,
	/// when they are not there yet.
	/// </summary>
	public static class DatabaseInstaller
	{
		static Logger logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// The first version of both schemas; later change sets are versions after it.
		/// </summary>
		public static readonly Guid BaseMasterDbVersionGuid = new Guid("6f1c2e1a-3b0d-4c55-9a43-2d0f6a1e5b01");
		public static readonly Guid BaseProjectDbVersionGuid = new Guid("0b7e4c2d-8f61-4a1e-b3d9-5c2a7e90f402");
		/// <summary>
		/// Fixed rather than the current time, so every install records the same creation and
		/// install dates for its base versions and its default template.
		/// </summary>
		private static readonly DateTime BaseVersionDate = new DateTime(2010, 1, 1);
		private const string BaseVersionNumber = "1.0";

		/// <summary>
		/// Used both to insert the default template and to find its generated ID again through
		/// Scalar.
		/// </summary>
		private static readonly Guid DefaultProjectTemplateGuid = new Guid("a3d5f0c1-7e2b-4b8a-9c64-1f3e5d7a9b03");

		/// <summary>
		/// Creates whichever of the install databases (FlowContext.FlowMasterInstallFilePath and
		/// FlowContext.FlowProjectTemplateInstallFilePath) is missing.
		/// </summary>
		public static void EnsureInstallDatabases()
		{
			// Each file is checked on its own: an existing master is kept while a missing template
			// database is still created, and the other way round.
			if (!File.Exists(FlowContext.FlowMasterInstallFilePath))
			{
				CreateFlowMaster(FlowContext.FlowMasterInstallFilePath);
			}
			if (!File.Exists(FlowContext.FlowProjectTemplateInstallFilePath))
			{
				CreateFlowProjectTemplate(FlowContext.FlowProjectTemplateInstallFilePath);
			}
		}

		/// <summary>
		/// A new, empty master database: its tables, the lookup rows the program relies on (data
		/// types, organization types, image types, event triggers, payment methods), one project
		/// template to start from, and its first version.
		/// </summary>
		public static void CreateFlowMaster(string databaseFilePath)
		{
			logger.Info("Creating the master database: {0}", databaseFilePath);
			// The using block disposes the connection that CreateDatabase returned open, once
			// every row below is written.
			using (SqlCeConnection connection = CreateDatabase(databaseFilePath, "FlowMaster.sql"))
			{
				// IDs are given explicitly here; the subject fields below use 1 for text.
				Insert(connection, "FieldDataType", "FieldDataTypeID, DATA_TYPE, FieldDataTypeDesc",
					new object[] { 1, "nvarchar", "Text" },
					new object[] { 2, "int", "Whole Number" },
					new object[] { 3, "decimal", "Decimal Number" },
					new object[] { 4, "datetime", "Date" },
					new object[] { 5, "money", "Money" },
					new object[] { 6, "bit", "Yes/No" });

				// Scope IDs 1 and 2 are the values the OrganizationType rows below point to.
				Insert(connection, "OrganizationScope", "OrganizationScopeID, OrganizationScopeName, OrganizationScopeDesc",
					new object[] { 1, "School", "Schools and other organizations whose members are photographed" },
					new object[] { 2, "Business", "Studios and other businesses" });

				// Type 4 is the studio throughout the program.
				Insert(connection, "OrganizationType", "OrganizationScopeID, OrganizationTypeDesc",
					new object[] { 1, "School" },
					new object[] { 1, "Sports League" },
					new object[] { 2, "Other" },
					new object[] { 2, "Studio" });

				// The IDs 1 and 2 refer to the organization types by their position in the Insert
				// above: School, then Sports League.
				Insert(connection, "OrganizationalUnitType", "OrganizationTypeID, OrganizationalUnitTypeDesc",
					new object[] { 1, "Grade" },
					new object[] { 1, "Class" },
					new object[] { 2, "Team" });

				Insert(connection, "SubjectType", "OrganizationTypeID, SubjectTypeDesc",
					new object[] { 1, "Student" },
					new object[] { 1, "Teacher" },
					new object[] { 1, "Staff" },
					new object[] { 2, "Player" },
					new object[] { 2, "Coach" });

				Insert(connection, "UserType", "UserTypeID, UserTypeDesc",
					new object[] { 1, "Photographer" },
					new object[] { 2, "Administrator" });

				Insert(connection, "UploadType", "UploadTypeID, UploadTypeDesc",
					new object[] { 1, "Lab Order" },
					new object[] { 2, "Online Gallery" });

				Insert(connection, "UploadState", "UploadStateID, UploadStateDesc",
					new object[] { 1, "Queued" },
					new object[] { 2, "Uploading" },
					new object[] { 3, "Uploaded" },
					new object[] { 4, "Failed" });

				// Check and credit card are the IDs of CheckoutPaymentMethodIDValues.
				Insert(connection, "PaymentMethod", "PaymentMethodID, PaymentMethodDesc",
					new object[] { 1, "Cash" },
					new object[] { 2, "Check" },
					new object[] { 3, "Credit Card" },
					new object[] { 4, "Invoice" });

				// The template's image types further down copy these three descriptions and
				// exclusive flags, and add MaxUses.
				Insert(connection, "ImageType", "ImageTypeDesc, IsExclusive",
					new object[] { "Primary", false },
					new object[] { "Yearbook Pose", true },
					new object[] { "Yearbook Pose 2", true });

				// The fields templates choose from: display name, data type, size, and the system,
				// key, scan key, required, prominent, searchable, shown in edit and read only flags.
				object[][] subjectFields =
				{
					new object[] { "Last Name", 1, 64, false, true, false, true, true, true, true, false },
					new object[] { "First Name", 1, 64, false, false, false, true, true, true, true, false },
					new object[] { "Student ID", 1, 32, false, false, true, false, true, true, true, false },
					new object[] { "Grade", 1, 32, false, false, false, false, true, true, true, false },
					new object[] { "Teacher", 1, 64, false, false, false, false, true, true, true, false },
					new object[] { "Class", 1, 64, false, false, false, false, true, true, true, false },
					new object[] { "Homeroom", 1, 64, false, false, false, false, false, true, true, false },
					new object[] { "Team", 1, 64, false, false, false, false, false, true, true, false },
					new object[] { "Coach", 1, 64, false, false, false, false, false, true, true, false },
					new object[] { "Ticket Code", 1, 256, true, false, false, false, true, true, true, true },
					new object[] { "Package Summary", 1, 256, true, false, false, false, false, false, true, true }
				};
				// Each row is the display name, then the same name without spaces as its
				// description, then the ten remaining values. For example, "Student ID" becomes {
				// "Student ID", "StudentID", 1, 32, false, false, true, ... }, which gives twelve
				// values for twelve columns.
				Insert(connection, "SubjectField",
					"SubjectFieldDisplayName, SubjectFieldDesc, FieldDataTypeID, FieldDataSize, IsSystemField, IsKeyField, IsScanKeyField, IsRequiredField, IsProminentField, IsSearchableField, IsShownInEdit, IsReadOnly",
					subjectFields.Select(f => new object[] { f[0], ((string)f[0]).Replace(" ", "") }.Concat(f.Skip(1)).ToArray()).ToArray());

				Insert(connection, "EventTriggerType", "EventTriggerTypeDesc",
					new object[] { "New Project" },
					new object[] { "Capture" },
					new object[] { "Export" });

				// The IDs (1 to 15, in this order) are the ones the program asks for.
				object[][] eventTriggers =
				{
					new object[] { 1, "Go to Data Import after creating" },
					new object[] { 1, "Print new ticket barcodes after creating" },
					new object[] { 2, "Turn on auto print" },
					new object[] { 2, "Show order entry after saving a subject" },
					new object[] { 2, "Shorten long image file names" },
					new object[] { 2, "Assign hot folder images after a search" },
					new object[] { 2, "Show order entry after a search" },
					new object[] { 2, "Show order entry after assigning an image" },
					new object[] { 2, "Assign each new hot folder image" },
					new object[] { 2, "Assign hot folder images named by ticket" },
					new object[] { 2, "One image per subject" },
					new object[] { 3, "Check every subject is in a group" },
					new object[] { 2, "Hide the layout preview for group photos" },
					new object[] { 3, "Check subjects with several images" },
					new object[] { 2, "Edit a subject created by a ticket scan" }
				};
				// Every trigger starts inactive. The first value of each row is its type by
				// position: 1 New Project, 2 Capture, 3 Export.
				Insert(connection, "EventTrigger", "EventTriggerTypeID, EventTriggerDesc, Active",
					eventTriggers.Select(t => new object[] { t[0], t[1], false }).ToArray());

				// No ID column is given, so the template's ID is read back below through its Guid.
				Insert(connection, "ProjectTemplate",
					"ProjectTemplateDesc, OrganizationTypeID, ImageFormatTypeID, ImageFormatSeparatorChar, SubjectLastNameIsSearchable, SubjectFirstNameIsSearchable, DateCreated, ProjectTemplateGuid, ShortDescription, MaxImagesWithNoType",
					new object[] { "School", 1, ImageFileNameFormatter.IMAGE_FORMAT_TYPE_ORIGINAL, "-", true, true, BaseVersionDate, DefaultProjectTemplateGuid, "School", 0 });
				// Scalar returns an object, and Convert.ToInt32 turns whatever numeric type the
				// engine reports into an int.
				int templateID = Convert.ToInt32(Scalar(connection, "SELECT ProjectTemplateID FROM ProjectTemplate WHERE ProjectTemplateGuid = @p0", DefaultProjectTemplateGuid));

				// The template takes 8 of the 11 fields, leaving out Homeroom, Team and Coach.
				// First throws if a name here differs from every display name in subjectFields.
				string[] templateFields = { "Last Name", "First Name", "Student ID", "Grade", "Teacher", "Class", "Ticket Code", "Package Summary" };
				// Rows are built like the SubjectField rows with the template ID in front, which
				// gives thirteen values for thirteen columns.
				Insert(connection, "ProjectTemplateSubjectField",
					"ProjectTemplateID, ProjectTemplateSubjectFieldDisplayName, ProjectTemplateSubjectFieldDesc, FieldDataTypeID, FieldDataSize, IsSystemField, IsKeyField, IsScanKeyField, IsRequiredField, IsProminentField, IsSearchableField, IsShownInEdit, IsReadOnly",
					templateFields.Select(name => subjectFields.First(f => (string)f[0] == name))
						.Select(f => new object[] { templateID, f[0], ((string)f[0]).Replace(" ", "") }.Concat(f.Skip(1)).ToArray()).ToArray());

				// The exclusive poses may be used once each; Primary gets 0.
				Insert(connection, "ProjectTemplateImageType", "ProjectTemplateID, ProjectTemplateImageTypeDesc, IsExclusive, MaxUses",
					new object[] { templateID, "Primary", false, 0 },
					new object[] { templateID, "Yearbook Pose", true, 1 },
					new object[] { templateID, "Yearbook Pose 2", true, 1 });

				// EventTriggerID i + 1 matches the triggers' IDs 1 to 15 in insertion order, and
				// each row copies its type from the same trigger row.
				Insert(connection, "ProjectTemplateEventTrigger", "ProjectTemplateID, EventTriggerID, EventTriggerTypeID, Active",
					eventTriggers.Select((t, i) => new object[] { templateID, i + 1, t[0], false }).ToArray());

				// Records the base master version, so later change sets can be applied as versions
				// after it.
				Insert(connection, "MasterDbVersion", "DbVersionGuid, DbVersionNumber, DbVersionDate, DbVersionInstallDate, DbVersionComments",
					new object[] { BaseMasterDbVersionGuid, BaseVersionNumber, BaseVersionDate, BaseVersionDate, "The schema shipped with the program" });
			}
		}

		/// <summary>
		/// A new, empty project template database: the project tables and the first version.
		/// </summary>
		public static void CreateFlowProjectTemplate(string databaseFilePath)
		{
			logger.Info("Creating the project template database: {0}", databaseFilePath);
			using (SqlCeConnection connection = CreateDatabase(databaseFilePath, "FlowProjectTemplate.sql"))
			{
				// Only the version row is written here; the project tables come from the script.
				Insert(connection, "DbVersion", "DbVersionGuid, DbVersionNumber, DbVersionDate, DbVersionInstallDate, DbVersionComments",
					new object[] { BaseProjectDbVersionGuid, BaseVersionNumber, BaseVersionDate, BaseVersionDate, "The schema shipped with the program" });
			}
		}

		/// <summary>
		/// Creates the database file and runs the statements of a schema script on it; returns the
		/// open connection.
		/// </summary>
		private static SqlCeConnection CreateDatabase(string databaseFilePath, string scriptName)
		{
			// GetFullPath lets a relative path still yield its folder, and CreateDirectory does
			// nothing when the folder already exists.
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(databaseFilePath)));
			// Raises the maximum file size to 1024 MB, above the engine's default.
			string connectionString = "Data Source=" + databaseFilePath + ";Max Database Size=1024;";
			using (SqlCeEngine engine = new SqlCeEngine(connectionString))
			{
				// The engine will not create over an existing file, so callers must pass a path
				// with no file there.
				engine.CreateDatabase();
			}

			SqlCeConnection connection = new SqlCeConnection(connectionString);
			// Each statement runs as its own command, because SQL Server Compact executes one
			// statement per command.
			connection.Open();
			foreach (string statement in ReadScript(scriptName))
			{
				using (SqlCeCommand command = new SqlCeCommand(statement, connection))
				{
					command.ExecuteNonQuery();
				}
			}
			// The caller owns the open connection and must dispose it.
			return connection;
		}

		/// <summary>
		/// The statements of a schema script, split at the semicolons that end them.
		/// </summary>
		internal static IEnumerable<string> ReadScript(string scriptName)
		{
			Assembly assembly = typeof(DatabaseInstaller).Assembly;
			// Single throws when no resource name, or more than one, ends with the script name.
			// The leading dot keeps "FlowMaster.sql" from matching a name such as
			// "XFlowMaster.sql".
			string resourceName = assembly.GetManifestResourceNames().Single(n => n.EndsWith("." + scriptName));
			string script;
			using (StreamReader reader = new StreamReader(assembly.GetManifestResourceStream(resourceName)))
			{
				script = reader.ReadToEnd();
			}

			// Drops whole lines that start with "--" after leading whitespace; a comment that
			// follows code on the same line is kept.
			string withoutComments = String.Join("\n", script.Split('\n').Where(l => !l.TrimStart().StartsWith("--")));
			// Trim removes the carriage returns left by Windows line ends. Empty pieces, such as
			// the one after the final semicolon, are skipped.
			return withoutComments.Split(';').Select(s => s.Trim()).Where(s => s.Length > 0);
		}

		private static void Insert(SqlCeConnection connection, string table, string columns, params object[][] rows)
		{
			// Column names are bracketed and parameters are named by position. For example, table
			// T with "A, B" becomes INSERT INTO [T] ([A], [B]) VALUES (@p0, @p1).
			string[] names = columns.Split(',').Select(c => c.Trim()).ToArray();
			string sql = "INSERT INTO [" + table + "] (" + String.Join(", ", names.Select(n => "[" + n + "]")) + ") VALUES ("
				+ String.Join(", ", names.Select((n, i) => "@p" + i)) + ")";
			foreach (object[] row in rows)
			{
				// Each row gets a fresh command, and its values bind to @p0, @p1 and so on in
				// order, so every row must hold exactly one value per column.
				using (SqlCeCommand command = new SqlCeCommand(sql, connection))
				{
					for (int i = 0; i < row.Length; i++)
					{
						command.Parameters.AddWithValue("@p" + i, row[i]);
					}
					command.ExecuteNonQuery();
				}
			}
		}

		private static object Scalar(SqlCeConnection connection, string sql, object value)
		{
			using (SqlCeCommand command = new SqlCeCommand(sql, connection))
			{
				command.Parameters.AddWithValue("@p0", value);
				// Returns the first column of the first row the query yields.
				return command.ExecuteScalar();
			}
		}
	}
}
