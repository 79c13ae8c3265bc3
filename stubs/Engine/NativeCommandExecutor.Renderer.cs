// Stand-in for the native reading/DRM engine, which cannot be had: this is not the engine itself.
// Renderers: screens are the book's pages, drawn as blank white surfaces; hit tests and boxes use
// a plain grid of characters over the viewport.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;

namespace Fennovan.JalsaVel.Interop
{
    internal partial class NativeCommandExecutor
    {
        private const double c_naturalWidth = 600;
        private const double c_naturalHeight = 800;
        private const int c_gridColumns = 50;
        private const int c_gridLines = c_charsPerPage / c_gridColumns;
        private const double c_defaultFontSize = 12;
        private const int c_embedElement = 8;
        private const int c_textElement = 4;

        /// <summary>
        /// Repaint requests cover the whole surface; the caller clips them to its bitmap.
        /// </summary>
        private const int c_wholeSurface = 1 << 16;

        private sealed class View
        {
            public Book Book;
            public int Page;
            public double Width = c_naturalWidth;
            public double Height = c_naturalHeight;
            public double FontSize = c_defaultFontSize;
            public RequestRepaint Repaint;
            public int LastHighlight;
        }

        private sealed class DisplayElement
        {
            public int Type;
            public string Url = string.Empty;
        }

        #region Renderer
        public IntPtr CreateRenderer(IntPtr document, RequestRepaint requestRepaint, ReportNavigation reportNavigation)
        {
            return AddObject(new View { Book = GetObject<Book>(document), Repaint = requestRepaint });
        }

        public void DisposeRenderer(IntPtr renderer)
        {
            RemoveObject(renderer);
        }

        public Rect GetNaturalSize(IntPtr renderer)
        {
            return new Rect(0, 0, c_naturalWidth, c_naturalHeight);
        }

        public void SetViewport(IntPtr renderer, double width, double height)
        {
            View view = GetObject<View>(renderer);
            view.Width = width;
            view.Height = height;
        }

        public void SetScale(IntPtr renderer, double scale)
        {
        }

        public void SetMargins(IntPtr renderer, double top, double right, double bottom, double left)
        {
        }

        public void ShowPageNumbers(IntPtr renderer, bool show)
        {
        }

        public double GetDefaultFontSize(IntPtr renderer)
        {
            return GetObject<View>(renderer).FontSize;
        }

        public void SetDefaultFontSize(IntPtr renderer, double fontSize)
        {
            GetObject<View>(renderer).FontSize = fontSize;
        }

        /// <summary>
        /// Checks the surface out once, fills the area white (4 bytes a pixel, rows of stride
        /// pixels) and checks it back in.
        /// </summary>
        public void RenderSurface(IntPtr renderer, int minX, int minY, int maxX, int maxY, int stride,
            SurfaceCheckout surfaceCheckout, SurfaceCheckin surfaceCheckin)
        {
            IntPtr surface = surfaceCheckout(minX, minY, maxX, maxY);
            try
            {
                if (surface != IntPtr.Zero && maxX > minX && maxY > minY)
                {
                    byte[] white = new byte[(maxX - minX) * 4];
                    for (int i = 0; i < white.Length; i++)
                    {
                        white[i] = 0xFF;
                    }
                    for (int y = minY; y < maxY; y++)
                    {
                        Marshal.Copy(white, 0, surface + (y * stride + minX) * 4, white.Length);
                    }
                }
            }
            finally
            {
                surfaceCheckin();
            }
        }
        #endregion

        #region Navigation
        private static void ShowPage(View view, int page)
        {
            view.Page = Math.Max(0, Math.Min(page, view.Book.PageStarts.Count - 1));
            view.Repaint(0, 0, c_wholeSurface, c_wholeSurface);
        }

        public Location GetCurrentLocation(IntPtr renderer)
        {
            View view = GetObject<View>(renderer);
            return new Location(NewLocation(view.Book, view.Book.PageStarts[view.Page]));
        }

        public double GetCurrentPagePosition(IntPtr renderer)
        {
            return GetObject<View>(renderer).Page;
        }

        public void NavigateToLocation(IntPtr renderer, IntPtr location)
        {
            View view = GetObject<View>(renderer);
            ShowPage(view, view.Book.PageOf(GetObject<BookLocation>(location).Offset));
        }

        public void NavigateToPagePosition(IntPtr document, IntPtr renderer, double page)
        {
            ShowPage(GetObject<View>(renderer), (int)page);
        }

        public bool NextScreen(IntPtr renderer)
        {
            View view = GetObject<View>(renderer);
            if (view.Page + 1 >= view.Book.PageStarts.Count)
            {
                return false;
            }
            ShowPage(view, view.Page + 1);
            return true;
        }

        public bool PreviousScreen(IntPtr renderer)
        {
            View view = GetObject<View>(renderer);
            if (view.Page <= 0)
            {
                return false;
            }
            ShowPage(view, view.Page - 1);
            return true;
        }
        #endregion

        #region Highlights (blank pages show none; a highlight only gets its index)
        public void AddHighlight(IntPtr renderer, Range range)
        {
            range.Index = ++GetObject<View>(renderer).LastHighlight;
        }

        public void RemoveHighlight(IntPtr renderer, Range range)
        {
        }

        public void SetHighlightColor(IntPtr renderer, Range range, System.Drawing.Color color)
        {
        }

        public void NavigateToHighlight(IntPtr renderer, Range range)
        {
            NavigateToLocation(renderer, range.Beginning);
        }
        #endregion

        #region Hit tests and boxes
        /// <summary>
        /// Maps a point to the character under it in the grid of the current page.
        /// </summary>
        public Location HitTest(IntPtr renderer, double x, double y)
        {
            View view = GetObject<View>(renderer);
            int column = Math.Max(0, Math.Min(c_gridColumns - 1, (int)(x * c_gridColumns / view.Width)));
            int line = Math.Max(0, Math.Min(c_gridLines - 1, (int)(y * c_gridLines / view.Height)));
            int start = view.Book.PageStarts[view.Page];
            int offset = Math.Min(start + line * c_gridColumns + column, view.Book.PageEnd(view.Page));
            return new Location(NewLocation(view.Book, offset));
        }

        /// <summary>
        /// One box per grid line of the range's part on the current page.
        /// </summary>
        public IntPtr GetRangeInfo(IntPtr renderer, IntPtr beginning, IntPtr end)
        {
            View view = GetObject<View>(renderer);
            int pageStart = view.Book.PageStarts[view.Page];
            int first = Math.Max(GetObject<BookLocation>(beginning).Offset, pageStart) - pageStart;
            int last = Math.Min(GetObject<BookLocation>(end).Offset, view.Book.PageEnd(view.Page)) - pageStart;
            double cellWidth = view.Width / c_gridColumns;
            double cellHeight = view.Height / c_gridLines;
            List<Rect> boxes = new List<Rect>();
            for (int line = first / c_gridColumns; first < last && line <= (last - 1) / c_gridColumns; line++)
            {
                int from = Math.Max(first, line * c_gridColumns) - line * c_gridColumns;
                int to = Math.Min(last, (line + 1) * c_gridColumns) - line * c_gridColumns;
                boxes.Add(new Rect(from * cellWidth, line * cellHeight, (to - from) * cellWidth, cellHeight));
            }
            return AddObject(boxes);
        }

        public int GetBoxNum(IntPtr rangeInfo)
        {
            return GetObject<List<Rect>>(rangeInfo).Count;
        }

        public Rect? GetBox(IntPtr rangeInfo, int index)
        {
            return GetObject<List<Rect>>(rangeInfo)[index];
        }

        public void ReleaseRangeInfo(IntPtr rangeInfo)
        {
            RemoveObject(rangeInfo);
        }
        #endregion

        #region Links and mouse events (the stand-in lays out no links)
        public int GetLinkCount(IntPtr renderer)
        {
            return 0;
        }

        public IntPtr GetLinkStart(IntPtr renderer, int index)
        {
            throw new ArgumentOutOfRangeException("index");
        }

        public IntPtr GetLinkEnd(IntPtr renderer, int index)
        {
            throw new ArgumentOutOfRangeException("index");
        }

        public IntPtr CreateMouseEvent(int eventType, int button, int modifiers, int x, int y)
        {
            return AddObject(new int[] { eventType, button, modifiers, x, y });
        }

        /// <summary>
        /// The renderer takes the event over; with no links nothing happens.
        /// </summary>
        public void HandleEvent(IntPtr renderer, IntPtr mouseEvent)
        {
            RemoveObject(mouseEvent);
        }

        /// <summary>
        /// The renderer itself holds its last mouse information.
        /// </summary>
        public IntPtr GetLastMouseLocationInfo(IntPtr renderer)
        {
            return renderer;
        }

        public int GetLinkUrlSize(IntPtr mouseLocationInfo)
        {
            return 0;
        }

        public void GetLinkUrl(IntPtr mouseLocationInfo, StringBuilder url, int capacity)
        {
            FillBuffer(url, capacity, string.Empty);
        }
        #endregion

        #region Display elements
        /// <summary>
        /// The elements of the current page of the given types: its images, then its text when it
        /// has any.
        /// </summary>
        public IntPtr CreateDisplayElementSet(IntPtr renderer, int types)
        {
            View view = GetObject<View>(renderer);
            Book book = view.Book;
            int pageStart = book.PageStarts[view.Page];
            int pageEnd = book.PageEnd(view.Page);
            List<IntPtr> elements = new List<IntPtr>();
            if ((types & c_embedElement) != 0)
            {
                foreach (KeyValuePair<int, string> image in book.Images)
                {
                    if (image.Key >= pageStart && image.Key < pageEnd)
                    {
                        elements.Add(AddObject(new DisplayElement { Type = c_embedElement, Url = book.Url + "/" + image.Value }));
                    }
                }
            }
            if ((types & c_textElement) != 0 && book.Text.ToString(pageStart, pageEnd - pageStart).Trim().Length > 0)
            {
                elements.Add(AddObject(new DisplayElement { Type = c_textElement }));
            }
            return AddObject(elements);
        }

        public int GetNumDisplayElements(IntPtr displayElementSet)
        {
            return GetObject<List<IntPtr>>(displayElementSet).Count;
        }

        public IntPtr GetDisplayElement(IntPtr displayElementSet, int index)
        {
            return GetObject<List<IntPtr>>(displayElementSet)[index];
        }

        public int GetDisplayElementType(IntPtr displayElement)
        {
            return GetObject<DisplayElement>(displayElement).Type;
        }

        public int GetDisplayElementUrlSize(IntPtr displayElement)
        {
            return GetObject<DisplayElement>(displayElement).Url.Length;
        }

        public void GetDisplayElementUrl(IntPtr displayElement, StringBuilder url, int capacity)
        {
            FillBuffer(url, capacity, GetObject<DisplayElement>(displayElement).Url);
        }

        /// <summary>
        /// Only text elements are made, and only for pages with text.
        /// </summary>
        public bool IsElementNotEmpty(IntPtr displayElement)
        {
            return GetObject<DisplayElement>(displayElement).Type == c_textElement;
        }

        public void DisposeDisplayElementSet(IntPtr displayElementSet)
        {
            List<IntPtr> elements;
            lock (m_objects)
            {
                object value;
                m_objects.TryGetValue(displayElementSet, out value);
                elements = value as List<IntPtr>;
            }
            if (elements != null)
            {
                elements.ForEach(RemoveObject);
                RemoveObject(displayElementSet);
            }
        }
        #endregion
    }
}
