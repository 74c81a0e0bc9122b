/*
 * Holds a paragraph id, a start/end span and pStartIndex.
 */
namespace checker_wps_addin.Component
{
    public class EntityItem
    {
        public long paragraphId { get; set; }
        public int start { get; set; }
        public int  end { get; set; }
        public int pStartIndex { get; set; }
    }
}
