using Ixdavel.Core.Export;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>
    /// One workbook sheet holding the table, with the footer text two rows below it. A table that
    /// stands on its own (independent) gets no auto-filter.
    /// </summary>
    private static XlsxSheet XlSheet(string name, DocTable table, string footer, bool independent)
    {
        var sheet = new XlsxSheet { Name = name };
        Documents.Append(sheet, table, Documents.Xl.TabList, !independent);
        if (!string.IsNullOrEmpty(footer))
        {
            sheet.Add();
            sheet.Add(footer);
        }
        return sheet;
    }
}
