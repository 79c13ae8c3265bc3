using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Documents;
using System.Collections.Generic;
using Fennovan.JalsaVel.Interop;
using Fennovan.JalsaVel.Settings;
using System.Windows.Media.Imaging;
using System.Text;
using System.Linq;
using Fennovan.JalsaVel.Reader;

namespace Fennovan.JalsaVel.DocumentDescription
{
    /// <summary>
    /// Represents an e-book document (i.e. EPUB, etc.)
    /// </summary>
    public class Document
    {
        #region Member Variables

        /// <summary>
        /// RMSDK error codes that should not be ignored.
        /// </summary>
        private static readonly string[] s_nonIgnorableRmsdkErrorCodes =
        {
        };

        // callbacks
        private NativeCommandExecutor.ReportNavigation m_reportNavigation;
        /// <summary>
        /// Held in fields so the delegates passed to the native renderer stay reachable by the
        /// garbage collector for as long as that renderer can call them.
        /// </summary>
        private NativeCommandExecutor.RequestRepaint m_requestRepaint;

        // representation of loaded document and renderer
        private IntPtr m_doc;
        /// <summary>
        /// Native handles. Both are IntPtr.Zero when nothing is loaded, and Unload resets them to
        /// that value after disposing them.
        /// </summary>
        private IntPtr m_renderer;

        //representation
        private List<TOCItem> m_tocItems;
        /// <summary>
        /// Pre-order list of every TOC entry at every depth. FindEnclosingChapter binary-searches
        /// it, so it only gives correct answers when page positions rise along this order.
        /// </summary>
        private List<TOCItem> m_flatListOfTocItems;

        /// <summary>
        /// This should start at empty.  It contains the area of our image that needs to be redrawn.
        /// </summary>
        private Rect m_drawRect;

        /// <summary>
        /// Set by the native navigation callback. Only ResetNavigationFlag and a successful Create
        /// clear it.
        /// </summary>
        private bool m_didNavigationHappen;
        private DocumentLoader m_loader;
        private Range lastFoundRange = null;

        #endregion

        #region Properties

        /// <summary>
        /// The current image (i.e. generated picture of current page(s))
        /// </summary>
        public ImageSource Image { get; private set; }

        /// <summary>
        /// Page Manager for the current document
        /// </summary>
        public DocumentPageManager PageManager { get; private set; }

        /// <summary>
        /// The size of the current rendering target.
        /// </summary>
        public Size RenderedSize { get; set; }

        public Point ScaleFactor { get; set; }

        #endregion

        #region TOC Properties

        public List<TOCItem> TOCItems { get { return m_tocItems; } }

        

        /// <summary>
        /// Gets all of the TOCItem children for a root.
        /// </summary>
        /// <param name="tocRoot">The root whose children are sought.</param>
        /// <param name="tocCollection">The collection into which TOCItem roots are deposited.</param>
        /// <param name="flatListOfTocs">The flat list of TOC items.</param>
        private void GetTOCItemChildren(IntPtr tocRoot, List<TOCItem> tocCollection, List<TOCItem> flatListOfTocs)
        {
            // Recursive walk. Each child is added to its parent's list and to the flat list before
            // its own children are added, so the flat list comes out in document (pre-order)
            // order.
            int numberOfChildren = NativeCommandExecutor.Instance.GetTOCItemChildrenCount(tocRoot);
            for (int childIndex = 0; childIndex < numberOfChildren; ++childIndex)
            {
                IntPtr tocChild = NativeCommandExecutor.Instance.GetTOCChildAtIndex(tocRoot, childIndex);

                int titleLength = NativeCommandExecutor.Instance.GetTOCTitleSize(tocChild);
                // Two characters of headroom over the reported title size. The capacity passed to
                // native code must cover the text plus its terminator.
                StringBuilder titleBuilder = new StringBuilder(titleLength + 2);
                NativeCommandExecutor.Instance.GetTOCTitle(tocChild, titleBuilder, titleBuilder.Capacity);

                Location tocLocation = new Location(NativeCommandExecutor.Instance.GetTOCLocation(tocChild));
                List<TOCItem> children = new List<TOCItem>();
                var pgPosition = NativeCommandExecutor.Instance.GetPagePositionFromLocation(tocLocation);
                var tocItem = new TOCItem(titleBuilder.ToString(), tocLocation, pgPosition, children);

                tocCollection.Add(tocItem);
                flatListOfTocs.Add(tocItem);

                // The child handle is still needed here to reach its children, so it is disposed
                // only after the recursive call returns.
                GetTOCItemChildren(tocChild, children, flatListOfTocs);

                NativeCommandExecutor.Instance.DisposeTOCItem(tocChild);
            }
        }


        #endregion

        #region UI-related Members

        public delegate void UpdateImageHandler(object sender, EventArgs e);
        public event UpdateImageHandler UpdateImage = delegate { };
        public Size VisibleSize { get; set; }

        private delegate void renderImage();

        #endregion

        #region Constructor
        /// <summary>
        /// Class Constructor
        /// </summary>
        public Document()
        {
            // Image is always a DrawingImage. RecreateImage, RenderImage and the surface callbacks
            // all cast it back to that type without checking.
            this.Image = new DrawingImage();
            this.m_requestRepaint = RequestRepaint;
            this.m_reportNavigation = ReportNavigation;
        }

        #endregion

        #region public methods (i.e. generic API functionality)

        /// <summary>
        /// Loads/parses/redners the document/file for reading (i.e. it opens it in the reader)
        /// </summary>
        /// <param name="libraryItem">The library item.</param>
        /// <returns>True/False - was the document loaded successfully?</returns>
        public Boolean Create(DocumentLibraryItem libraryItem)
        {
            // The document is loaded before anything is torn down. If loading fails, the document
            // that is already open stays usable.
            DocumentLoader loader = new DocumentLoader(libraryItem.Uri.ToString(), libraryItem.TypeCharacteristics.GetMimeType(), false, libraryItem.Password, ErrorCallback);

            IntPtr doc = loader.Load();
            if (doc == IntPtr.Zero)
            {
                // Load failed.
                return false;
            }

            // Only runs once the new document loaded. It releases the previous renderer and
            // document handles before the fields are overwritten.
            Unload();

            this.m_doc = doc;
            this.m_loader = loader;

            // The renderer gets the delegates held in fields, so they outlive this call for as
            // long as native code can invoke them.
            this.m_renderer = NativeCommandExecutor.Instance.CreateRenderer(m_doc, m_requestRepaint, m_reportNavigation);
            if (this.m_renderer == IntPtr.Zero)
            {
                throw new InvalidOperationException("Renderer was not created.");
            }
            else
            {
                // The TOC is rebuilt from scratch for each document. Positions come from
                // GetPagePositionFromLocation, so they are valid only for this document.
                IntPtr TOCRoot = NativeCommandExecutor.Instance.GetTOCRoot(this.m_doc);
                this.m_tocItems = new List<TOCItem>();
                this.m_flatListOfTocItems = new List<TOCItem>();
                this.GetTOCItemChildren(TOCRoot, this.m_tocItems, this.m_flatListOfTocItems);
                NativeCommandExecutor.Instance.DisposeTOCItem(TOCRoot);

                // Dispose any page manager left over from an earlier document before it is
                // replaced.
                if (PageManager != null)
                {
                    PageManager.Dispose();
                }
                this.PageManager = new DocumentPageManager(m_doc, m_renderer, this, libraryItem);
            }

            this.m_didNavigationHappen = false;
            return true;
        }

        /// <summary>
        /// Unloads the current document.
        /// </summary>
        public void Unload()
        {
            // Order matters: the renderer was created from the document, so it is disposed first
            // and the document after it.
            if (m_renderer != IntPtr.Zero)
            {
                NativeCommandExecutor.Instance.DisposeRenderer(m_renderer);
                m_renderer = IntPtr.Zero;
            }
            if (m_doc != IntPtr.Zero)
            {
                NativeCommandExecutor.Instance.DisposeDocument(m_doc);
                m_doc = IntPtr.Zero;
            }
            m_loader = null;
        }

        public Boolean IsSpineRightToLeft()
        {
            return NativeCommandExecutor.Instance.IsSpineRightToLeft(m_doc);
        }

        /// <summary>
        /// Returns the scaled natural size of the page or pages displayed.
        /// </summary>
        /// <returns></returns>
        public Size GetCurrentNaturalSize()
        {
            return NativeCommandExecutor.Instance.GetNaturalSize(this.m_renderer).Size;
        }

        /// <summary>
        /// Recreates image
        /// </summary>
        /// <param name="size"></param>
        public void RecreateImage(Nullable<Size> size)
        {
            RecreateImage(size, null);
        }

        /// <summary>
        /// Recreates the image with a potential zoom SCALING FACTOR.
        /// 
        /// Note: the size parameter takes the size of the current zoom
        /// (instead of zoom+1 or zoom-1)
        /// </summary>
        /// <param name="size"></param>
        public void RecreateImage(Nullable<Size> size, Nullable<double> scale)
        {
            // Does nothing when no document is loaded, because every later step needs the
            // renderer.
            if (this.m_renderer == IntPtr.Zero)
            {
                return;
            }
            if (size.HasValue)
                this.RenderedSize = size.Value;
            else
            {
                this.RenderedSize = GetCurrentNaturalSize();
            }
            DrawingImage imgDrawingGroup = (DrawingImage)Image;
            // Clear the old drawing first. If the size below works out to zero, the image is left
            // empty rather than showing a stale page.
            imgDrawingGroup.Drawing = null;

            if (scale != null)
            {
                // The scale multiplies the size just chosen. For example, an 600x800 natural size
                // with scale 1.5 becomes 900x1200 before ScaleFactor is applied.
                this.RenderedSize = new Size(this.RenderedSize.Width * scale.Value,
                    this.RenderedSize.Height * scale.Value);
                NativeCommandExecutor.Instance.SetScale(m_renderer, scale.Value);
            }
            // Pixel dimensions include the DPI ScaleFactor. With RenderedSize 900x1200 and
            // ScaleFactor (1.25, 1.25), the bitmap is 1125x1500 at 120 DPI, so it still lays out
            // at 900x1200 device-independent units.
            int width = (int)(RenderedSize.Width * ScaleFactor.X);
            int height = (int)(RenderedSize.Height * ScaleFactor.Y);
            // A zero or negative size cannot back a WriteableBitmap. In that case no image is
            // created and UpdateImage is not raised.
            if (width <= 0 || height <= 0)
            {
                return;
            }

            ImageDrawing imgDraw = new ImageDrawing();
            imgDraw.Rect = new Rect(new Size(width, height));

            // Bgr32 means 4 bytes per pixel with no alpha. InvertRectangle depends on this layout.
            WriteableBitmap img = new WriteableBitmap(width, height, 96 * ScaleFactor.X, 96 * ScaleFactor.Y, PixelFormats.Bgr32, null);
            imgDraw.ImageSource = img;
            ((DrawingImage)Image).Drawing = imgDraw;
            // Marks the whole new bitmap as needing a repaint, so RenderImage draws every pixel.
            m_drawRect = imgDraw.Rect;

            RenderImage();

            // Fire event after the image has been created.
            this.UpdateImage(this, null);
        }

        /// <summary>
        /// Just resets navigation flag
        /// </summary>
        public void ResetNavigationFlag()
        {
            m_didNavigationHappen = false;
        }

        /// <summary>
        /// Checks the navigation flag.
        /// Note that the navigation flag indicates whether or not 'user' navigation happened. (i.e. scrolling, next/back page, clicking media icons, etc.)
        /// </summary>
        /// <returns></returns>
        public bool CheckNavigationFlag()
        {
            return m_didNavigationHappen;
        }

        /// <summary>
        /// Report Navigation Callback sets flag to true.
        /// </summary>
        private void ReportNavigation()
        {
            m_didNavigationHappen = true;
        }

        /// <summary>
        /// Request Repaint Callback takes the given rectangle and adds it to the draw rectangle.
        /// Also dispatches a Render Image event.
        /// </summary>
        /// <param name="xMin">The minimum X value</param>
        /// <param name="yMin">The minimum Y value</param>
        /// <param name="xMax">The maximum X value</param>
        /// <param name="yMax">The maximum Y value</param>
        private void RequestRepaint(int xMin, int yMin, int xMax, int yMax)
        {
            // An empty m_drawRect means no RenderImage call is queued yet. Later requests only
            // widen the rectangle, so rapid repaint requests are merged into one render.
            Boolean drawRectHasBeenCleared = m_drawRect.IsEmpty;

            m_drawRect.Union(new Rect((double)xMin, (double)yMin, (uint)((double)xMax - xMin), (uint)((double)yMax - yMin)));
            if (drawRectHasBeenCleared)
            {
                // If drawRectHasBeenCleared was clear, a paint event has not been scheduled.
                System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new renderImage(RenderImage));              
            }
        }

        private void ErrorCallback(string fullErrorMsg)
        {
            if (ErrorHandler.IsRmsdkWarningMessage(fullErrorMsg))
            {
                return;
            }

            if (s_nonIgnorableRmsdkErrorCodes.Any(e => fullErrorMsg.StartsWith(e)))
            {
                ErrorHandler.Instance.ShowRmsdkErrorMessage(fullErrorMsg);
            }
        }

        /// <summary>
        /// Called by RequestRepaint.  This renders an inversion (or clears it if night mode is turned off)
        /// </summary>
        private void RenderImage()
        {
            // Can be called from the dispatcher after RecreateImage cleared or skipped the
            // drawing, so a missing drawing is treated as nothing to do.
            ImageDrawing imgDraw = (ImageDrawing)((DrawingImage)Image).Drawing;

            if (imgDraw == null || imgDraw.ImageSource == null)
                return;            
            

            // Clip the pending area to the bitmap's pixel bounds, which are RenderedSize times
            // ScaleFactor, so native rendering never writes outside the back buffer.
            Rect maxRect = new Rect(
                new Size(RenderedSize.Width,
                    RenderedSize.Height));
            maxRect.Scale(ScaleFactor.X, ScaleFactor.Y);

            m_drawRect.Intersect(maxRect);
            // Coordinates are truncated to whole pixels for the native call. The unrounded copy is
            // kept for the night-mode inversion.
            Int32Rect intDrawRect = new Int32Rect((int)m_drawRect.X, (int)m_drawRect.Y, (int)m_drawRect.Width, (int)m_drawRect.Height);

            Rect doubleDrawRect = new Rect(m_drawRect.X, m_drawRect.Y, m_drawRect.Width, m_drawRect.Height);

            // Clear out the draw rectangle.
            m_drawRect = Rect.Empty;

            // An empty rectangle stays empty after Intersect, and its negative width fails this
            // check, so nothing is rendered.
            if (intDrawRect.X < 0 || intDrawRect.Y < 0 || intDrawRect.Width < 0 || intDrawRect.Height < 0)
            {
                return;
            }

            NativeCommandExecutor.Instance.SetViewport(m_renderer, RenderedSize.Width, RenderedSize.Height);
            // The row stride passed is the bitmap's pixel width. Native code gets the back buffer
            // through SurfaceCheckout and must call SurfaceCheckin to unlock it.
            NativeCommandExecutor.Instance.RenderSurface(m_renderer, intDrawRect.X, intDrawRect.Y,
                intDrawRect.X + intDrawRect.Width, intDrawRect.Y + intDrawRect.Height, (int)imgDraw.Rect.Width,
                this.SurfaceCheckout, this.SurfaceCheckin);

            // Inversion runs after native drawing and only over the area just repainted. Pixels
            // outside it keep their earlier inversion.
            if (UserSettings.Instance.NightModeSetting.Setting == true)
            {
                InvertRectangle(doubleDrawRect);
            }
        }

        /// <summary>
        /// Locks the bitmap and returns its back buffer for native writes. The area is marked dirty
        /// so WPF shows it after Unlock.
        /// </summary>
        private IntPtr SurfaceCheckout(int minX, int minY, int maxX, int maxY)
        {
            var imgDraw = (ImageDrawing)((DrawingImage)Image).Drawing;
            var img = imgDraw.ImageSource as WriteableBitmap;
            img.Lock();
            img.AddDirtyRect(new Int32Rect(minX, minY, maxX - minX, maxY - minY));
            return img.BackBuffer;
        }

        private void SurfaceCheckin()
        {
            var imgDraw = (ImageDrawing)((DrawingImage)Image).Drawing;
            var img = imgDraw.ImageSource as WriteableBitmap;
            img.Unlock();
        }

        public void InvertRectangle(Rect rect)
        {
            var imgDraw = (ImageDrawing)((DrawingImage)Image).Drawing;
            var img = imgDraw.ImageSource as WriteableBitmap;

            img.Lock();

            
            // With Bgr32 this gives 4 bytes per pixel. A 1125-pixel-wide image then has a stride
            // of 4500 bytes.
            var bytesPerPixel = img.Format.BitsPerPixel / 8;
            int stride = img.PixelWidth * bytesPerPixel;
            byte[] origPixels = new byte[stride * img.PixelHeight];

            var rectInInt = new Int32Rect((int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height);
            img.Unlock();
            // The whole bitmap is copied into managed memory, so offsets below use full-image
            // coordinates.
            img.CopyPixels(origPixels, stride, 0);

            img.Lock();

            for (int yy = rectInInt.Y; yy < rectInInt.Y + rectInInt.Height; ++yy)
            {
                for (int xx = rectInInt.X; xx < rectInInt.X + rectInInt.Width; ++xx)
                {
                    // Byte offset of pixel (xx, yy). For example, pixel (10, 2) in a 1125-wide
                    // Bgr32 image starts at (10 + 2*1125)*4 = 9040.
                    int offset = (xx + yy * img.PixelWidth) * bytesPerPixel;

                    // Note: if/when more pixel formats are allowed, the bytes per pixel will change,
                    // and logic must be added to handle removing/adding alpha channels, taking
                    // the other channels in account, etc.
                    for (int i = 0; i < 3; ++i)
                    {
                        int realPixIndex = offset + i;
                        origPixels[realPixIndex] = (byte)~origPixels[realPixIndex];
                    }

                    // Do not invert the alpha channel!
                }
            }

            img.AddDirtyRect(rectInInt);

            // The source offset is the rectangle's own origin in the full-image buffer, so only
            // the inverted region is written back.
            img.WritePixels(rectInInt, origPixels, stride, rectInInt.X, rectInInt.Y);

            img.Unlock();
        }

        #endregion

        #region Navigation

        /// <summary>
        /// Returns the location at the current page number
        /// </summary>
        /// <param name="bookmark">The bookmark.</param>
        /// <returns>Location at the current page number</returns>
        public Location GetLocationFromBookmark(string bookmark)
        {
            return NativeCommandExecutor.Instance.GetLocationFromBookmark(m_doc, bookmark);
        }

        /// <summary>
        /// Gets page number from bookmark.
        /// </summary>
        /// <param name="bookmark">The bookmark.</param>
        /// <returns></returns>
        public double GetPageNumberFromBookmark(string bookmark)
        {
            // The temporary Location is disposed once its page position has been read.
            using (Location loc = NativeCommandExecutor.Instance.GetLocationFromBookmark(m_doc, bookmark))
            {
                return NativeCommandExecutor.Instance.GetPagePositionFromLocation(loc);
            }
        }

        /// <summary>
        /// Returns the bookmark at the location's current page number
        /// </summary>
        /// <param name="location">The location.</param>
        /// <returns></returns>
        private String GetBookmarkFromLocation(Location location)
        {
            StringBuilder bookmarkBuilder = new StringBuilder(1024);
            NativeCommandExecutor.Instance.GetBookmarkLocation(
                location, bookmarkBuilder, bookmarkBuilder.Capacity);
            return bookmarkBuilder.ToString();
        }

        /// <summary>
        /// Returns the bookmark at the location's current page number
        /// </summary>
        /// <returns></returns>
        public String GetBookmarkFromCurrentLocation()
        {
            // The Location is native-backed, so it is disposed after the bookmark string is copied
            // out.
            Location location = NativeCommandExecutor.Instance.GetCurrentLocation(m_renderer);
            String ret = GetBookmarkFromLocation(location);
            location.Dispose();
            return ret;
        }

        /// <summary>
        /// Returns the CFI at the location's current page number.
        /// </summary>
        /// <returns></returns>
        public String GetCfiFromCurrentLocation()
        {
            using (Location location = NativeCommandExecutor.Instance.GetCurrentLocation(m_renderer))
            {
                // Fixed 1024-character buffer. The output is limited to whatever fits in that
                // capacity.
                StringBuilder cfiBuilder = new StringBuilder(1024);
                NativeCommandExecutor.Instance.GetCfiLocation(
                    location, cfiBuilder, cfiBuilder.Capacity);
                return cfiBuilder.ToString();
            }
        }

        /// <summary>
        /// Calls the current page number from the Native Code.
        /// (gets a 0-based page number, eg - cover page is page 0)
        /// </summary>
        /// <returns>Page number in a 0's based index (eg. Cover page is 0)</returns>
        public double GetPageNumberFromCurrentLocation()
        {
            using (Location location = NativeCommandExecutor.Instance.GetCurrentLocation(m_renderer))
            {
                return NativeCommandExecutor.Instance.GetPagePositionFromLocation(location);
            }
        }

        public double GetEndBookPageNumber()
        {
            using (Location location = NativeCommandExecutor.Instance.GetEnd(m_doc))
            {
                return NativeCommandExecutor.Instance.GetPagePositionFromLocation(location);
            }
        }

        #endregion

        #region Annotations
        /// <summary>
        /// Returns annotation from the current page (0-based index)
        /// </summary>
        /// <param name="range">The range for an existing annotation. If null, then create a default one.</param>
        /// <returns></returns>
        public Annotation CreateAnnotation(Range range)
        {
            // When range is null, the result has only a start bookmark, with empty end and text.
            string beginningBookmark;
            string endBookmark;
            string annotatedText;
            int textSize;
            StringBuilder resultText;

            if (range != null)
            {
                // Existing annotation
                beginningBookmark = GetBookmarkFromLocation(range.Beginning);
                endBookmark = GetBookmarkFromLocation(range.End);
                textSize = NativeCommandExecutor.Instance.GetTextSize(this.m_doc, range.Beginning, range.End);
                resultText = new StringBuilder(textSize + 2);
                NativeCommandExecutor.Instance.GetText(this.m_doc, range.Beginning, range.End, resultText, resultText.Capacity);
                annotatedText = resultText.ToString();
                // Existing ranges are retagged as annotations. This changes the caller's Range
                // object, and with it the highlight colour chosen later.
                range.HighlightType = HighlightType.Annotation;
            }
            else
            {
                // Default annotation
                beginningBookmark = GetBookmarkFromCurrentLocation();
                endBookmark = string.Empty;
                annotatedText = string.Empty;
            }
            return new Annotation(beginningBookmark, endBookmark, annotatedText, range);
        }

        /// <summary>
        /// Highlights the range and navigates to it on the native task queue.
        /// </summary>
        /// <param name="range">The range.</param>
        /// <param name="callback">The callback.</param>
        public void HighlightAndNavigateToRange(Range range, Action<Object> callback)
        {
            // Queues the object overload below on the native task queue. Its return value goes to
            // the callback.
            NativeCommandExecutor.Instance.ExecuteNativeTask(HighlightAndNavigateToRange, range, callback);
        }

        /// <summary>
        /// Removes the previous search highlight, then highlights the range and navigates to it.
        /// </summary>
        /// <param name="rangeObj">The range object.</param>
        /// <returns></returns>
        public object HighlightAndNavigateToRange(object rangeObj)
        {
            if (rangeObj == null)
            {
                throw new ArgumentNullException("The parameter 'rangeObj' should not be null.");
            }
            Range range = rangeObj as Range;

            // Only one search highlight is kept at a time. The previous one is removed before a
            // new one is drawn.
            if (lastFoundRange != null && lastFoundRange.IsFull)
            {
                NativeCommandExecutor.Instance.RemoveHighlight(m_renderer, lastFoundRange);
            }
            // A non-Range or invalid argument still clears the old highlight. It is then stored as
            // the last range found.
            if (range != null && range.IsValid)
            {
                range.HighlightType = HighlightType.Selection;
                NativeCommandExecutor.Instance.AddHighlight(m_renderer, range);
                NativeCommandExecutor.Instance.SetHighlightColor(m_renderer, range, HighlightColor.GetColor(range.HighlightType));
                NativeCommandExecutor.Instance.NavigateToHighlight(m_renderer, range);
            }
            // The next call removes this highlight, if it is full.
            lastFoundRange = range;
            return range;
        }

        /// <summary>
        /// Finds the text.
        /// </summary>
        /// <param name="beginning">The beginning.</param>
        /// <param name="end">The end.</param>
        /// <param name="text">The text.</param>
        /// <returns></returns>
        public Range FindText(Location beginning, Location end, string text)
        {
            Range range;
            // Null means no match between beginning and end.
            bool success = NativeCommandExecutor.Instance.FindText(this.m_doc, beginning, end, SearchFlags.None, text, out range);
            if (!success)
            {
                return null;
            }
            return range;
        }

        /// <summary>
        /// Hits the test.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        /// <returns></returns>
        public Location HitTest(double x, double y)
        {
            return NativeCommandExecutor.Instance.HitTest(m_renderer, x, y);
        }

        /// <summary>
        /// Removes the highlight.
        /// </summary>
        /// <param name="range">The range.</param>
        public void RemoveHighlight(Range range)
        {
            NativeCommandExecutor.Instance.RemoveHighlight(m_renderer, range);
        }

        public void HighlightRange(Range range)
        {
            NativeCommandExecutor.Instance.AddHighlight(m_renderer, range);
            NativeCommandExecutor.Instance.SetHighlightColor(m_renderer, range, HighlightColor.GetColor(range.HighlightType));
        }

        /// <summary>
        /// Returns string of the current text at the range.
        /// </summary>
        /// <param name="range">The range.</param>
        /// <returns></returns>
        public string GetText(Range range)
        {
            int textSize = NativeCommandExecutor.Instance.GetTextSize(this.m_doc, range.Beginning, range.End);
            StringBuilder resultText = new StringBuilder(textSize + 2);
            NativeCommandExecutor.Instance.GetText(this.m_doc, range.Beginning, range.End, resultText, resultText.Capacity);
            return resultText.ToString();
        }

        /// <summary>
        /// Returns the bounding boxes for a range.
        /// </summary>
        /// <param name="range">The range.</param>
        /// <returns></returns>
        public Rect[] GetRectangles(Range range)
        {
            var rangeInfo = NativeCommandExecutor.Instance.GetRangeInfo(m_renderer, range.Beginning, range.End);
            var boxNum = NativeCommandExecutor.Instance.GetBoxNum(rangeInfo);
            var boxRectArr = new List<Rect>();
            for (int i = 0; i < boxNum; i++)
            {
                var box = NativeCommandExecutor.Instance.GetBox(rangeInfo, i);
                if (box != null)
                {
                    boxRectArr.Add(box.Value);
                }
            }
            // The native range info is released after every box has been read out, and before
            // returning.
            NativeCommandExecutor.Instance.ReleaseRangeInfo(rangeInfo);
            return boxRectArr.ToArray();
            
        }

        /// <summary>
        /// Gets the link infos for the currently-visible pages.
        /// </summary>
        /// <returns></returns>
        public InternalLinkInfo[] GetCurrentLinkInfos()
        {
            int linkCount = NativeCommandExecutor.Instance.GetLinkCount(m_renderer);
            // With no links this returns null, not an empty array, so callers must check for null.
            if (linkCount <= 0)
            {
                return null;
            }

            InternalLinkInfo[] ret = new InternalLinkInfo[linkCount];
            for (int i = 0; i < linkCount; ++i)
            {
                ret[i] = new InternalLinkInfo(i, this, m_renderer);
            }
            return ret;
        }

        /// <summary>
        /// Returns the bounding boxes for a range.
        /// </summary>
        /// <param name="locationX">The first location.</param>
        /// <param name="locationY">The second location.</param>
        /// <param name="checkLocationOrder">True if need to check the locationOrder, False if already known.</param>
        /// <returns></returns>
        public Rect[] GetRectangles(Location locationX, Location locationY, Boolean checkLocationOrder)
        {
            Range range;
            if (checkLocationOrder)
            {
                // Orders the two locations into a Range. Equal locations give null, not an empty
                // array.
                int comparison = NativeCommandExecutor.Instance.CompareLocations(locationX, locationY);

                if (comparison == 0) return null;
                else if (comparison < 0) range = new Range(locationX, locationY);
                else range = new Range(locationY, locationX);
            }
            else
            {
                range = new Range(locationX, locationY);
            }
            var rangeInfo = NativeCommandExecutor.Instance.GetRangeInfo(m_renderer, range.Beginning, range.End);
            var boxNum = NativeCommandExecutor.Instance.GetBoxNum(rangeInfo);
            var boxRectArr = new List<Rect>();
            for (int i = 0; i < boxNum; i++)
            {
                var box = NativeCommandExecutor.Instance.GetBox(rangeInfo, i);
                if (box != null)
                {
                    boxRectArr.Add(box.Value);
                }
            }
            NativeCommandExecutor.Instance.ReleaseRangeInfo(rangeInfo);
            return boxRectArr.ToArray();
        }

        /// <summary>
        /// Gets the content stream iterator.
        /// </summary>
        /// <param name="location">The location.</param>
        /// <returns></returns>
        public IntPtr GetContentIterator(Location location)
        {
            return NativeCommandExecutor.Instance.GetContentIterator(this.m_doc, location);
        }
        #endregion

        #region DRM
        /// <summary>
        /// Gets the permissions of the current document.
        /// </summary>
        /// <returns></returns>
        public PermissionSet RefreshPermissions()
        {
            return new PermissionSet(m_doc);
        }

        #endregion

        #region Settings

        /// <summary>
        /// Shows the page numbers on the current renderer.
        /// </summary>
        /// <param name="shouldShow">if set to <c>true</c> [should show].</param>
        public void ShowPageNumbers(bool shouldShow)
        {
            NativeCommandExecutor.Instance.ShowPageNumbers(this.m_renderer, shouldShow);
        }

        /// <summary>
        /// Gets the default size of the font.
        /// </summary>
        /// <returns></returns>
        public double GetDefaultFontSize()
        {
            return NativeCommandExecutor.Instance.GetDefaultFontSize(this.m_renderer);
        }

        /// <summary>
        /// Sets the default size of the font.
        /// </summary>
        /// <param name="fontSize">Size of the font.</param>
        public void SetDefaultFontSize(double fontSize)
        {
            NativeCommandExecutor.Instance.SetDefaultFontSize(this.m_renderer, fontSize);
        }

        #endregion

        #region Multi-touch
        
        /// <summary>
        /// Logs a Windows mouse or touch event in the renderer.
        /// </summary>
        /// <param name="eventPtr">The event pointer.</param>
        public void HandleEvent(IntPtr eventPtr)
        {
            NativeCommandExecutor.Instance.HandleEvent(this.m_renderer, eventPtr);
        }

        /// <summary>
        /// Gets the MouseLocationInfo of the touch/mouse event last processed by the renderer.
        /// </summary>
        /// <returns></returns>
        public IntPtr GetLastMouseLocationInfo()
        {
            return NativeCommandExecutor.Instance.GetLastMouseLocationInfo(this.m_renderer);
        }

        #endregion
        
        /// <summary>
        /// Finds the enclosing chapter.
        /// </summary>
        public TOCItem FindEnclosingChapter(double pagePosition)
        {
            // With an empty TOC, endIndex is -1, and the first check in the search returns null.
            return FindEnclosingChapter(pagePosition, 0, this.m_flatListOfTocItems.Count - 1);
        }

        private TOCItem FindEnclosingChapter(double pagePosition, int startIndex, int endIndex)
        {
            if (startIndex > endIndex)
                return null;
            // Positions before the first entry in the searched span have no enclosing chapter.
            if (pagePosition < this.m_flatListOfTocItems[startIndex].PagePosition)
                return null;
            // At or past the last entry's position, that entry is the chapter.
            if (pagePosition >= this.m_flatListOfTocItems[endIndex].PagePosition)
                return m_flatListOfTocItems[endIndex];
            int middleIndex = (startIndex + endIndex) / 2;
            if (pagePosition >= this.m_flatListOfTocItems[middleIndex].PagePosition)
            {
                // middleIndex is below endIndex here, because the endIndex case already returned,
                // so middleIndex + 1 is in range.
                if (pagePosition < this.m_flatListOfTocItems[middleIndex + 1].PagePosition)
                    return m_flatListOfTocItems[middleIndex];
                else
                    return FindEnclosingChapter(pagePosition, middleIndex + 1, endIndex);
            }
            else
                return FindEnclosingChapter(pagePosition, startIndex, middleIndex - 1);
        }

        public Range GetFullBookRange()
        {
            return new Range(NativeCommandExecutor.Instance.GetBeginning(m_doc), NativeCommandExecutor.Instance.GetEnd(m_doc));
        }
    }
}
