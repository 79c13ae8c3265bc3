using System;
using System.IO;
using Fennovan.JalsaVel.Reader;
using Fennovan.JalsaVel.ViewModels;

namespace Fennovan.JalsaVel.DocumentDescription
{
	/// <summary>
	/// Stores content information about an annotation, and generates strings to be
	/// included in an exported annotation text file.
	/// </summary>
	public class AnnotationTextFileData
	{
		// Unchanging strings, constructed once and used by each instance of this class.
		private static readonly string s_noExcerptPermissionLine;
		private static readonly string s_noteSeparator;
		private static readonly string s_excerptHeader;
		private static readonly string s_noteHeader;

		static AnnotationTextFileData()
		{
			s_noExcerptPermissionLine = App.GetString("ExportAnnotationNoExcerptPermission");
			s_noteSeparator = App.GetString("ExportAnnotationNoteSeparator");
			s_excerptHeader = App.GetString("ExportAnnotationExcerptHeader");
			s_noteHeader = App.GetString("ExportAnnotationNoteHeader");
		}

		// Strings initialised once per instance.
		private readonly string m_detailLine;
		private readonly string m_noteLine;
		private readonly string m_excerpt;

		/// <summary>
		/// Builds all per-annotation strings once; a missing date gives an empty date field rather
		/// than failing.
		/// </summary>
		public AnnotationTextFileData(Annotation annotation, ViewModelDoc viewModelDoc)
		{
			// date string.
			string annotationFormattedDateString = annotation.Date != null
				                                       ? Settings.AppSettings.ConvertDateTimeToFormattedString(
					                                       annotation.Date.Value.ToLocalTime())
				                                       : string.Empty;

			// detail line.
			m_detailLine = String.Format(
				// ReSharper disable once UseStringInterpolation
				App.GetString("ExportAnnotationDetailMask"), annotation.GetHumanReadablePageNumber(viewModelDoc),
				annotationFormattedDateString);

			// note line (empty string if this is not a note annotation).
			m_noteLine = annotation.Type == AnnotationType.Note ? annotation.Content : string.Empty;

			// exceerpt (replace new line character with blank to create longer horizontal line).
			// Newlines are flattened so each excerpt stays on one line of the exported file.
			m_excerpt = annotation.GetName(viewModelDoc).Replace('\n', ' ');
		}

		/// <summary>
		/// A null permission set means no limit. Otherwise each excerpt written uses up one excerpt
		/// permission, so once the allowance runs out later annotations get the placeholder line
		/// instead.
		/// </summary>
		public string GenerateExcerptLine(PermissionSet permissions)
		{
			if (permissions == null || permissions.IsPermissionAvailable(PermissionType.Excerpt))
			{
				if (permissions != null)
				{
					permissions.ConsumePermission(PermissionType.Excerpt);
				}

				return m_excerpt;
			}

			return s_noExcerptPermissionLine;
		}

		/// <summary>
		/// Overwrites any existing file. Annotations are written in array order, which matters
		/// because excerpt permissions are consumed in that order.
		/// </summary>
		public static void GenerateAnnotationTextFile(string filename, DocumentLibraryItem libraryItem,
		                                              AnnotationTextFileData[] annotationData,
		                                              PermissionSet permissions)
		{
			using (StreamWriter streamWriter = new StreamWriter(filename, false))
			{
				// Write document info.
				streamWriter.WriteLine(libraryItem.Name);
				streamWriter.WriteLine(libraryItem.Author);
				streamWriter.WriteLine(libraryItem.ContentRecord.Metadata.Publisher);
				streamWriter.WriteLine();

				// Write annotation specific info.
				foreach (AnnotationTextFileData data in annotationData)
				{
					streamWriter.WriteLine();
					streamWriter.WriteLine(s_noteSeparator);
					streamWriter.WriteLine();

					streamWriter.WriteLine(data.m_detailLine);
					streamWriter.WriteLine();

					streamWriter.WriteLine(s_excerptHeader);
					streamWriter.WriteLine(data.GenerateExcerptLine(permissions));

					// Only note annotations carry a note line, so highlights get no note section.
					if (!String.IsNullOrEmpty(data.m_noteLine))
					{
						streamWriter.WriteLine();
						streamWriter.WriteLine(s_noteHeader);
						streamWriter.WriteLine(data.m_noteLine);
					}
				}
			}
		}
	}
}
