// Stand-in for Word's object model (Microsoft.Office.Interop.Word), not Word: see Document.cs.
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// The document's window on screen. It lays out each paragraph as one line of LineHeight
    /// pixels and each shown character at CharWidth pixels, from its top-left, starting at the
    /// paragraph it is scrolled to. Its rectangle is reported to user32 each time it is set.
    /// </summary>
    public class Window
    {
        public const int LineHeight = 20;
        public const int CharWidth = 8;
        private static int lastHwnd;
        private readonly Document document;
        private int left;
        private int top;
        private int width = 800;
        private int height = 600;
        private int firstLine;

        internal Window(Document document)
        {
            this.document = document;
            Hwnd = Interlocked.Increment(ref lastHwnd);
            Application = new Application(document);
            move();
        }

        public int Hwnd { get; private set; }
        public Application Application { get; private set; }
        public int Left { get { return left; } set { left = value; move(); } }
        public int Top { get { return top; } set { top = value; move(); } }
        public int Width { get { return width; } set { width = value; move(); } }
        public int Height { get { return height; } set { height = value; move(); } }

        [DllImport("user32.dll")]
        private static extern bool MoveWindow(IntPtr hWnd, int X, int Y, int nWidth, int nHeight, bool bRepaint);

        private void move()
        {
            MoveWindow(new IntPtr(Hwnd), left, top, width, height, true);
        }

        /// <summary>
        /// Scrolls down by Down lines, that is paragraphs.
        /// </summary>
        public void SmallScroll(int Down)
        {
            firstLine += Down;
        }

        /// <summary>
        /// The empty Range at the shown character under the point, or at the paragraph mark past a
        /// line's end; null outside the window or below the last line.
        /// </summary>
        public object RangeFromPoint(int x, int y)
        {
            if (x < left || x >= left + width || y < top || y >= top + height)
            {
                return null;
            }
            int line = firstLine + (y - top) / LineHeight;
            int position = 0;
            for (int passed = 0; passed < line; )
            {
                if (++position >= document.text.Length)
                {
                    return null;
                }
                if (document.startsParagraph(position))
                {
                    passed++;
                }
            }
            int column = (x - left) / CharWidth;
            while (position + 1 < document.text.Length && document.text[position] != '\r' && (document.isHidden(position) || column-- > 0))
            {
                position++;
            }
            return new Range(document, position, position);
        }

        /// <summary>
        /// The screen box of a Range: from its first character's line and column, as wide as its
        /// shown text and as high as the lines it spans.
        /// </summary>
        public void GetPoint(out int ScreenPixelsLeft, out int ScreenPixelsTop, out int ScreenPixelsWidth, out int ScreenPixelsHeight, object obj)
        {
            Range range = (Range)obj;
            int line = document.lineOf(range.Start);
            ScreenPixelsLeft = left + document.shown(document.paragraphAt(range.Start).Range.Start, range.Start).Length * CharWidth;
            ScreenPixelsTop = top + (line - firstLine) * LineHeight;
            ScreenPixelsWidth = range.Text.Length * CharWidth;
            ScreenPixelsHeight = (document.lineOf(Math.Max(range.Start, range.End - 1)) - line + 1) * LineHeight;
        }
    }

    public class Application
    {
        internal Application(Document document)
        {
            ActiveDocument = document;
        }

        public Document ActiveDocument { get; private set; }
    }
}
