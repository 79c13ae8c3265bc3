using System;

namespace Fennovan.JalsaVel.DocumentDescription
{
	/// <summary>
	/// Once deleted, the object is unusable: further Save or Delete calls throw.
	/// </summary>
	public abstract class DocumentFile
	{
		// Prevent user from saving after deleting the file.
		private bool m_wasDeleted;

		/// <summary>
		/// Save a file or file metadata to local storage.
		/// </summary>
		/// <exception cref="InvalidOperationException">Thrown if a file previously deleted
		/// and the user is trying to call Save() after calling Delete().</exception>
		public void Save()
		{
			if (m_wasDeleted)
			{
				throw new InvalidOperationException("You cannot call Save() after Delete() was called.");	
			}
			SaveFile();
		}

		/// <summary>
		/// Delete a file.
		/// </summary>
		/// <exception cref="InvalidOperationException">Thrown if a file previously deleted
		/// and the user is trying to call Delete() after calling Delete().</exception>
		public void Delete()
		{
			if (m_wasDeleted)
			{
				throw new InvalidOperationException("You cannot call Delete() again after Delete() was called.");
			}

			DeleteFile();
			// Set only after DeleteFile returns, so a failed delete can be retried.
			m_wasDeleted = true;
		}

		protected abstract void SaveFile();
		protected abstract void DeleteFile();
	}
}
