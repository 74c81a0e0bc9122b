/*
 * Describes an on-screen paragraph: its id, an alert span, start index and ParagraphSpace value.
 */
namespace checker_wps_addin.Component
{
    public class VisibleParagraphInfo
    {
        public string paragraphId { get; set; } //段落id值
        public int alertStart { get; set; }
        public int alertEnd { get; set; }
        public int pStartIndex { get; set; }//段落index值
        public ParagraphSpace paragraphSpace { get; set; }
    }
}
