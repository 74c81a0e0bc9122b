// Stand-in for Word's object model (Microsoft.Office.Interop.Word), not Word: see Document.cs.
namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// A span of the document's characters. Start and End count the hidden characters of fields;
    /// Text leaves them out.
    /// </summary>
    public class Range
    {
        private readonly Document document;

        internal Range(Document document, int start, int end)
        {
            this.document = document;
            Start = start;
            End = end;
        }

        public int Start { get; private set; }
        public int End { get; private set; }
        public Paragraphs Paragraphs { get { return new Paragraphs(document.paragraphAt(Start)); } }
        public Hyperlinks Hyperlinks { get { return new Hyperlinks(document, this); } }

        /// <summary>
        /// Setting it replaces the span, which then covers the new text: fields after the span
        /// move, a field whose shown text holds the span grows or shrinks, others in it are gone.
        /// </summary>
        public string Text
        {
            get { return document.shown(Start, End); }
            set
            {
                int delta = value.Length - (End - Start);
                foreach (Hyperlink field in document.fields.ToArray())
                {
                    if (field.start >= End)
                    {
                        field.start += delta;
                        field.end += delta;
                    }
                    else if (Start >= field.start + field.codeLength && End < field.end)
                    {
                        field.end += delta;
                    }
                    else if (field.end > Start)
                    {
                        document.fields.Remove(field);
                    }
                }
                document.text = document.text.Substring(0, Start) + value + document.text.Substring(End);
                End = Start + value.Length;
            }
        }
    }

    public class Paragraphs
    {
        internal Paragraphs(Paragraph first)
        {
            First = first;
        }

        public Paragraph First { get; private set; }
    }

    /// <summary>
    /// One paragraph, its mark included, as it stood when it was found.
    /// </summary>
    public class Paragraph
    {
        private readonly Document document;

        internal Paragraph(Document document, int start, int end)
        {
            this.document = document;
            Range = new Range(document, start, end);
        }

        public Range Range { get; private set; }

        public Paragraph Next()
        {
            return Range.End < document.text.Length ? document.paragraphAt(Range.End) : null;
        }

        public Paragraph Previous()
        {
            return Range.Start > 0 ? document.paragraphAt(Range.Start - 1) : null;
        }
    }

    /// <summary>
    /// The sentences of the whole document: one ends after a shown ".", "!" or "?" or after a
    /// paragraph mark, and the last one ends where the document ends.
    /// </summary>
    public class Sentences
    {
        private readonly System.Collections.Generic.List<Range> sentences = new System.Collections.Generic.List<Range>();

        internal Sentences(Document document)
        {
            int start = 0;
            for (int end = 1; end <= document.text.Length; end++)
            {
                if (end == document.text.Length || document.startsParagraph(end) || ".!?".IndexOf(document.text[end - 1]) >= 0 && !document.isHidden(end - 1))
                {
                    sentences.Add(new Range(document, start, end));
                    start = end;
                }
            }
        }

        public int Count { get { return sentences.Count; } }

        /// <summary>
        /// 1-based, as in Word.
        /// </summary>
        public Range this[int index] { get { return sentences[index - 1]; } }
    }
}
