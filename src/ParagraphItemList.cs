/*
 * Holds paragraphs awaiting check as one string plus an empty flag.
 */
namespace checker_wps_addin.Component
{
    public class ParagraphItemList
    {
        public string readyToCheckParagraphs { get; set; }
        public bool isEmpty { get; set; }
    }
}
