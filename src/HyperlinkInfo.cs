/*
 * Fields hold a hyperlink's content with its start and end.
 */
namespace checker_wps_addin.Component
{
    public class HyperlinkInfo
    {
        public int start;
        public int end;
        public string content;
    }
}
