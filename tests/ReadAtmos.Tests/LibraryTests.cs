using AtmosDataIO;
using DeviceComm;
using LanguageExt;
using OfficeOpenXml;
using Xunit;

namespace ReadAtmos.Tests;

/// <summary>
/// The libraries as the calibration example joins them: Atmos commands, the pipette, the
/// calibration computations and the serial-number workbook.
/// </summary>
[Collection("Devices")]
public class LibraryTests
{
    /// <summary>
    /// The licence is set once, before any ExcelPackage is opened here.
    /// </summary>
    static LibraryTests() => ExcelPackage.License.SetNonCommercialPersonal("ReadAtmos tests");

    static T Check<T>(Fin<T> result) => result.Match(value => value, error => throw new Exception(error.Message));

    /// <summary>
    /// Multi-channel extended mode. The calibration computations in standard mode throw
    /// NotImplementedException, as a test below asserts.
    /// </summary>
    static readonly UserConfig MultiExtended = new() { Multi = true, Verbosity = DataVerbosity.extended };

    /// <summary>
    /// Titles of the 8-channel version 2 layout: 18 named columns, one empty column, dV1 to dV8,
    /// Vmean, then pxo and px1 pairs for channels 1 to 8, 44 in all.
    /// </summary>
    static readonly string Columns = "PipetteID\tPipette\tVcal\toC\tVRef\tVo\tVint\tPoo\tPo\tPref-o\tPRef-c\tP1\tP11\tP2\tP22\tP4\tdV\tdVAir\t\t"
        + string.Join("\t", Enumerable.Range(1, 8).Select(i => $"dV{i}")) + "\tVmean\t" + string.Join("\t", Enumerable.Range(1, 8).Select(i => $"pxo[{i}]\tpx1[{i}]"));

    /// <summary>
    /// An 8-channel version 2 line: dVAir 0.5, channel i at pxo 1000 and px1 1040 + 2i.
    /// </summary>
    static string CalibrationLine(string pipetteId, double dV, double vint) =>
        string.Join("\t", new object[] { pipetteId, 100, "100.0", 21.5, "1000.0", 12, vint, 1.04, 1013, 1000.5, 1000.6, 1050, 1049, 1020, 1020.2, 1001.5, dV, 0.5, 0.5 }
            .Concat(Enumerable.Repeat<object>(dV, 8)).Concat([dV])
            .Concat(Enumerable.Range(1, 8).SelectMany(i => new object[] { 1000, 1040 + 2 * i }))
            .Select(v => Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture)));

    /// <summary>
    /// Two tables. The first holds 4361 at dV 98 and 99 with Vint 1.25 and 1.5 and is closed by the
    /// blank line. The second holds UPX-P-100 at dV 97. The Atmos line gives serial E8-0005-UP.
    /// </summary>
    static readonly string CalibrationLog = string.Join("\n",
        "Customer Log", "File Size = unknown", "Atmos = E8-0005-UP",
        "Date = 14.12.2026\tTime = 08:30:00\tT = 21.5 oC\tTcorr = 0.2", Columns,
        CalibrationLine("4361", 98, 1.25), CalibrationLine("4361", 99, 1.5), "",
        "Date = 14.12.2026\tTime = 09:00:00\tT = 21.6 oC\tTcorr = 0.2", Columns,
        CalibrationLine("UPX-P-100", 97, 2));

    /// <summary>
    /// The calibration data of CalibrationLog with averages, VRef and Voi, computed without a device.
    /// </summary>
    static AtmosCalData Calibration()
    {
        // Tables are filled from parsed lines instead of a download. The data header version is
        // set to 2 by hand to match the 8-channel layout.
        var data = new AtmosCalData();
        foreach (var lines in new[] { new[] { CalibrationLine("4361", 98, 1.25), CalibrationLine("4361", 99, 1.5) }, [CalibrationLine("UPX-P-100", 97, 2)] })
        {
            var table = IAtmosTable.CreateAtmosCalTable(true, DataVerbosity.extended);
            table.Measurements.AddRange(lines.Select(line => DataParsers.ParseAtmosCalMultiExtended(line, MultiExtended)));
            table.DataHeader.Version = 2;
            data.Tables.Add(table);
        }
        // Averages are computed first, because the VRef asserted later, 100 × 1000 / 98.5, comes
        // from the averaged dV of 98.5.
        CalibData.CalculateAverages(data, MultiExtended, null);
        CalibData.CalculateVRef(data, MultiExtended, null);
        CalibData.CalculateVoi(data, MultiExtended);
        return data;
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task PressureAndChannelModeOfTheAtmos(bool multi)
    {
        // These values are exact in binary floating point, so the float equality below holds
        // exactly.
        var atmos = AtmosProtocolTests.Connect("--channels", multi ? "8" : "1", "--pressure", "1012.5", "--pressure-ref", "1001.25", "--temperature", "22.75");
        using var port = atmos.ConnectionPort;

        Assert.Equal(multi, Check(atmos.IsMultiChannelStatus()));
        // The synchronous and asynchronous readouts must give the same values.
        foreach (var readout in new[] { Check(atmos.ReadPressure(multi)), await atmos.ReadPressureAsync(multi) })
        {
            Assert.Equal((1012.5f, 1001.25f, 22.75f), (readout.Pressure, readout.PressureReference, readout.Temperature));
            Assert.Equal(multi ? [1001.25f, .. Enumerable.Repeat(1012.5f, 8)] : [], readout.MultiChannelPressures);
        }
    }

    [Fact]
    public void CalibrationHandshakeAndErasingTheMemory()
    {
        var atmos = AtmosProtocolTests.Connect("--log", Devices.Sample("atmos-1chan.log"));
        using var port = atmos.ConnectionPort;

        atmos.StartCalibrate();
        Assert.Contains("Calibration done", Check(atmos.WaitForCalibrationHandshake("Calibration done")));
        atmos.EraseMemory();
        // After erasing, a download of the loaded sample log must find no tables.
        Assert.Empty(CalibData.ReadReadAtmosData(atmos, new UserConfig(), null).Tables);
    }

    [Fact]
    public void ThePipetteIsInitializedInOrderAndRefusesAVolumeOutsideItsTable()
    {
        // The pipette goes on /dev/ttyACM1. The finally block unplugs it even when an assertion
        // fails.
        Devices.Plug("pipette", 1);
        try
        {
            var pipette = new PipetteController(Check(PipetteComm.ConnectPipette()));
            using var port = pipette.port;

            pipette.Initialize(200);
            // The command text is taken as field 5 of each recorded JSON line split at quotes.
            // Initialize must send these five commands in this order.
            Assert.Equal(["SET_SERIAL 44685989", "HOME", "ENABLE_MOTOR_CONTROL 1", "AUTO 1", "RUN_ASPIRATE 200 7"],
                Devices.Received(1).Select(c => c.Split('"')[5]));
            // 250 is not in the pipette's volume table. The call throws before sending anything,
            // so the count of received commands stays at five.
            Assert.Throws<KeyNotFoundException>(() => pipette.SendAspirate(250, 100));
            Assert.Equal(5, Devices.Received(1).Length);
            Check(pipette.SendDispense(1000, 330));
            Assert.Contains("RUN_DISPENSE 330 9", Devices.Received(1).Last());
        }
        finally
        {
            Devices.Unplug(1);
        }
    }

    [Fact]
    public void CalibrationFromTheLogIsWrittenBackToTheAtmos()
    {
        var file = Path.GetTempFileName();
        File.WriteAllText(file, CalibrationLog);
        var atmos = AtmosProtocolTests.Connect("--channels", "8", "--log", file);
        using var port = atmos.ConnectionPort;

        // Downloads CalibrationLog and computes averages, VRef and Voi in that order. UpdateAtmos
        // then writes them back as a new entry with serial number 6.
        var data = CalibData.ReadAtmosCalData(atmos, MultiExtended, null);
        CalibData.CalculateAverages(data, MultiExtended, null);
        CalibData.CalculateVRef(data, MultiExtended, null);
        CalibData.CalculateVoi(data, MultiExtended);
        CalibData.UpdateAtmos(atmos, data, MultiExtended, true, 6);

        Assert.Equal([2, 1], data.Tables.Select(t => t.Measurements.Count));
        // The calibration average is the first table's average over the two 4361 lines: dV (98 +
        // 99) / 2 = 98.5 and Vint (1.25 + 1.5) / 2 = 1.375. Poo is rounded because the mean of two
        // 1.04 values need not be exactly 1.04 in floating point.
        var average = (AtmosCalMultiExtended)data.CalibAverage;
        Assert.Same(data.Tables[0].Average, average);
        Assert.Equal((98.5, 1.375, 1.04), (average.Measurement.dV, average.Measurement.Vint, Math.Round(average.Measurement.Poo!.Value, 6)));
        // 100 × 1000 / 98.5 ≈ 1015.228, which appears below as the VRef command v 1015.228.
        Assert.Equal(100 * 1000 / 98.5, data.RefValue, 9);
        Assert.Equal([-19, -13, -8, -4, 0, 3, 7, 10], data.Voi);
        var received = Devices.Received(0).SkipWhile(c => c != "k").Skip(1).ToArray();
        Assert.StartsWith("p ", received[0]);
        Assert.Equal(["v 1015.228", .. data.Voi.Select((v, i) => $"s {i + 1} {v}")], received.Skip(1).Take(9));
        Assert.Matches(@"^d \d+-\d+-\d{4}-\d-\d+-\d+$", received[10]);
        // Serial number 6 appears zero-padded to four digits, followed by a slash.
        Assert.Equal(["k AT098-0006-UP/", "^"], received.Skip(11));
        File.Delete(file);

        // Standard-mode calibration is not implemented.
        var standard = new UserConfig { Multi = true };
        Assert.Throws<NotImplementedException>(() => CalibData.CalculateVRef(data, standard, null));
        Assert.Throws<NotImplementedException>(() => CalibData.CalculateVoi(data, standard));
    }

    [Fact]
    public void OnlyTheWholeReferencePipetteIdMakesTheCalibrationAverage()
    {
        var data = new AtmosCalData();
        var table = IAtmosTable.CreateAtmosCalTable(true, DataVerbosity.extended);
        // 43610 begins with 4361 but is not equal to it. The table still gets an average, while no
        // calibration average is chosen.
        table.Measurements.Add(DataParsers.ParseAtmosCalMultiExtended(CalibrationLine("43610", 98, 1.25), MultiExtended));
        data.Tables.Add(table);

        CalibData.CalculateAverages(data, MultiExtended, null);

        Assert.NotNull(table.Average);
        Assert.Null(data.CalibAverage);
    }

    [Fact]
    public void AStandardCalibrationLineTakesDVFromTheColumnOfItsLayout()
    {
        // Seventeen fields with dV, 99.31, in field 16. Inserting a value after the seventh field
        // (0.96) moves dV to field 17, and the parser must still find it.
        var line = "P-1001\t100\t100.0\t21.5\t1000.0\t10.60\t0.96\t1013.07\t1000.37\t1000.06\t1050.01\t1048.07\t1019.87\t1019.14\t1001.09\t99.31\t0.37";

        Assert.Equal(99.31, DataParsers.ParseAtmosCalSingleStandard(line, new UserConfig()).DV);
        Assert.Equal(99.31, DataParsers.ParseAtmosCalSingleStandard(line.Replace("\t0.96\t", "\t0.96\t1.01\t"), new UserConfig()).DV);
    }

    [Fact]
    public void TheSerialNumberWorkbookGetsANewOrAnUpdatedRow()
    {
        // A fresh temporary folder holds a copy of the example workbook. BackupExcelFile is
        // pointed at this folder.
        var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), $"serials-{Guid.NewGuid():N}")).FullName;
        var workbook = Path.Combine(dir, "E_SerialNumber.xlsx");
        File.Copy(Path.Combine(Devices.Root, "examples", "CalibrationExample", "E_SerialNumber.xlsx"), workbook);
        var data = Calibration();
        // Month/day/year without zero padding, the form expected in column 1.
        var today = $"{DateTime.Now.Month}/{DateTime.Now.Day}/{DateTime.Now.Year}";

        Assert.True(Check(AtmosExcel.CheckExcelFile(workbook, AtmosExcel.WorksheetName8)));
        // A sheet name the workbook lacks makes the check fail.
        Assert.True(AtmosExcel.CheckExcelFile(workbook, "4chan Version").IsFail);
        // The backup must be a byte-for-byte copy. A folder that does not exist gives an empty
        // path instead.
        var backup = AtmosExcel.BackupExcelFile(dir, null);
        Assert.Equal(File.ReadAllBytes(workbook), File.ReadAllBytes(backup));
        Assert.Equal("", AtmosExcel.BackupExcelFile(Path.GetTempPath() + "none", null));

        // An unknown serial number without NewEntry fails with this message and gives -1. The
        // workbook stays identical to the backup.
        var unknown = AtmosExcel.UpdateExcelWithCalibrationData(data, MultiExtended, workbook, "E8-0099-UP", out int refused, null);
        Assert.Equal("Serial number E8-0099-UP not found in Excel file. Please check \"New\" if you want to create a new row in the Excel file", unknown.Match(_ => "", e => e.Message));
        Assert.Equal(-1, refused);
        Assert.Equal(File.ReadAllBytes(backup), File.ReadAllBytes(workbook));

        Check(AtmosExcel.UpdateExcelWithCalibrationData(data, MultiExtended, workbook, "E8-0004-UP", out int updated, null));
        var added = new UserConfig { Multi = true, Verbosity = DataVerbosity.extended, NewEntry = true };
        Check(AtmosExcel.UpdateExcelWithCalibrationData(data, added, workbook, "E8-0004-UP", out int created, null));

        // The out values are serial numbers, not rows. Serial 4 is in row 6, and the new serial 6
        // lands in row 8, after E8-0005-UP in row 7.
        Assert.Equal((4, 6), (updated, created));
        using var package = new ExcelPackage(workbook);
        var ws = package.Workbook.Worksheets[AtmosExcel.WorksheetName8]!;
        foreach (var (row, serial) in new[] { (6, "E8-0004-UP"), (8, "AT098-0006-UP") })
        {
            // The updated row and the new row must carry identical calibration values; only the
            // serial differs.
            Assert.Equal([today, serial, data.RefValue, 1.25], Enumerable.Range(1, 4).Select(col => ws.Cells[row, col].Value));
            Assert.Equal(["4361", 100.0, 98.5], new[] { 13, 15, 29 }.Select(col => ws.Cells[row, col].Value));
        }
        // Row 7 keeps its serial, so the new row was added after it and did not overwrite it.
        Assert.Equal("E8-0005-UP", ws.Cells[7, 2].Value);
        Directory.Delete(dir, true);
    }

    [Fact]
    public void OnlyAUncPathIsANetworkPath()
    {
        // Only a path starting with two backslashes counts. A rooted Unix path does not, and an
        // empty string throws ArgumentException.
        Assert.True(PathHelpers.IsNetworkPath(@"\\server\share\E_SerialNumber.xlsx"));
        Assert.False(PathHelpers.IsNetworkPath("/tmp/E_SerialNumber.xlsx"));
        Assert.Throws<ArgumentException>(() => PathHelpers.IsNetworkPath(""));
    }
}
