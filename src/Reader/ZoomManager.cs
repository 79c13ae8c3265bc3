/*
 * Base for zoom handling of one document page. The constructor carries the last chosen zoom mode
 * over from the previous manager, else from persisted settings, else Custom, then asks the
 * subclass for the current mode and to update the indicator.
 */
using Fennovan.JalsaVel.DocumentDescription;
using Fennovan.JalsaVel.Pages;
using Fennovan.JalsaVel.Settings;

namespace Fennovan.JalsaVel.Reader
{
	public abstract class ZoomManager
	{
		protected readonly Document m_document;
		protected readonly IDocumentPage m_documentPage;

		public ZoomModes? ZoomMode { get; protected set; }
		public ZoomModes LastSelectedZoomMode { get; private set; }

		public ZoomManager(ZoomManager previousZoomManager, Document document, IDocumentPage documentPage)
		{
			m_document = document;
			m_documentPage = documentPage;

			if (previousZoomManager != null)
			{
				LastSelectedZoomMode = previousZoomManager.LastSelectedZoomMode;
			}
			else
			{
				LastSelectedZoomMode = PersistentSettings.Instance.LastZoomMode.HasValue
													? PersistentSettings.Instance.LastZoomMode.Value
													: ZoomModes.Custom;
			}

			// Both abstract calls run before the subclass constructor body, so overrides can rely
			// only on fields set here.
			ZoomMode = InitializeZoomMode();

			UpdateZoomModeIndicator(previousZoomManager);
		}
		
		protected abstract ZoomModes? InitializeZoomMode();

		public virtual void SwitchZoomMode(ZoomModes zoomMode)
		{
			// Records and persists the choice; the base does not change ZoomMode.
			LastSelectedZoomMode = zoomMode;
			PersistentSettings.Instance.LastZoomMode = LastSelectedZoomMode;
		}

		protected abstract void UpdateZoomModeIndicator(ZoomManager previousZoomManager);
		public abstract void UpdatePageRender();
		public abstract void SwitchZoomLevel(string zoomLevelStr);
		public abstract void ResizeImage();
		public abstract void IncreaseZoomLevel();
		public abstract void DecreaseZoomLevel();
		public abstract void InitializeImage();
	}
}
