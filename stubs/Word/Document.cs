// Stand-in for Word's object model (Microsoft.Office.Interop.Word), not Word: only the members
// the component layer calls and what a caller needs to play Word, over one in-memory text.
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// A document made from a text whose paragraphs end with "\r" (a table cell's with "\r\a").
    /// The text holds every character, the hidden ones of hyperlink fields included.
    /// </summary>
    public class Document
    {
        internal string text;
        internal List<Hyperlink> fields = new List<Hyperlink>();

        public Document(string text)
        {
            this.text = text;
            ActiveWindow = new Window(this);
        }

        public bool SpellingChecked { get; set; }
        public bool GrammarChecked { get; set; }
        public Window ActiveWindow { get; private set; }
        public Sentences Sentences { get { return new Sentences(this); } }

        public Range Range(int Start, int End)
        {
            return new Range(this, Start, End);
        }

        internal bool isHidden(int position)
        {
            return fields.Any(f => position >= f.start && position < f.start + f.codeLength || position == f.end - 1);
        }

        internal string shown(int start, int end)
        {
            return new string(Enumerable.Range(start, end - start).Where(i => !isHidden(i)).Select(i => text[i]).ToArray());
        }

        /// <summary>
        /// A paragraph starts the text and follows each paragraph mark, "\r" or "\r\a".
        /// </summary>
        internal bool startsParagraph(int position)
        {
            return position == 0 || text[position - 1] == '\a' || text[position - 1] == '\r' && text[position] != '\a';
        }

        internal Paragraph paragraphAt(int position)
        {
            int start = System.Math.Min(position, text.Length - 1);
            while (!startsParagraph(start))
            {
                start--;
            }
            int end = start + 1;
            while (end < text.Length && !startsParagraph(end))
            {
                end++;
            }
            return new Paragraph(this, start, end);
        }

        internal int lineOf(int position)
        {
            return Enumerable.Range(1, position).Count(startsParagraph);
        }
    }
}
