/*
 * Defines the common shape of an entry in the document library: name, cover, author, dates and
 * loan expiry. It chooses between a loaded item and an unloaded one when a file is added. The type
 * characteristics, derived from the file path or passed in, decide the MIME type used for loading.
 */
using System;
using System.IO;
using System.Windows.Media;
using Fennovan.JalsaVel.Interop;
namespace Fennovan.JalsaVel.DocumentDescription
{
	public abstract class LibraryItem : DocumentFile
	{
		private readonly DocumentTypeCharacteristics m_typeCharacteristics = null;

		public DocumentTypeCharacteristics TypeCharacteristics
		{
			get
			{
				return m_typeCharacteristics;
			}
		}

		public abstract string Name
		{
			get;
		}

		public abstract ImageSource CoverImage
		{
			get;
		}

		public abstract string Author
		{
			get;
		}

		public abstract DateTime AddDate
		{
			get;
		}

		public abstract string OriginalFilename
		{
			get;
		}

		public abstract DateTime? OriginalTimestamp
		{
			get;
		}

		public abstract DateTime? LoanExpirationDate
		{
			get;
		}

		public LibraryItem(string filename)
		{
			m_typeCharacteristics = DocumentTypeCharacteristics.GetInstance(filename);
		}

		public LibraryItem(DocumentTypeCharacteristics characteristics)
		{
			m_typeCharacteristics = characteristics;
		}

		/// <summary>
		/// Tries to load the document natively. A zero handle yields an unloaded item that carries
		/// the loader's result, and a loaded handle is handed to a DocumentLibraryItem along with
		/// the password the loader used. Any exception disposes an already-loaded handle and yields
		/// an unloaded item marked LoadError.
		/// </summary>
		public static LibraryItem CreateNewInstance(Uri uri, FileInfo fileInfo, SyncAndAnalytics.AcquisitionMethodType acquisitionMethod)
		{
			IntPtr document = IntPtr.Zero;
			DocumentTypeCharacteristics characteristics = DocumentTypeCharacteristics.GetInstance(uri.LocalPath);
			try
			{
				DocumentLoader documentLoader = new DocumentLoader(uri.ToString(), characteristics.GetMimeType(), true);
				document = documentLoader.Load();
				if (document == IntPtr.Zero)
				{
					return new UnloadedDocumentLibraryItem(uri, fileInfo, characteristics, documentLoader.Result, acquisitionMethod);
				}
				return new DocumentLibraryItem(document, uri, fileInfo, characteristics, documentLoader.Password);
			}
			catch (Exception)
			{
				if (document != IntPtr.Zero)
				{
					NativeCommandExecutor.Instance.DisposeDocument(document);
				}
				return new UnloadedDocumentLibraryItem(uri, fileInfo, characteristics, DocLoadResult.LoadError, acquisitionMethod);
			}
		}

		public abstract string GetLoanExpirationTime(bool shortForm);

		public DocumentListBoxItem CreateListBoxItem(bool deleteModeOn)
		{
			return new DocumentListBoxItem(this, deleteModeOn);
		}
	}
}
