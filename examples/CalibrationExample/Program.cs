// The libraries as a calibration program calls them: Atmos commands, the pipette, the calibration
// computations and the serial-number workbook. Run by examples/run.sh, which plugs the stand-in
// Atmos and pipette in.
//   CalibrationExample.exe <E_SerialNumber.xlsx> [new]
using AtmosDataIO;
using DeviceComm;
using LanguageExt;
using OfficeOpenXml;

static class Program
{
    /// <summary>
    /// Unwraps a Fin: a success gives its value, and a failure becomes an exception carrying the
    /// error message, so any failed step below ends the run.
    /// </summary>
    static T Check<T>(Fin<T> result) => result.Match(value => value, error => throw new Exception(error.Message));

    static void Main(string[] args)
    {
        // args[0] is required. Making it absolute lets GetDirectoryName give a real folder for the
        // backup even when a bare file name is passed.
        string workbook = Path.GetFullPath(args[0]);
        // Set before any ExcelPackage is created, because the workbook calls below need a licence.
        ExcelPackage.License.SetNonCommercialPersonal("Calibration example");

        var atmos = new AtmosProtocol(Check(AtmosComm.Connect()));
        var info = Check(atmos.ReadInfo());
        Console.Write(AtmosProtocol.MakeInfoString(info));
        // The channel mode read here decides how the pressure readout is laid out.
        bool multi = Check(atmos.IsMultiChannelStatus());
        var pressure = Check(atmos.ReadPressure(multi));
        Console.WriteLine($"Multi-channel: {multi}; pressure {pressure.Pressure}, reference {pressure.PressureReference}, temperature {pressure.Temperature}, channels [{string.Join(", ", pressure.MultiChannelPressures)}]");
        Console.WriteLine("Results: " + string.Join(" | ", atmos.DisplayResults()));

        var pipette = new PipetteController(Check(PipetteComm.ConnectPipette()));
        pipette.Initialize(100);
        Console.WriteLine($"Pipette on {pipette.PortName}: aspirate {Check(pipette.SendAspirate(100, 50)) == ""}, dispense {Check(pipette.SendDispense(100, 50)) == ""}, blow-out {Check(pipette.SendBlowOut()) == ""}, home {Check(pipette.SendHome()) == ""}");

        // The word new anywhere in the arguments sets NewEntry. The workbook update and
        // UpdateAtmos both receive it.
        var cfg = new UserConfig { Multi = info.MultiChannel, Verbosity = DataVerbosity.extended, NewEntry = args.Contains("new") };
        var data = CalibData.ReadAtmosCalData(atmos, cfg, null);
        CalibData.CalculateAverages(data, cfg, Console.WriteLine);
        CalibData.CalculateVRef(data, cfg, Console.WriteLine);
        // Voi is only computed and printed for a multi-channel Atmos.
        if (cfg.Multi)
        {
            CalibData.CalculateVoi(data, cfg);
            Console.WriteLine("Voi: " + string.Join(", ", data.Voi));
        }

        Console.WriteLine($"{workbook} is a network path: {PathHelpers.IsNetworkPath(workbook)}");
        // The workbook must contain the sheet for this channel count. A failure stops the run
        // before any backup or write.
        Check(AtmosExcel.CheckExcelFile(workbook, cfg.Multi ? AtmosExcel.WorksheetName8 : AtmosExcel.WorksheetName1));
        AtmosExcel.BackupExcelFile(Path.GetDirectoryName(workbook)!, Console.WriteLine);
        // The out value is the serial number that UpdateAtmos then writes into the Atmos.
        Check(AtmosExcel.UpdateExcelWithCalibrationData(data, cfg, workbook, info.SerialNumber, out int serialNumber, Console.WriteLine));
        CalibData.UpdateAtmos(atmos, data, cfg, cfg.NewEntry, serialNumber);
        // Reading the info again shows what UpdateAtmos changed on the device.
        Console.Write("After the update:\n" + AtmosProtocol.MakeInfoString(Check(atmos.ReadInfo())));
    }
}
