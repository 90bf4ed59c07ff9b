// Stand-in for the part of EPPlus 8's OfficeOpenXml API that AtmosExcel and ReadAtmos call; EPPlus
// 5 and newer are not to be used here. It hands on to EPPlus 4.5.3.3 (LGPL), whose types stay
// behind the alias EPPlus4. As EPPlus 8 does, it refuses an ExcelPackage until a licence is set.
extern alias EPPlus4;
using Epp = EPPlus4::OfficeOpenXml;

namespace OfficeOpenXml;

public sealed class ExcelPackageLicense
{
    internal string? LicensedTo { get; private set; }

    public void SetNonCommercialPersonal(string name) => LicensedTo = name;
}

public sealed class ExcelPackage : IDisposable
{
    readonly Epp.ExcelPackage package;

    public static ExcelPackageLicense License { get; } = new();

    /// <summary>
    /// Opens the workbook at the path, or starts a new one that Save writes there.
    /// </summary>
    public ExcelPackage(string path)
    {
        if (License.LicensedTo == null)
        {
            throw new InvalidOperationException(
                "Please set the license using ExcelPackage.License before creating an ExcelPackage.");
        }
        package = new Epp.ExcelPackage(new FileInfo(path));
        Workbook = new ExcelWorkbook(package.Workbook);
    }

    public ExcelWorkbook Workbook { get; }

    public void Save() => package.Save();

    public void Dispose() => package.Dispose();
}

public sealed class ExcelWorkbook(Epp.ExcelWorkbook workbook)
{
    public ExcelWorkbookProperties Properties { get; } = new(workbook.Properties);

    public ExcelWorksheets Worksheets { get; } = new(workbook.Worksheets);
}

public sealed class ExcelWorkbookProperties(Epp.OfficeProperties properties)
{
    public string Title { get => properties.Title; set => properties.Title = value; }

    public string Company { get => properties.Company; set => properties.Company = value; }

    public DateTime Created { get => properties.Created; set => properties.Created = value; }
}

public sealed class ExcelWorksheets(Epp.ExcelWorksheets worksheets) : IEnumerable<ExcelWorksheet>
{
    /// <summary>
    /// The sheet of that name, or null when the workbook has none.
    /// </summary>
    public ExcelWorksheet? this[string name] => this.FirstOrDefault(ws => ws.Name == name);

    public ExcelWorksheet Add(string name) => new(worksheets.Add(name));

    public void DeleteAll(Func<ExcelWorksheet, bool> predicate)
    {
        foreach (var ws in this.Where(predicate).ToList())
        {
            worksheets.Delete(ws.Name);
        }
    }

    public IEnumerator<ExcelWorksheet> GetEnumerator() =>
        worksheets.Select(ws => new ExcelWorksheet(ws)).GetEnumerator();

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}

public sealed class ExcelWorksheet(Epp.ExcelWorksheet worksheet)
{
    public string Name => worksheet.Name;

    public ExcelRange Cells => new(worksheet.Cells);

    /// <summary>
    /// The used range, or null while the sheet is empty.
    /// </summary>
    public ExcelAddressBase? Dimension =>
        worksheet.Dimension is { } used ? new ExcelAddressBase(used.Rows, new ExcelCellAddress(used.End.Row)) : null;

    /// <summary>
    /// The numbers of the sheet's rows, from 1 to the last used row.
    /// </summary>
    public IEnumerable<int> Rows => Enumerable.Range(1, Dimension?.End.Row ?? 0);
}

public sealed class ExcelAddressBase(int rows, ExcelCellAddress end)
{
    public int Rows { get; } = rows;

    public ExcelCellAddress End { get; } = end;
}

public sealed class ExcelCellAddress(int row)
{
    public int Row { get; } = row;
}

public sealed class ExcelRange(Epp.ExcelRange range)
{
    public ExcelRange this[int row, int column] => new(range[row, column]);

    public object? Value { get => range.Value; set => range.Value = value; }

    public ExcelStyle Style => new(range.Style);
}

public sealed class ExcelStyle(Epp.Style.ExcelStyle style)
{
    public ExcelNumberFormat Numberformat => new(style.Numberformat);
}

public sealed class ExcelNumberFormat(Epp.Style.ExcelNumberFormat format)
{
    public string Format { get => format.Format; set => format.Format = value; }
}
