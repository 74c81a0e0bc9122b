/*
 * Wraps Word interop calls that find paragraphs by character position, walk runs of them, hash
 * their text, and work out which paragraphs are on screen. getVisiblePostionInDocument samples
 * points in the document window and averages the character positions under them, returning -1 when
 * none hit. getVisibleParagraphs takes that position and grows outward from its paragraph in both
 * directions while isParagraphVisible reports overlap with the window rectangle. A retry counter
 * passed by ref is shared by both walks. Most methods swallow exceptions and return null, an empty
 * or partial list, or -1.
 */
using checker_wps_addin.Utils;
using Microsoft.Office.Interop.Word;
using System;
using System.Collections.Generic;
using System.Linq;
using Document = Microsoft.Office.Interop.Word.Document;
using Paragraph = Microsoft.Office.Interop.Word.Paragraph;
using Range = Microsoft.Office.Interop.Word.Range;
using Window = Microsoft.Office.Interop.Word.Window;

namespace checker_wps_addin.Component
{
    public class ComponentUtil
    {
        public static Microsoft.Office.Interop.Word.Paragraph getFirstParagraph(Document document)
        {
            try {
                // A collapsed range at position 0 lies in the first paragraph; any interop failure
                // yields null.
                return document.Range(0, 0).Paragraphs.First;
            } catch (Exception e) {
                
            }
            return null;
        }

        public static Microsoft.Office.Interop.Word.Paragraph getParagraph(Document document,int index)
        {
            try {
                // index is a character position, not a paragraph number; the paragraph containing
                // that position is returned, or null on failure.
                return document.Range(index, index).Paragraphs.First;
            } catch (Exception e) {
                
            }
            return null;
        }

        public static List<Microsoft.Office.Interop.Word.Paragraph> getPararaphs(Paragraph start, int count)
        {
            List<Paragraph> result = new List<Paragraph>();
            Paragraph current = start;
            // Collects at most count paragraphs in document order, stopping early when current
            // becomes null; count <= 0 or a null start gives an empty list.
            while (result.Count < count && current != null)
            {
                result.Add(current);
                current = current.Next();
            }
            return result;
        }

        public static string getParagraphMd5(Paragraph paragraph)
        {
           // Only the range text is passed in, so position and formatting do not affect the
           // result.
           return  StringUtil.getMd5String(paragraph.Range.Text);
        }

        public static List<string> getParagraphsMd5(List<Paragraph> paragraphs)
        {
            List<string> result = new List<string>();
            // Output is index-aligned with the input list.
            foreach(Paragraph paragraph in paragraphs)
            {
                result.Add(getParagraphMd5(paragraph));
            }
            return result;
        }

        public static void disableOfficeCheck(Document document)
        {
            // Setting both flags to true marks the document as already checked for spelling and
            // grammar.
            document.SpellingChecked = true;
            document.GrammarChecked = true;
        }

        public static List<Paragraph> getVisibleParagraphs(IntPtr documentWin, Document document, int visiblePosition)
        {
            List<Paragraph> result = new List<Paragraph>();
            try
            {
                // -1 is the "no position found" value returned by getVisiblePostionInDocument.
                if (visiblePosition == -1)
                {
                    return result;
                }
                int retryTime = 0;
                RECT rectDocumentWin;
                WinAPI.GetWindowRect(documentWin, out rectDocumentWin);
                Paragraph visibleParagraph = document.Range(visiblePosition, visiblePosition).Paragraphs.First;
                Paragraph pre = visibleParagraph.Previous();
                while (isParagraphVisible(pre, rectDocumentWin,document, ref retryTime))
                {
                    // Earlier paragraphs are inserted at the front so the final list stays in
                    // document order.
                    result.Insert(0, pre);
                    pre = pre.Previous();
                }

                result.Add(visibleParagraph);
                Paragraph next = visibleParagraph.Next();
                while (isParagraphVisible(next, rectDocumentWin, document, ref retryTime))
                {
                    result.Add(next);
                    next = next.Next();
                }
            }
            catch (Exception e)
            {

            }
            // If an exception interrupts a walk, the paragraphs gathered so far are still
            // returned.
            return result;
        }

        public static int getVisiblePostionInDocument(IntPtr documentWin, Window activeWindow)
        {
            RECT rectDocumentWin = new RECT();
            RECT rectActiveWindow = new RECT();
            WinAPI.GetWindowRect(documentWin, out rectDocumentWin);
            WinAPI.GetWindowRect(new IntPtr(activeWindow.Hwnd), out rectActiveWindow);
            int result = -1;
            List<int> startList = new List<int>();
            
            // End of the last sentence; sampled positions at or beyond it are ignored.
            int documentEnd = activeWindow.Application.ActiveDocument.Sentences[activeWindow.Application.ActiveDocument.Sentences.Count].End;
            try
            {
                int DocLeft = rectDocumentWin.Left;
                int DocTop = rectDocumentWin.Top;
                int DocRight = rectDocumentWin.Right;
                int DocBottom = rectDocumentWin.Bottom;
                int pointNum = 10;
                // Ten points along the window's diagonal from the top-left corner, e.g. Left 100,
                // Right 1100 gives xStep 100 and x values 100 through 1000.
                int xStep = (DocRight - DocLeft) / pointNum;
                int yStep = (DocBottom - DocTop) / pointNum;
                for (int i = 0; i < pointNum; i++)
                {
                    int x = DocLeft + xStep * i;
                    if (x > DocRight)
                    {
                        x = DocRight;
                    }
                    int y = DocTop + yStep * i;
                    if (y > DocBottom)
                    {
                        y = DocBottom;
                    }
                    try
                    {
                        // Each sample that fails or maps to no range is skipped rather than
                        // aborting the scan.
                        dynamic rangeAtPoint = activeWindow.RangeFromPoint(x, y);
                        if (rangeAtPoint == null)
                        {
                            continue;
                        }
                        Range range = (Range)rangeAtPoint;
                        int start = range.Start;
                        if (start >= documentEnd)
                        {
                            continue;
                        }
                        if (startList.Count == 0)
                        {
                            startList.Add(start);
                        }
                        else
                        {
                            // Only strictly increasing starts are kept, so repeats and points that
                            // map back to an earlier position are dropped.
                            if (start > startList.Last())
                            {
                                startList.Add(start);
                            }
                        }
                    }
                    catch (Exception exception)
                    {

                    }
                }

            }
            catch (Exception exception)
            {

            }


            if (startList.Count != 0)
            {
                // The mean is truncated, e.g. kept starts 120, 340, 570 average 343.33 and become
                // 343.
                result = (int)startList.Average();
            }
            return result;
        }

        public static bool isParagraphVisible(Paragraph paragraph, RECT docRect, Document document, ref int retryTime)
        {
            try
            {
                if (paragraph == null)
                {
                    return false;
                }
                int left = -1;
                int top = -1;
                int width = -1;
                int height = -1;
                // GetPoint gives the paragraph's screen bounding box, comparable with the
                // rectangle from GetWindowRect.
                document.ActiveWindow.GetPoint(out left,out top,out width, out height,  paragraph.Range);
                // Visible means the vertical span overlaps the window; horizontal position is
                // ignored. E.g. window Top 200, Bottom 900 and paragraph top 150, height 60 ends
                // at 210, so it counts as visible.
                if (top+height <= docRect.Top || top >= docRect.Bottom)
                {
                    retryTime = 0;
                    return false;
                }
                else
                {
                    retryTime = 0;
                    return true;
                }
            }
            catch (Exception exception)
            {
                // Failures count as visible so a walk continues past them; the counter rises 0 to
                // 5 over five consecutive failures, the sixth resets it and ends the walk, and any
                // success also resets it.
                if (retryTime >= 5)
                {
                    retryTime = 0;
                    return false;
                }
                else
                {
                    retryTime++;
                    return true;
                }
            }
        }
    }
}
