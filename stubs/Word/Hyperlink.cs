// Stand-in for Word's object model (Microsoft.Office.Interop.Word), not Word: see Document.cs.
using System.Collections;
using System.Linq;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// A hyperlink is a field, as in Word: a hidden field code of codeLength characters before its
    /// shown text and one hidden end mark after it; end is just past that mark.
    /// </summary>
    public class Hyperlink
    {
        private readonly Document document;
        internal int start;
        internal int codeLength;
        internal int end;

        internal Hyperlink(Document document, int start, int codeLength, int end)
        {
            this.document = document;
            this.start = start;
            this.codeLength = codeLength;
            this.end = end;
        }

        /// <summary>
        /// Covers the whole field, so End - Start is longer than Text.
        /// </summary>
        public Range Range { get { return new Range(document, start, end); } }
    }

    /// <summary>
    /// The hyperlinks inside a range, in document order.
    /// </summary>
    public class Hyperlinks : IEnumerable
    {
        private readonly Document document;
        private readonly Range range;

        internal Hyperlinks(Document document, Range range)
        {
            this.document = document;
            this.range = range;
        }

        /// <summary>
        /// Makes the anchor's text the shown text of a new hyperlink field to Address.
        /// </summary>
        public Hyperlink Add(Range Anchor, string Address)
        {
            string code = "\u0013 HYPERLINK \"" + Address + "\" \u0014";
            int start = Anchor.Start;
            int end = Anchor.End;
            document.Range(end, end).Text = "\u0015";
            document.Range(start, start).Text = code;
            Hyperlink link = new Hyperlink(document, start, code.Length, end + code.Length + 1);
            document.fields.Add(link);
            return link;
        }

        public IEnumerator GetEnumerator()
        {
            return document.fields.Where(f => f.start >= range.Start && f.end <= range.End).OrderBy(f => f.start).GetEnumerator();
        }
    }
}
