// Stand-in for a member of later ClosedXML versions that the muster report calls: IXLCell.CreateRichText().
// The ClosedXML served for DocumentFormat.OpenXml 2.x (0.95.4) holds the same rich text as IXLCell.RichText.
namespace ClosedXML.Excel
{
    public static class XLCellRichTextExtensions
    {
        /// <summary>
        /// A new, empty rich text for the cell, in place of its value
        /// </summary>
        public static IXLRichText CreateRichText(this IXLCell cell)
        {
            cell.SetValue(string.Empty);
            IXLRichText richText = cell.RichText;
            richText.ClearText();
            return richText;
        }
    }
}
