using System.Linq;
using checker_wps_addin.Component;
using Microsoft.Office.Interop.Word;
using Xunit;

namespace checker_wps_addin.Tests
{
    public class CheckerDataCenterTests
    {
        /// <summary>
        /// A stand-in document with one "\r"-ended paragraph a given text.
        /// </summary>
        internal static Document document(params string[] paragraphs)
        {
            return new Document(string.Concat(paragraphs.Select(p => p + "\r")));
        }

        /// <summary>
        /// Loads every paragraph the way the add-in does.
        /// </summary>
        internal static CheckerDataCenter load(Document document, int checkEachLimit = int.MaxValue)
        {
            CheckerDataCenter center = new CheckerDataCenter();
            center.setCheckEachLimit(checkEachLimit);
            foreach (Paragraph paragraph in ComponentUtil.getPararaphs(ComponentUtil.getFirstParagraph(document), int.MaxValue))
            {
                center.addParagraph(paragraph);
            }
            return center;
        }

        [Fact]
        public void loadedParagraphsAreReadyToCheckWithoutTheirMarks()
        {
            CheckerDataCenter center = load(document("First paragraph.", "Second one here.", "Third and last."));

            bool isEmpty;
            ParagraphItem[] items = center.getReadyToCheck(out isEmpty);

            Assert.Equal(3, center.paragraphCount);
            Assert.True(isEmpty);
            Assert.Equal(new[] { "First paragraph.", "Second one here.", "Third and last." }, items.Select(i => i.content));
            Assert.Equal(new[] { 0, 17, 34 }, items.Select(i => i.paragraphStartIndex));
            Assert.Equal(new[] { 17, 34, 50 }, items.Select(i => i.paragraphEndIndex));
        }

        internal static Document numbered(int count)
        {
            return document(Enumerable.Range(1, count).Select(n => "Paragraph number " + n + ".").ToArray());
        }

        [Fact]
        public void batchesOfTenSendEveryQueuedParagraphOnce()
        {
            CheckerDataCenter center = load(numbered(12));

            bool firstEmpty, secondEmpty;
            ParagraphItem[] first = center.getReadyToCheck(out firstEmpty);
            ParagraphItem[] second = center.getReadyToCheck(out secondEmpty);

            Assert.Equal(10, first.Length);
            Assert.False(firstEmpty);
            Assert.Equal(2, second.Length);
            Assert.True(secondEmpty);
            Assert.Equal(Enumerable.Range(1, 12).Select(n => n.ToString()), first.Concat(second).Select(i => i.clientParagraphId));
        }
    }
}
