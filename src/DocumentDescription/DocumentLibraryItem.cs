/*
 * Represents one document in the library as a LibraryItem backed by three per-document files: a
 * content record, a cover and an annotation file. Either constructor creates all three and keeps
 * them in a list, so saving and deleting reach each of them. Most properties read through to the
 * content record, its metadata or its private data. The class also turns the loan expiration into
 * display text and exports the document's annotations to a text file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media;
using Fennovan.JalsaVel.Interop;
using Fennovan.JalsaVel.Reader;
using Fennovan.JalsaVel.ViewModels;

namespace Fennovan.JalsaVel.DocumentDescription
{
    public class DocumentLibraryItem : LibraryItem
    {
        #region private
        readonly ContentRecord m_contentRecord;
        readonly DocumentCover m_cover;
        readonly AnnotationFile m_annotationFile;
        /// <summary>
        /// Holds the content record, the cover and the annotation file in the order both
        /// constructors add them; SaveFile and DeleteFile act on them in that order.
        /// </summary>
        readonly List<DocumentFile> m_files = new List<DocumentFile>();
        #endregion

        #region public
        public override string Name
        {
            get
            {
                if (!string.IsNullOrEmpty(m_contentRecord.Title))
                    return m_contentRecord.Title;

                // Fall back to the name of the file the document was added from.
                return Path.GetFileNameWithoutExtension(OriginalFilename);
            }
        }

        public override string Author
        {
            get
            {
                return this.ContentRecord.Metadata.Author;
            }
        }

        public override DateTime AddDate
        {
            get
            {
                return this.ContentRecord.AddDate;
            }
        }

        public override ImageSource CoverImage
        {
            get
            {
                return m_cover.CoverImage;
            }
        }

        public Uri Uri
        {
            get
            {
                return m_contentRecord.Uri;
            }
        }

        public string Filename
        {
            get
            {
                // Takes the local file-system path from the content record's Uri rather than from
                // the content record's own Filename.
                return m_contentRecord.Uri.LocalPath;
            }
        }

        public ContentRecord ContentRecord
        {
            get
            {
                return m_contentRecord;
            }
        }

        public AnnotationFile AnnotationFile
        {
            get
            {
                return m_annotationFile;
            }
        }

        public DocumentPassword Password
        {
            get
            {
                return m_contentRecord.PrivateData.Password;
            }
        }

        public override DateTime? LoanExpirationDate
        {
            get
            {
                return m_contentRecord.PrivateData.LoanExpirationDate;
            }
        }

        public override string OriginalFilename
        {
            get
            {
                return this.ContentRecord.PrivateData.OriginalFilename;
            }
        }

        public override DateTime? OriginalTimestamp
        {
            get
            {
                return this.ContentRecord.PrivateData.OriginalTimestamp;
            }
        }
        #endregion

        #region constructors
        /// <summary>
        /// The base constructor receives the filename before this body runs, so the null or empty
        /// check below fires only after the base has been built.
        /// </summary>
        public DocumentLibraryItem(String filename) : base(filename)
        {
            if (string.IsNullOrEmpty(filename))
            {
                throw new ArgumentException(
                    "Must give a valid document filename to the constructor of DocumentLibraryItem.");
            }
            m_contentRecord = new ContentRecord(filename);
            m_files.Add(m_contentRecord);
            m_cover = TypeCharacteristics.CreateDocumentCover(filename);
            m_files.Add(m_cover);
            m_annotationFile = new AnnotationFile(filename);
            m_files.Add(m_annotationFile);
        }

        /// <summary>
        /// Builds the item from a native document handle, which is passed to the content record and
        /// the cover; the annotation file is keyed only by the Uri.
        /// </summary>
        public DocumentLibraryItem(IntPtr document, Uri uri, FileInfo fileInfo, DocumentTypeCharacteristics characteristics, DocumentPassword password)
            : base(characteristics)
        {
            m_contentRecord = new ContentRecord(document, uri, fileInfo, password);
            m_files.Add(m_contentRecord);
            m_cover = TypeCharacteristics.CreateDocumentCover(document, uri);
            m_files.Add(m_cover);
            m_annotationFile = new AnnotationFile(uri);
            m_files.Add(m_annotationFile);
        }
        #endregion

        /// <summary>
        /// Returns an empty string when there is no loan and an expired text when the local expiry
        /// is already past. Otherwise the remaining time picks a message: 20 minutes gives the
        /// half-hour text, 90 minutes the one-hour text, 5 hours the hours mask with 5, 30 hours
        /// the one-day text because 1.25 days truncates to 1, and 3.5 days the days mask with 3.
        /// </summary>
        public override string GetLoanExpirationTime(bool shortForm)
        {
            DateTime? expireDate = LoanExpirationDate;
            if (!expireDate.HasValue)
                return String.Empty;

            String result;
            DateTime localTime = LoanExpirationDate.Value.ToLocalTime();
            if (localTime < DateTime.Now)
                return App.GetString(shortForm ? "ExpiredLoanText" : "LoanExpired");

            TimeSpan remainingTime = localTime.Subtract(DateTime.Now);
            if (remainingTime.TotalMinutes <= 30)
                result = App.GetString("HalfHourLeftLoanTimeText");
            else if (remainingTime.TotalMinutes < 120)
                result = App.GetString("OneHourLeftLoanTimeText");
            else if (remainingTime.TotalHours <= 24)
                result = string.Format(App.GetString("RemainingHoursLoanTimeMask"), (int)remainingTime.TotalHours);
            else if ((int)remainingTime.TotalDays <= 1)
                result = App.GetString("OneDayLeftLoanTimeText");
            else
                result = string.Format(App.GetString("RemainingDaysLoanTimeMask"), (int)remainingTime.TotalDays);
            // The short form returns the bare phrase, and the long form wraps it in the
            // time-remaining template.
            return shortForm ? result : string.Format(App.GetString("TimeRemainingOnLoan"), result);
        }

        public void ExportAnnotationFile(String filename, AnnotationOrder order, ViewModelDoc viewModelDoc, PermissionSet permissions)
        {
            try
            {
                // Gets every annotation in the requested order; bookmarks are dropped just below,
                // so the exported text file never contains them.
                var annotations = AnnotationFile.GetAnnotations(null, order, viewModelDoc);

                AnnotationTextFileData[] annotationsToSave = annotations.Where(a => a.Type != AnnotationType.Bookmark)
                    .Select(a => new AnnotationTextFileData(a, viewModelDoc)).ToArray();

                AnnotationTextFileData.GenerateAnnotationTextFile(filename, this, annotationsToSave, permissions);
            }
            catch (Exception)
            {
                // Any exception while collecting or writing ends the export with the failure
                // message, so the success message appears only when every step has completed.
                App.DisplaySimpleMessage("ExportAnnotationFailureTitle", "ExportAnnotationFailureMessage");
                return;
            }
            App.DisplaySimpleMessage("ExportAnnotationSucceededTitle", "ExportAnnotationSucceededMessage");
        }

        protected override void SaveFile()
        {
            m_files.ForEach(f => f.Save());
        }

        protected override void DeleteFile()
        {
            // Reads the document's path from the content record before its files are deleted, so
            // the path is still known for the final File.Delete.
            string filename = m_contentRecord.Filename;

            m_files.ForEach(f => f.Delete());

            try
            {
                // Removes the document file itself; any failure is swallowed, so deleting the item
                // never throws at this step.
                File.Delete(filename);
            }
            catch (Exception)
            {
            }
        }
    }
}
