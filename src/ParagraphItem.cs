/*
 * Carries one paragraph: both identifiers, its text, start and end positions, and whether to query
 * a cache by hash.
 */
namespace checker_wps_addin.Component
{
    // 段落结构体
    public class ParagraphItem
    {
        public string clientParagraphId { get; set; } //段落hash值
        public string paragraphId { get; set; } //段落id值
        public string content { get; set; }//段落文本内容
        public int paragraphStartIndex { get; set; }//段落起始index值
        public int paragraphEndIndex { get; set; }//段落结束index值
        public bool queryCacheByMd5 { get; set; }//是否使用缓存
    }
}
