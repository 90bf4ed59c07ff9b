using AtmosDataIO;
using DeviceComm;
using OfficeOpenXml;
using Xunit;

namespace ReadAtmos.Tests;

/// <summary>
/// The device log downloaded and written to a workbook through the calls MainForm makes.
/// </summary>
[Collection("Devices")]
public class ExportTests
{
    /// <summary>
    /// The static constructor sets the licence once, before any test here creates an ExcelPackage,
    /// which refuses to open without it.
    /// </summary>
    static ExportTests() => ExcelPackage.License.SetNonCommercialPersonal("ReadAtmos tests");

    /// <summary>
    /// The port is disposed whether the download returns or throws.
    /// </summary>
    internal static ReadAtmosData Download(AtmosProtocol atmos, UserConfig cfg)
    {
        using var port = atmos.ConnectionPort;
        return CalibData.ReadReadAtmosData(atmos, cfg, null);
    }

    static string Export(ReadAtmosData data, UserConfig cfg)
    {
        // A GUID-based name, so the package starts a new workbook instead of opening a leftover
        // file.
        var file = Path.Combine(Path.GetTempPath(), $"export-{Guid.NewGuid():N}.xlsx");
        using (var package = new ExcelPackage(file))
        {
            AtmosExcel.WriteToExcel(data, cfg, DataKind.cal, package, null);
            package.Save();
        }
        return file;
    }

    /// <summary>
    /// Values of columns 1 to columns of a row; empty cells give null.
    /// </summary>
    static object?[] Row(ExcelWorksheet ws, int row, int columns) =>
        Enumerable.Range(1, columns).Select(col => ws.Cells[row, col].Value).ToArray();

    [Theory]
    [InlineData(false, DataVerbosity.standard)]
    [InlineData(false, DataVerbosity.extended)]
    [InlineData(true, DataVerbosity.standard)]
    [InlineData(true, DataVerbosity.extended)]
    public void TheLogBecomesOneSheetPerVolumeAndPipette(bool multi, DataVerbosity verbosity)
    {
        var log = File.ReadAllLines(Devices.Sample(multi ? "atmos-8chan.log" : "atmos-1chan.log"));
        var atmos = AtmosProtocolTests.Connect("--channels", multi ? "8" : "1", "--log", Devices.Sample(multi ? "atmos-8chan.log" : "atmos-1chan.log"));
        var cfg = new UserConfig { Multi = multi, Verbosity = verbosity };

        var data = Download(atmos, cfg);

        // Each line is counted with the carriage return that ends it on the wire.
        Assert.Equal(log.Sum(l => l.Length + 1) + "End Data\r\r".Length, data.TotalBytesRead);
        var file = Export(data, cfg);
        using var package = new ExcelPackage(file);
        var sheets = package.Workbook.Worksheets.ToList();
        // The records of the first table, split into fields: the lines with pipette ID P-1001 in
        // the single-channel log or M-2001 in the 8-channel one. Field 2 is VCal.
        var first = log.Where(l => l.StartsWith("P-1001\t") || l.StartsWith("M-2001\t")).Select(l => l.Split('\t')).ToList();
        var vCal = first[0][2];
        // The sheet name joins VCal and the pipette ID with two spaces on each side of ID. For
        // example, VCal v and ID p give "v  ID  p".
        var ws = package.Workbook.Worksheets[$"{vCal}  ID  {first[0][0]}"]!;
        Assert.Equal(2, sheets.Count);
        // Row 1 holds the table header: date, time, an empty cell, then T and Tcorr.
        Assert.Equal(["Date = 14.12.2026", "Time = 10:15:00", null, "T = 21.5", "Tcorr = 0.3"], Row(ws, 1, 5));
        // Extended mode starts with PipetteID and Pipette. Standard mode's titles differ between
        // single- and 8-channel from the fourth column on.
        var header = verbosity == DataVerbosity.standard
            ? (multi ? ["Pipette-ID", "VCal", "oC", "VRef", "dV1"] : new object[] { "Pipette-ID", "VCal", "oC", "dV", "Leak %" })
            : ["PipetteID", "Pipette", "Vcal", "oC", "VRef"];
        Assert.Equal(header, Row(ws, 2, 5));
        // The second record is followed by "Skip" in the single log, the third in the 8-channel one.
        var kept = first.Take(4).Where((_, i) => i != (multi ? 2 : 1)).ToList();
        for (int r = 0; r < kept.Count; r++)
        {
            Assert.Equal(kept[r][0], ws.Cells[3 + r, 1].Value);
            // VCal is in column 2 in standard mode and column 3 in extended mode, where Pipette
            // comes before it. VRef is likewise in column 4 or 5.
            Assert.Equal(double.Parse(kept[r][2]), ws.Cells[3 + r, verbosity == DataVerbosity.standard ? 2 : 3].Value);
            if (multi)
            {
                Assert.Equal(double.Parse(kept[r][4]), ws.Cells[3 + r, verbosity == DataVerbosity.standard ? 4 : 5].Value);
            }
        }
        // The row after the last kept record is empty, so no other record went into this sheet.
        Assert.Null(ws.Cells[3 + kept.Count, 1].Value);
        File.Delete(file);
    }

    /// <summary>
    /// A single-channel data line of the given number of fields; the fourth is the temperature.
    /// </summary>
    static string DataLine(string pipetteId, int fields, double temperature) =>
        string.Join("\t", new[] { pipetteId, "100", "100.0", temperature.ToString("0.0") }.Concat(Enumerable.Range(1, fields - 4).Select(i => (1000 + i).ToString())));

    /// <summary>
    /// The watch callback runs after connecting and before the download, so event handlers can be
    /// attached in time. The temporary log is deleted even when the download throws.
    /// </summary>
    static ReadAtmosData DownloadLog(string log, UserConfig cfg, Action<AtmosProtocol>? watch = null)
    {
        var file = Path.GetTempFileName();
        File.WriteAllText(file, log);
        var atmos = AtmosProtocolTests.Connect("--log", file);
        watch?.Invoke(atmos);
        try
        {
            return Download(atmos, cfg);
        }
        finally
        {
            File.Delete(file);
        }
    }

    [Fact]
    public void TablesEndAtABlankOrAnAtmosLineAndSkipDropsTheLineAboveIt()
    {
        // The 17 extended single-channel column titles. The second table inserts Poo after Vint,
        // which gives 18 fields and data header version 2.
        var columns = "PipetteID\tPipette\tVcal\toC\tVRef\tVo\tVint\tPo\tPref-o\tPRef-c\tP1\tP11\tP2\tP22\tP4\tdV\tdVAir";
        var log = string.Join("\n",
            "Customer Log", "File Size = 900", "Atmos = E1-0012-UP",
            "Date = 14.12.2026\tTime = 09:00:00\tT = 21.0 oC", columns,
            DataLine("P-1", 17, 21.1), DataLine("P-1", 17, 21.2), "Skip", DataLine("P-1", 17, 21.3),
            "Atmos = E1-0013-UP",
            "Date = 14.12.2026\tTime = 09:30:00\tT = 21.5 oC\tTcorr = 0.2", columns.Replace("Vint", "Vint\tPoo"),
            DataLine("P-2", 18, 22.1), "",
            "Date = 14.12.2026\tTime = 10:00:00", columns,
            DataLine("P-3", 17, 23.1), DataLine("P-3", 17, 23.2), "Skip");

        var tables = DownloadLog(log, new UserConfig { Verbosity = DataVerbosity.extended }).Tables;

        // 21.2 and 23.2 are missing because each is the line directly above a Skip.
        Assert.Equal([[21.1, 21.3], [22.1], [23.1]], tables.Select(t => t.Measurements.Select(m => ((ISingleExtendedRecord)m).Measurement.oC)));
        // Poo of the 18-field line is 1004. DataLine fills fields 5 onward with 1001, 1002 and so
        // on, so the eighth field, Poo, gets 1000 + 4. The 17-field table has no Poo, so it is
        // null.
        Assert.Equal([("09:00:00", 1, null), ("09:30:00", 2, (double?)1004)], tables.Take(2).Select(t => (t.Header.Time, t.DataHeader.Version, ((ISingleExtendedRecord)t.Measurements[0]).Measurement.Poo)));
        // A serial line that ends a table gives its serial number to the next table only.
        Assert.Equal(["E1-0012-UP", "E1-0013-UP", ""], tables.Select(t => t.Measurements[0].AdditionalData!.SerialNumber));
        // A header with a missing part is not taken; its table keeps the empty one.
        Assert.Equal(("", ""), (tables[2].Header.Date, tables[2].Header.Time));
    }

    [Fact]
    public void AHeaderNeedsDateTimeAndTemperatureAndAtMostTcorr()
    {
        // T keeps only its number, without the unit that follows it in the line.
        var header = DataParsers.ParseMeasurementHeader("Date = 14.12.2026\tTime = 10:15:00\tT = 21.5 oC\tTcorr = 0.3").Match(h => h, e => throw new Exception(e.Message));
        Assert.Equal(("14.12.2026", "10:15:00", "21.5", "0.3"), (header.Date, header.Time, header.Temperature, header.Tcorr));
        // Without Tcorr the header still parses, with Tcorr left empty. A field after Tcorr makes
        // it fail.
        Assert.Equal("", DataParsers.ParseMeasurementHeader("Date = 1.1.2026\tTime = 10:15:00\tT = 21.5 oC").Match(h => h.Tcorr, e => e.Message));
        Assert.True(DataParsers.ParseMeasurementHeader("Date = 1.1.2026\tTime = 10:15:00").IsFail);
        Assert.True(DataParsers.ParseMeasurementHeader("Date = 1.1.2026\tTime = 10:15:00\tT = 21.5 oC\tTcorr = 0.3\tT = 22").IsFail);
    }

    [Fact]
    public void ADataLineWithTooFewFieldsStopsTheDownload()
    {
        // A 12-field data line in extended mode. The download must throw FormatException instead
        // of returning what it has parsed so far.
        var log = string.Join("\n", "Customer Log", "Date = 14.12.2026\tTime = 09:00:00\tT = 21.0 oC", "PipetteID\tPipette", DataLine("P-1", 12, 21.0));

        Assert.Throws<FormatException>(() => DownloadLog(log, new UserConfig { Verbosity = DataVerbosity.extended }));
    }

    [Fact]
    public void AnEmptyLogGivesNoTablesAfterTheWaitingEvent()
    {
        int waiting = 0;

        // The empty log must still raise evtWaiting exactly once.
        var data = DownloadLog("", new UserConfig(), atmos => atmos.evtWaiting += (_, _) => waiting++);

        Assert.Empty(data.Tables);
        Assert.Equal(1, waiting);
    }
}
