namespace checker_wps_addin.Component
{
    /// <summary>
    /// Space taken by a paragraph, carried by RangeItem and VisibleParagraphInfo; nothing reads a
    /// member of it yet.
    /// </summary>
    public class ParagraphSpace
    {
    }
}
