/*
 * Builds the name an imported image is stored under in the project's image folder. The constructor
 * reads the project's format type, separator and up to three format fields once, turning each
 * field into an ImageFileNameUnit. GetFormattedImageFileName then joins the original name, a new
 * sequence ID and those units, and may shorten the result. In pure-original mode and when
 * shortening, it probes the image folder until the name is not already taken.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.IO;
using Flow.Lib.Helpers;
using Flow.Schema.LinqModel.DataContext;

namespace Flow.Schema
{
	/// <summary>
	/// One prefix piece: either literal text already cut to letters, digits, '_' and '-', or, when
	/// IsSubjectFieldName is true, the raw name of a subject field whose value is read and filtered
	/// later in SetFileNameFromUnit.
	/// </summary>
	public class ImageFileNameUnit
	{
		public readonly bool IsSubjectFieldName;
		public readonly string Value;

		public ImageFileNameUnit(bool isSubjectFieldName, string value)
		{
			this.IsSubjectFieldName = isSubjectFieldName;
			this.Value = (isSubjectFieldName == true ? value : Regex.Replace(value, @"[^A-Za-z0-9_-]", string.Empty));
		}
	}

	public class ImageFileNameFormatter
	{
		FlowProject _flowProject;

		/// <summary>
		/// Each unit stays null when its format field is null or the mode is original or
		/// pure-original, and SetFileNameFromUnit skips a null unit.
		/// </summary>
		ImageFileNameUnit _unit1;
		ImageFileNameUnit _unit2;
		ImageFileNameUnit _unit3;

		public static readonly int IMAGE_FORMAT_TYPE_ORIGINAL = 1;
		public static readonly int IMAGE_FORMAT_TYPE_APPEND = 2;
		public static readonly int IMAGE_FORMAT_TYPE_REPLACE = 3;
		public static readonly int IMAGE_FORMAT_TYPE_ORIGINAL_PURE = 4;

		int _formatTypeID = IMAGE_FORMAT_TYPE_ORIGINAL;
		string _separatorChar = "-";

		public ImageFileNameFormatter(FlowProject flowProject)
		{
			_flowProject = flowProject;
			_formatTypeID = _flowProject.ImageFormatTypeID;
			_separatorChar = _flowProject.ImageFormatSeparatorChar.IfNull("-");

			if (_flowProject.ImageFormatTypeID != IMAGE_FORMAT_TYPE_ORIGINAL && _flowProject.ImageFormatTypeID != IMAGE_FORMAT_TYPE_ORIGINAL_PURE)
			{
				if (_flowProject.ImageFormatField1 != null)
				{
					_unit1 = CreateImageFileNameUnit(_flowProject.ImageFormatField1);
				}

				if (_flowProject.ImageFormatField2 != null)
				{
					_unit2 = CreateImageFileNameUnit(_flowProject.ImageFormatField2);
				}

				if (_flowProject.ImageFormatField3 != null)
				{
					_unit3 = CreateImageFileNameUnit(_flowProject.ImageFormatField3);
				}
			}
		}

		/// <summary>
		/// Appends the Project Image Sequence ID to the original imported image name in any of the following ways. Also removes any spaces. 
		/// <para>#</para>
		/// <para>a-#</para>
		/// <para>a-b-#</para>
		/// <para>a-b-c-#</para>
		/// <para>where <c>#</c> equals the Project Image Sequence ID.</para>
		/// </summary>
		public string GetFormattedImageFileName(Subject subject, string originalImageFileName)
		{
			string newImageFileName = string.Empty;

			if (this._formatTypeID == IMAGE_FORMAT_TYPE_ORIGINAL_PURE)
			{
				// Just make sure this pure name doesn't already exist in the project folder.

				newImageFileName = originalImageFileName;
				// Each round builds from the last candidate: with 'a.jpg' taken it tries
				// 'a_1.jpg', and if that is taken it tries 'a_1_2.jpg'.
				int j = 1;
				while (File.Exists(Path.Combine(_flowProject.ImageDirPath, newImageFileName)))
				{
					var newFileNameNoExt = Path.GetFileNameWithoutExtension(newImageFileName);
					// Rename it.
					newImageFileName = newFileNameNoExt + "_" + (j++) + Path.GetExtension(newImageFileName);
				}
			}
			else
			{
				newImageFileName = _flowProject.GetNewImageSequenceID();
				// Splits at the last dot, so '.jpg' of 'IMG 01.jpg' moves onto the sequence ID and
				// 'IMG 01' is kept as the base.
				int indexOfDot = originalImageFileName.LastIndexOf('.');
				newImageFileName += originalImageFileName.Substring(indexOfDot);
				originalImageFileName = originalImageFileName.Remove(indexOfDot);

				// With ID '42' and separator '-', this gives 'IMG 01-42.jpg'; replace mode skips
				// it and leaves '42.jpg'.
				if (this._formatTypeID != IMAGE_FORMAT_TYPE_REPLACE)
					newImageFileName = originalImageFileName + this._separatorChar + newImageFileName;


				// Each call prepends its unit and a separator, so running unit 3 first leaves unit
				// 1 leftmost: units A, B, C give 'A-B-C-IMG 01-42.jpg'.
				if (this._formatTypeID != IMAGE_FORMAT_TYPE_ORIGINAL && this._formatTypeID != IMAGE_FORMAT_TYPE_ORIGINAL_PURE)
				{
					// set the new image name in reverse order:
					SetFileNameFromUnit(ref newImageFileName, this._unit3, subject);
					SetFileNameFromUnit(ref newImageFileName, this._unit2, subject);
					SetFileNameFromUnit(ref newImageFileName, this._unit1, subject);
				}

				// Runs after the units are added, so the original name loses its spaces too:
				// 'A-B-C-IMG01-42.jpg'.
				newImageFileName = newImageFileName.Replace(" ", "");
			}

			// Applies in every mode once the name exceeds 31 characters and event-trigger setting
			// 5 is on; the result is the base name's first 22 characters, then Right(5) of it,
			// then the extension.
			if (newImageFileName.Length > 31 && _flowProject.GetEventTriggerSetting(5))
			{
				// Shorten the filename.
				var fn = Path.GetFileNameWithoutExtension(newImageFileName);
				var sequenceString = fn.Right(5);
				var ext = Path.GetExtension(newImageFileName);
				newImageFileName = fn.Substring(0, 22) + sequenceString + ext;

				// Check if it exists.
				int i = 0;
				// On a clash, i goes at the end and Right takes one character fewer per digit of
				// i, e.g. Right(4) plus '1', rebuilt from the previous candidate each round.
				while (File.Exists(Path.Combine(_flowProject.ImageDirPath, newImageFileName)))
				{
					i++;
					var iStr = i.ToString();
					var fn2 = Path.GetFileNameWithoutExtension(newImageFileName);
					sequenceString = fn2.Right(5 - iStr.Length);
					ext = Path.GetExtension(newImageFileName);
					newImageFileName = fn2.Substring(0, 22) + sequenceString + iStr + ext;
				}
			}

			return newImageFileName;
		}

		/// <summary>
		/// Not specifically designed to handle a format objects, but can be used for that purpose.
		/// </summary>
		private ImageFileNameUnit CreateImageFileNameUnit(string imageFileNameFormatField)
		{
			ImageFileNameUnit imageFormatObject = null;

			// A leading '~' marks a reserved token or a '~Subject.<field>' reference; text without
			// it is taken as a literal.
			if (imageFileNameFormatField.StartsWith("~"))
			{
				// it is a reserved item
				imageFileNameFormatField = imageFileNameFormatField.Remove(0, 1);

				switch (imageFileNameFormatField)
				{
					case "PhotographerName":
						// Prefers the login ID, else the photographer's last name then first name;
						// if that throws, falls back to the login ID or 'UnknownPhotographer'.
						try
						{
							if (!string.IsNullOrEmpty(_flowProject.FlowMasterDataContext.LoginID))
							{
								imageFormatObject = new ImageFileNameUnit(false, _flowProject.FlowMasterDataContext.LoginID);
							}
							else
							{
								imageFormatObject = new ImageFileNameUnit(false, _flowProject.Photographer.UserLastName + _flowProject.Photographer.UserFirstName);
							}
						}
						catch
						{
							if (!string.IsNullOrEmpty(_flowProject.FlowMasterDataContext.LoginID))
							{
								imageFormatObject = new ImageFileNameUnit(false, _flowProject.FlowMasterDataContext.LoginID);
							}
							else
							{
								imageFormatObject = new ImageFileNameUnit(false, "UnknownPhotographer");
							}
						}
						break;
					case "FlowProjectName":
						imageFormatObject = new ImageFileNameUnit(false, _flowProject.FlowProjectName);
						break;
					case "FlowProjectDate":
						imageFormatObject = new ImageFileNameUnit(false, _flowProject.DateCreated.ToString("yyyyMMdd"));
						break;
					default:
						// a subject field.
						string[] fieldProps = imageFileNameFormatField.Split('.');

						// '~Subject.Last Name' splits into 'Subject' and 'Last Name'; a second dot
						// or any other prefix throws.
						if (fieldProps.Length != 2 || fieldProps[0] != "Subject")
						{
							// stop here
							throw new Exception(string.Format("Invalid image filename format field reference: {0}", imageFileNameFormatField));
						}

						// Set imageFormatObject here.
						imageFormatObject = new ImageFileNameUnit(true, fieldProps[1]);
						break;
				}
			}
			else
			{
				imageFormatObject = new ImageFileNameUnit(false, imageFileNameFormatField);
			}

			return imageFormatObject;
		}

		private void SetFileNameFromUnit(ref string newFileName, ImageFileNameUnit unit, Subject subject)
		{
			if (unit != null)
			{
				// Only the field name is stored, so each subject's value is filtered here:
				// "O'Brien" becomes 'OBrien'.
				string value = unit.IsSubjectFieldName ? Regex.Replace(subject[unit.Value], @"[^A-Za-z0-9_-]", string.Empty) : unit.Value; // Strips non-alpha-numeric chars.
				newFileName = value + this._separatorChar + newFileName;
			}
		}
	}
}
