/*
 * Describes one spelling or grammar span inside a paragraph, with its error type and owning
 * paragraph.
 */
namespace checker_wps_addin.Component
{
    public class RangeItem
    {
        public long id { get; set; }
        public long paragraphId { get; set; }// 初始化一定要加入paragraph的id
        public int start { get; set; } //拼写语法区域起始index值
        public int end { get; set; }  //拼写语法区域结束index值
        public int errorType { get; set; }  //错误类型
        public int pStartIndex { get; set; }
        public ParagraphSpace paragraphSpace { get; set; }
        // 构造方法
        public RangeItem(long id, long paragraphId, int start, int end, int errorType)
        {
            // Only id, paragraphId, span and errorType are set here; pStartIndex and
            // paragraphSpace keep defaults until assigned.
            this.id = id;
            this.paragraphId = paragraphId;
            this.start = start;
            this.end = end;
            this.errorType = errorType;
        }
    }
}
