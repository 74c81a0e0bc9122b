using System;
using System.Collections.Generic;
using System.Linq;
using checker_wps_addin.Component;
using Microsoft.Office.Interop.Word;
using Xunit;
using Range = Microsoft.Office.Interop.Word.Range;

namespace checker_wps_addin.Tests
{
    public class CheckerDataCenterTests
    {
        /// <summary>
        /// A stand-in document with one "\r"-ended paragraph for each text.
        /// </summary>
        private static Document document(params string[] paragraphs)
        {
            // Appending the mark to every text makes each one a paragraph, the last included, so
            // document("a", "b") has paragraphs starting at 0 and 2.
            return new Document(string.Concat(paragraphs.Select(p => p + "\r")));
        }

        /// <summary>
        /// Loads every paragraph the way the add-in does.
        /// </summary>
        private static CheckerDataCenter load(Document document, int checkEachLimit = int.MaxValue)
        {
            CheckerDataCenter center = new CheckerDataCenter();
            // Tests pass a smaller limit, such as 20, to see which paragraphs stay out of the
            // queue.
            center.setCheckEachLimit(checkEachLimit);
            foreach (Paragraph paragraph in ComponentUtil.getPararaphs(ComponentUtil.getFirstParagraph(document), int.MaxValue))
            {
                center.addParagraph(paragraph);
            }
            return center;
        }

        private static Document numbered(int count)
        {
            // Paragraph n gets client ID "n", which the batch test relies on.
            return document(Enumerable.Range(1, count).Select(n => "Paragraph number " + n + ".").ToArray());
        }

        /// <summary>
        /// The client IDs of the next batch.
        /// </summary>
        private static string[] sentIDs(CheckerDataCenter center)
        {
            bool isEmpty;
            // Taking a batch removes it from the queue, so tests call this just to drain the queue
            // before later asserts.
            return center.getReadyToCheck(out isEmpty).Select(i => i.clientParagraphId).ToArray();
        }

        [Fact]
        public void loadedParagraphsAreReadyToCheckWithoutTheirMarks()
        {
            CheckerDataCenter center = load(new Document("First paragraph.\rIn a table cell.\r\aThird and last.\r"));

            bool isEmpty;
            ParagraphItem[] items = center.getReadyToCheck(out isEmpty);

            Assert.Equal(3, center.paragraphCount);
            Assert.True(isEmpty);
            Assert.Equal(new[] { "First paragraph.", "In a table cell.", "Third and last." }, items.Select(i => i.content));
            // The "\r\a" cell mark makes the second paragraph run from 17 to 35: 16 characters,
            // then "\r" at 33 and "\a" at 34; ends include the marks, while content drops them.
            Assert.Equal(new[] { 0, 17, 35 }, items.Select(i => i.paragraphStartIndex));
            Assert.Equal(new[] { 17, 35, 51 }, items.Select(i => i.paragraphEndIndex));
        }

        [Fact]
        public void shortParagraphsAndThosePastTheLimitAreKeptButNotQueued()
        {
            // With a limit of 20, "Long enough text." (17 characters) is queued and "Past the
            // limit here." (20 characters) is not, nor are "a" and the empty paragraph.
            CheckerDataCenter center = load(document("a", "", "Long enough text.", "Past the limit here."), 20);

            bool isEmpty;
            Assert.Equal(new[] { "Long enough text." }, center.getReadyToCheck(out isEmpty).Select(i => i.content));
            Assert.Equal(4, center.paragraphCount);
        }

        [Fact]
        public void batchesOfTenSendEveryQueuedParagraphOnce()
        {
            CheckerDataCenter center = load(numbered(12));

            bool firstEmpty, secondEmpty;
            ParagraphItem[] first = center.getReadyToCheck(out firstEmpty);
            ParagraphItem[] second = center.getReadyToCheck(out secondEmpty);

            // Twelve queued paragraphs come out as ten with isEmpty false, then two with isEmpty
            // true.
            Assert.Equal(10, first.Length);
            Assert.False(firstEmpty);
            Assert.Equal(2, second.Length);
            Assert.True(secondEmpty);
            Assert.Equal(Enumerable.Range(1, 12).Select(n => n.ToString()), first.Concat(second).Select(i => i.clientParagraphId));
        }

        [Fact]
        public void priorityParagraphsGoBeforeCommonOnesAndOnlyOnce()
        {
            Document doc = document("First paragraph.", "Second one here.", "Third and last.");
            CheckerDataCenter center = load(doc);
            // Positions 34 to 39 are "Third", so the paragraph at sequence index 2 becomes "Fifth
            // and last." before it is marked priority.
            doc.Range(34, 39).Text = "Fifth";

            center.updatePriorityParagraph(2, ComponentUtil.getParagraph(doc, 34));

            Assert.Equal(new[] { "3", "1", "2" }, sentIDs(center));
        }

        [Fact]
        public void checkRetrySendsTheFailedBatchFirstAndRestoresItsDeletions()
        {
            CheckerDataCenter center = load(numbered(12));
            bool isEmpty;
            ParagraphItem[] failed = center.getReadyToCheck(out isEmpty);

            // The failed batch holds IDs 1 to 10; the next batch holds those ten in any order, and
            // only after them come 11 and 12.
            center.checkRetry(failed, new List<string> { "70" }, null);

            Assert.Equal(new[] { "70" }, center.getdeletedParagraphServerIDs());
            Assert.Equal(failed.Select(i => i.clientParagraphId).OrderBy(id => id), sentIDs(center).OrderBy(id => id));
            Assert.Equal(new[] { "11", "12" }, sentIDs(center));
        }

        [Fact]
        public void needExpandCheckRectTurnsFalsePastHundredWaiting()
        {
            CheckerDataCenter center = load(numbered(101));
            // With 101 paragraphs waiting this gives false; after one batch of ten is taken, 91
            // wait and it gives true.
            Assert.False(center.needExpandCheckRect());

            sentIDs(center);

            Assert.True(center.needExpandCheckRect());
        }

        [Fact]
        public void updatePriorityParagraphQueuesOnlyChangedText()
        {
            Document doc = document("First paragraph.", "Second one here.");
            CheckerDataCenter center = load(doc);
            sentIDs(center);

            // Unchanged text queues nothing; only the edit below, "First" to "Fifth", puts the
            // paragraph back in the queue.
            center.updatePriorityParagraph(0, ComponentUtil.getParagraph(doc, 0));
            Assert.Empty(sentIDs(center));

            doc.Range(0, 5).Text = "Fifth";
            center.updatePriorityParagraph(0, ComponentUtil.getParagraph(doc, 0));
            bool isEmpty;
            Assert.Equal(new[] { "Fifth paragraph." }, center.getReadyToCheck(out isEmpty).Select(i => i.content));
        }

        [Fact]
        public void insertedParagraphTakesItsIndexAndShiftsTheRangesBelow()
        {
            Document doc = document("First paragraph.", "Second one here.", "Third and last.");
            CheckerDataCenter center = load(doc);
            sentIDs(center);
            // The inserted text is 20 characters with its mark, so the old paragraphs at 17 and 34
            // now start at 37 and 54.
            doc.Range(17, 17).Text = "Inserted paragraph.\r";

            string clientID = center.insertPriorityParagraph(1, ComponentUtil.getParagraph(doc, 17));
            // The shift starts at index 2, past the new paragraph at index 1, whose start of 17
            // came with the Paragraph passed in.
            center.updateBellowStartIndex(2, 20);

            Assert.Equal(clientID, center.getClientIDBySequenceIndex(1));
            Assert.Equal(new[] { 0, 17, 37, 54 }, Enumerable.Range(0, 4).Select(center.getStartIndexBySequenceIndex));
            Assert.Equal(new[] { clientID }, sentIDs(center));
        }

        [Fact]
        public void removedParagraphsDropTheirRequestsAndReportMappedServerIDsOnce()
        {
            CheckerDataCenter center = load(document("First paragraph.", "Second one here.", "Third and last."));
            center.updateIDMap(202, "2");

            // removeRange(1, 3) drops indices 1 and 2, client IDs "2" and "3", leaving one
            // paragraph; only "2" has a server ID, so "202" is reported once and the next call
            // returns none.
            List<string> removed = center.removeRange(1, 3);
            center.removedDeletedParagraphs(removed);

            Assert.Equal(new[] { "2", "3" }, removed);
            Assert.Equal(1, center.paragraphCount);
            Assert.Equal(new[] { "1" }, sentIDs(center));
            Assert.Equal(new[] { "202" }, center.getdeletedParagraphServerIDs());
            Assert.Empty(center.getdeletedParagraphServerIDs());
        }

        [Fact]
        public void serverIDsMapBothWaysAndTravelWithTheBatch()
        {
            Document doc = document("First paragraph.", "Second one here.", "Third and last.");
            CheckerDataCenter center = load(doc);
            sentIDs(center);

            center.updateIDMap(303, "3");
            center.updateIDMap(101, "1");
            // Only mapped client IDs have server IDs; updateParagraph queues paragraph 1 again,
            // and its batch item carries 101 as paragraphId.
            center.updateParagraph("1", ComponentUtil.getParagraph(doc, 0));

            Assert.Equal("101", center.getServerId("1"));
            Assert.Null(center.getServerId("2"));
            Assert.Equal("3", center.getClientID(303));
            Assert.Equal(new[] { "101", "303" }, center.getAllSortedServerID());
            bool isEmpty;
            Assert.Equal(new[] { "101" }, center.getReadyToCheck(out isEmpty).Select(i => i.paragraphId));
        }

        [Fact]
        public void paragraphsAreFoundByContentUnlessDuplicated()
        {
            Document doc = document("Unique text.", "Same text.", "Same text.");
            CheckerDataCenter center = load(doc);

            Assert.Equal(0, center.indexOfParagraph(ComponentUtil.getParagraph(doc, 0)));
            // Position 13 starts the first "Same text." paragraph; because that content occurs
            // twice the lookup gives -2, while content not in the center gives -1.
            Assert.Equal(-2, center.indexOfParagraph(ComponentUtil.getParagraph(doc, 13)));
            Assert.Equal(-1, center.indexOfParagraph(ComponentUtil.getFirstParagraph(document("Not in it."))));
            Assert.Equal("1", center.srtictLastClientID());
        }

        [Fact]
        public void errorSpansMovePastHyperlinkFields()
        {
            Document doc = document("First line.", "See the manual page now.");
            // Positions 20 to 31 hold "manual page" in the second paragraph, which starts at 12;
            // Add puts the hidden field code before that text and one hidden end mark after it.
            Range anchor = doc.Range(20, 31);
            Hyperlink link = anchor.Hyperlinks.Add(anchor, "http://example.com/manual.html");
            CheckerDataCenter center = load(doc);
            int pStart = center.getStartIndexByClientID("2");

            // The spans are offsets in the paragraph's shown text, "See the manual page now."; 20
            // to 23 is "now", past the whole field, so both ends move by the code length plus the
            // end mark.
            int start = 20, end = 23;
            center.updateIndexByHyperlinkIndex("2", pStart, ref start, ref end);
            Assert.Equal("now", doc.Range(start, end).Text);

            // 15 to 19, "page", lies inside the link's shown text, so only the code length is
            // added.
            start = 15; end = 19;
            center.updateIndexByHyperlinkIndex("2", pStart, ref start, ref end);
            Assert.Equal("page", doc.Range(start, end).Text);

            // A span at the start of the link's shown text starts at the field's own start, before
            // the code; Range.Text skips hidden characters, so it still reads "manual".
            start = 8; end = 14;
            center.updateIndexByHyperlinkIndex("2", pStart, ref start, ref end);
            Assert.Equal(link.Range.Start, start);
            Assert.Equal("manual", doc.Range(start, end).Text);
        }

        [Fact]
        public void visibleParagraphsAreExactlyTheShownOnes()
        {
            Document doc = numbered(12);
            CheckerDataCenter center = load(doc);
            Window window = doc.ActiveWindow;
            // With Top 40 and Height 100 the window shows five lines of 20 pixels, and after
            // scrolling by 3 these are paragraphs 3 to 7.
            window.Left = 50;
            window.Top = 40;
            window.Height = 100;
            window.SmallScroll(3);
            IntPtr documentWin = new IntPtr(window.Hwnd);

            int position = center.getVisiblePosition(documentWin, window);
            List<Paragraph> visible = ComponentUtil.getVisibleParagraphs(documentWin, doc, position);

            Assert.InRange(position, center.getStartIndexBySequenceIndex(3), center.getStartIndexBySequenceIndex(8) - 1);
            Assert.Equal(Enumerable.Range(3, 5).Select(center.getStartIndexBySequenceIndex), visible.Select(p => p.Range.Start));
            // Scrolled 23 lines down, past the twelfth and last paragraph, the test expects the
            // earlier position back.
            window.SmallScroll(20);
            Assert.Equal(position, center.getVisiblePosition(documentWin, window));
        }

        [Fact]
        public void initEmptiesEverythingAndClearKeepsTheParagraphs()
        {
            CheckerDataCenter center = load(document("First paragraph.", "Second one here."));
            center.updateIDMap(101, "1");

            // clear drops the ID map and the queue but keeps both paragraphs; init then also
            // empties the paragraphs and resets the limit to 0.
            center.clear();
            Assert.Equal(2, center.paragraphCount);
            Assert.Null(center.getServerId("1"));
            Assert.Empty(sentIDs(center));

            center.init();
            Assert.Equal(0, center.paragraphCount);
            Assert.Equal(0, center.getCheckEachLimit());
        }
    }
}
