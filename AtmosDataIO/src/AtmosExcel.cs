/*
 * Writes Atmos calibration and measurement data into Excel workbooks through OfficeOpenXml, and
 * backs up the serial-number workbook. UpdateExcelWithCalibrationData uses GetSerialNumber to pick
 * a row in the serial-number sheet, then writes the averaged calibration there at a fixed column
 * offset. WriteToExcel gives each data table a worksheet through ExcelWs and appends a header
 * block from CreateExcelTableHeaders. It then writes one row per measurement through FillDataRow.
 * WriteMeasurementRow holds the shared column order for extended records, so the headers and both
 * writers must stay in step with it.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using LanguageExt;
using LanguageExt.Common;
using OfficeOpenXml;
using AtmosDataIO;

namespace AtmosDataIO
{
    public static class AtmosExcel
    {
        /// <summary>
        /// UpdateExcelWithCalibrationData chooses between these two sheet names by cfg.Multi: the
        /// 8-channel name when it is true, the 1-channel name otherwise.
        /// </summary>
        public const string WorksheetName1 = "1chan Version";
        public const string WorksheetName8 = "8chan Version";
        /// <summary>
        /// Turns each lookup failure into a Fin failure with a non-empty message, so callers can
        /// branch on the result instead of checking for null.
        /// </summary>
        internal static Fin<ExcelWorksheet> OpenFirstSerialNumberWorksheet(ExcelPackage package, string wsName)
        {
            ExcelWorkbook wb = package.Workbook;
            if (wb == null)
            {
                return Fin<ExcelWorksheet>.Fail("Failed to open the Excel file.");
            }
            ExcelWorksheet ws = wb.Worksheets[wsName];
            if (ws == null)
            {
                return Fin<ExcelWorksheet>.Fail($"Worksheet {wsName} not found in the Excel file.");
            }
            return Fin<ExcelWorksheet>.Succ(ws);
        }

        /// <summary>
        /// Reduces the Fin to a string, where an empty string means the sheet was found. This works
        /// because both failure messages in OpenFirstSerialNumberWorksheet are non-empty. The
        /// package is disposed when the method returns.
        /// </summary>
        public static Fin<bool> CheckExcelFile(string filePath, string wsName)
        {
            using (ExcelPackage package = new ExcelPackage(filePath))
            {
                string errMsg = OpenFirstSerialNumberWorksheet(package, wsName).Match(
                    worksheet => { return ""; },
                    msg => { return msg.Message; });
                if (!string.IsNullOrEmpty(errMsg))
                {
                    return Fin<bool>.Fail($"Failed to open the global worksheet: {errMsg}");
                }
                return Fin<bool>.Succ(true);
            }
        }

        /// <summary>
        /// Writes the fields left to right from column 1 + offset and returns the relative index
        /// one past the last column written. With headerVersion 1 it writes 17 fields and returns
        /// 18. Version 2 or higher inserts Poo after Vint, giving 18 fields and a return of 19.
        /// Callers use the result to place dVx and Px values after it.
        /// </summary>
        private static int WriteMeasurementRow(ExcelWorksheet ws, int row, int offset, Measurement measurement, UserConfig cfg, int headerVersion)
        {
            int i = 1;
            ws.Cells[row, i++ + offset].Value = measurement.PipetteID;
            ws.Cells[row, i++ + offset].Value = measurement.Pipette;
            ws.Cells[row, i++ + offset].Value = measurement.VCal;
            ws.Cells[row, i++ + offset].Value = measurement.oC;
            ws.Cells[row, i++ + offset].Value = measurement.VRef;
            ws.Cells[row, i++ + offset].Value = measurement.Vo;
            ws.Cells[row, i++ + offset].Value = measurement.Vint;
            if (headerVersion >= 2)
            {
                ws.Cells[row, i++ + offset].Value = measurement.Poo;
            }
            ws.Cells[row, i++ + offset].Value = measurement.Po;
            ws.Cells[row, i++ + offset].Value = measurement.PRef_o;
            ws.Cells[row, i++ + offset].Value = measurement.PRef_c;
            ws.Cells[row, i++ + offset].Value = measurement.P1;
            ws.Cells[row, i++ + offset].Value = measurement.P11;
            ws.Cells[row, i++ + offset].Value = measurement.P2;
            ws.Cells[row, i++ + offset].Value = measurement.P22;
            ws.Cells[row, i++ + offset].Value = measurement.P4;
            ws.Cells[row, i++ + offset].Value = measurement.dV;
            ws.Cells[row, i++ + offset].Value = measurement.dVAir;
            return i;
        }


        /// <summary>
        /// SerialNumberToEdit comes from GetSerialNumber and is reset to -1 when an existing serial
        /// number cannot be found. The workbook is saved only on the success path.
        /// </summary>
        public static Fin<Unit> UpdateExcelWithCalibrationData(AtmosCalData atmosCalData, UserConfig cfg, string excelSerialNumberFilePath, string atmosSerialNumber, out int SerialNumberToEdit, Action<string>? logger)
        {
            using (ExcelPackage package = new ExcelPackage(excelSerialNumberFilePath))
            {
                ExcelWorkbook wb = package.Workbook;
                string wsName = cfg.Multi ? AtmosExcel.WorksheetName8 : AtmosExcel.WorksheetName1;
                ExcelWorksheet ws = wb.Worksheets[wsName];
                var (serialNumberFound, wsRowToEdit, localSerialNumberToEdit) = GetSerialNumber(ws, atmosSerialNumber, cfg);
                SerialNumberToEdit = localSerialNumberToEdit;

                // An empty serial number is treated like a new entry, so this failure only applies
                // to an edit of a serial number that is absent from column B.
                if (!cfg.NewEntry && atmosSerialNumber != "" && !serialNumberFound)
                {
                    string msg = $"Serial number {atmosSerialNumber} not found in Excel file. Please check \"New\" if you want to create a new row in the Excel file";
                    SerialNumberToEdit = -1;

                    return Fin<Unit>.Fail(msg);
                }
                DateTime now = DateTime.Now;
                // Month, day and year are joined without zero padding, so month 3 and day 7 begin
                // the string as "3/7/".
                string dateString = now.Month.ToString() + "/" + now.Day.ToString() + "/" + now.Year.ToString();
                ws.Cells[wsRowToEdit, 1].Value = dateString;

                if (cfg.NewEntry || atmosSerialNumber == "")
                {
                    ExcelRange serialNumberCell = ws.Cells[wsRowToEdit, 2];
                    // Builds the new serial number as RefChar, then NumberOfChannels, a dash, the
                    // number padded to four digits, and "-UP". For example, 42 becomes
                    // "…-0042-UP", and GetSerialNumber can later parse that middle part back to
                    // 42.
                    serialNumberCell.Value = $"{cfg.RefChar}{cfg.NumberOfChannels}-{SerialNumberToEdit:0000}-UP";
                }

                int offset = 0;
                // The leak value for column D is taken from the first measurement of the first
                // table. The cast matches cfg.Multi, which decides the record type.
                var firstMeasurement = atmosCalData.Tables.FirstOrDefault().Measurements.Select((item, index) => new { item, index }).First();
                IAtmosMeasurementRecord measurement = firstMeasurement.item;
                double leakPct = 0f;
                if (cfg.Multi)
                {
                    leakPct = (measurement as AtmosCalMultiExtended).Measurement.Vint; // Assuming Vint is the leak percentage
                }
                else
                {
                    leakPct = (measurement as AtmosCalSingleExtended).Measurement.Vint; // Assuming Vint is the leak percentage
                }
                ws.Cells[wsRowToEdit, 4].Value = leakPct; // Column D is the fourth column
                ws.Cells[wsRowToEdit, 3].Value = atmosCalData.RefValue; // Store the reference leak in column C
                if (cfg.Multi)
                {
                    // In multi mode the measurement fields start at column 13. After the returned
                    // index, one blank column comes before the dVx values and another before the
                    // pxo/px1 pairs. For example, version 2 returns 19, i becomes 20, and the
                    // first dVx lands in column 32.
                    offset = 12;
                    AtmosCalMultiExtended asCalMulti = (AtmosCalMultiExtended) atmosCalData.CalibAverage;
                    int headerVersionMulti = atmosCalData.Tables.FirstOrDefault().DataHeader.Version;
                    int i = WriteMeasurementRow(ws, wsRowToEdit, offset, asCalMulti.Measurement, cfg, headerVersionMulti);
                    i++;
                    var dvs = asCalMulti.DVxValues.dVx;
                    for (int j = 0; j < dvs.Count; j++)
                    {
                        ws.Cells[wsRowToEdit, i + offset].Value = dvs[j];
                        i++;
                    }
                    i++;
                    var pxList = asCalMulti.PxValues.pxValueList;
                    for (int j = 0; j < pxList.Count; j++)
                    {
                        ws.Cells[wsRowToEdit, i + offset].Value = pxList[j].pxo;
                        ws.Cells[wsRowToEdit, i + 1 + offset].Value = pxList[j].px1;
                        i += 2;
                    }
                }
                else {
                    // In single mode the fields start at column 12. No dVx or Px values follow, so
                    // the return value is not needed.
                    offset = 11;
                    AtmosCalSingleExtended asCalSingle = (AtmosCalSingleExtended)atmosCalData.CalibAverage;
                    int headerVersionSingle = atmosCalData.Tables.FirstOrDefault().DataHeader.Version;
                    WriteMeasurementRow(ws, wsRowToEdit, offset, asCalSingle.Measurement, cfg, headerVersionSingle);
                }
                ws.Cells[wsRowToEdit, 3].Value = atmosCalData.RefValue; // Store the reference leak in column C
                logger?.Invoke($"New RefValue: {atmosCalData.RefValue}");
                package.Save();
                return Fin<Unit>.Succ(Unit.Default);
            }
        }

        /// <summary>
        /// Returns whether the serial number was found, the worksheet row to write, and the numeric
        /// serial number to use.
        /// </summary>
        public static (bool serialNumberFound, int wsRowToEdit, int serialNumberToEdit) GetSerialNumber(ExcelWorksheet ws, string atmosSerialNumber, UserConfig cfg)
        {
            bool serialNumberFound = false;

            // Finds the end of the data. Rows 1–3 are never treated as the end. The first blank
            // column-A cell below row 3 makes the row above it the last data row. If no such cell
            // exists, the count from ws.Rows is used.
            int lastDataRow = ws.Rows.Count();
            for (int i = 1; i <= ws.Rows.Count(); i++)
            {
                object val = ws.Cells[i, 1].Value;
                if (i > 3) // Skip the first 3 rows
                {
                    if (val == null || string.IsNullOrWhiteSpace(val.ToString()))
                    {
                        lastDataRow = i - 1;
                        break;
                    }
                }
            }
            int wsRowToEdit = lastDataRow;

            // Looks for the serial number in column B from row 3 with an exact string comparison.
            // Cells that do not hold a string become null through "as" and never match a non-empty
            // serial number.
            for (int i = 3; i <= ws.Rows.Count(); i++)
            {
                if (string.Equals(ws.Cells[i, 2].Value as string, atmosSerialNumber))
                {
                    serialNumberFound = true;
                    wsRowToEdit = i;
                    break;
                }
            }

            int serialNumberToEdit;
            // For a new entry the number is lastDataRow - 1 and the target row is one past
            // ws.Rows.Count(). If data ends at row 10, the new serial number is 9.
            if (cfg.NewEntry || atmosSerialNumber == "")
            {
                serialNumberToEdit = lastDataRow - 1;
                wsRowToEdit = ws.Rows.Count() + 1;
            }
            else
            {
                // For an existing row, the number is the middle dash-separated part of the
                // column-B text: "X8-0042-UP" splits into three parts, and part 1 parses to 42.
                serialNumberToEdit = int.Parse(((string)ws.Cells[wsRowToEdit, 2].Value).Split('-')[1]);
            }

            return (serialNumberFound, wsRowToEdit, serialNumberToEdit);
        }

        /// <summary>
        /// Each table gets a worksheet named from its first measurement. A VCal of 2.5 and ID "P7"
        /// give "2.5  ID  P7". Tables that share a name append below earlier content on the same
        /// sheet. Nothing here saves the package.
        /// </summary>
        public static void WriteToExcel(IAtmosData data, UserConfig cfg, DataKind dk, ExcelPackage package, Action<string>? logger)
        {
            ExcelWorkbook wb = package.Workbook;
            ExcelWorksheet ws = null;

            foreach (var item in data.Tables.Select((item, index) => new { item, index }))
            {
                logger?.Invoke($"Processing measurement index: {item.index}");
                var (vCal, pipetteID) = GetInfoForWorksheetName(item.item, 0);
                string wsName = vCal.ToString("F1", CultureInfo.InvariantCulture) + "  ID  " + pipetteID;
                logger?.Invoke($"Creating/Updating worksheet: \"" + wsName + "\"");
                // ws is passed by ref so ExcelWs can set it. On failure the table is skipped,
                // because ws would still point at the previous sheet or be null.
                var fin = ExcelWs(wsName, wb, ref ws, logger);
                if (fin.IsFail)
                {
                    logger?.Invoke($"Error creating/updating worksheet: \"" + wsName + "\"");
                    continue;
                }
                
                int headerVersion = item.item.DataHeader.Version;
                CreateExcelTableHeaders(item.item, cfg, ws, dk);
                // When the used range starts at row 1, Dimension.Rows equals the last used row,
                // which is the column-header row just written. The data therefore starts on the
                // row after it.
                int nRow = ws.Dimension.Rows;
                nRow++; // Start writing data from the next row after the headers 

                foreach (var measurement in item.item.Measurements.Select((item, index) => new { item, index }))
                {
                    // Null measurements are skipped without advancing nRow, so no blank rows
                    // appear inside a block.
                    if (item.item.Measurements[measurement.index] != null)
                    {
                        FillDataRow(item.item, cfg, dk, headerVersion, ws, nRow, measurement.index);
                        nRow++;
                    }
                }
            }
        }

        /// <summary>
        /// Picks one of four row layouts by cfg.Multi and cfg.Verbosity. Each layout must match the
        /// headers written by CreateExcelTableHeaders for the same settings.
        /// </summary>
        private static void FillDataRow(IAtmosTable dataTable, UserConfig cfg, DataKind dk, int headerVersion, ExcelWorksheet ws, int row, int index)
        {
            if (!cfg.Multi)
            {
                if (cfg.Verbosity == DataVerbosity.standard)
                {
                    var item = (ISingleStandardRecord)dataTable.Measurements[index];
                    ws.Cells[row, 1].Value = item.PipetteID;
                    ws.Cells[row, 2].Value = item.VCal;
                    ws.Cells[row, 3].Value = item.OC;
                    ws.Cells[row, 4].Value = item.DV;
                    ws.Cells[row, 5].Value = item.LeakPercent;
                    // Only the leak cell gets a two-decimal display format; the stored value is
                    // not rounded.
                    ws.Cells[row, 5].Style.Numberformat.Format = "0.00";
                }
                else
                {
                    var item = (ISingleExtendedRecord)dataTable.Measurements[index];
                    WriteMeasurementRow(ws, row, 0, item.Measurement, cfg, headerVersion);
                }
            }
            else
            {
                if (cfg.Verbosity == DataVerbosity.standard)
                {
                    var item = (ReadAtmosMultiStandard)dataTable.Measurements[index];
                    ws.Cells[row, 1].Value = item.PipetteID;
                    ws.Cells[row, 2].Value = item.VCal;
                    ws.Cells[row, 3].Value = item.OC;
                    ws.Cells[row, 4].Value = item.VRef;
                    // The dVx values fill columns 5 onward, under the dV1–dV8 headers from
                    // HeaderStoreNormalValues.
                    for (int i = 0; i < item.DVxValues.dVx.Count; i++)
                    {
                        ws.Cells[row, 5 + i].Value = item.DVxValues.dVx[i];
                    }
                }
                else
                {
                    int i = 0;
                    IMultiExtendedRecord item = (IMultiExtendedRecord)dataTable.Measurements[index];

                    // Uses the same layout as the calibration write, but at offset 0. With version
                    // 1 the helper returns 18, so column 18 is left blank and eight dVx values
                    // fill columns 19–26. Column 27 is then blank, and the pxo/px1 pairs start at
                    // columns 28 and 29.
                    i = WriteMeasurementRow(ws, row, 0, item.Measurement, cfg, headerVersion);
                    i++;
                    for (int v = 0; v < item.DVxValues.dVx.Count; v++)
                    {
                        ws.Cells[row, i + v].Value = item.DVxValues.dVx[v];
                    }
                    i += item.DVxValues.dVx.Count;
                    i++;
                    for (int p = 0; p < item.PxValues.pxValueList.Count; p++)
                    {
                        ws.Cells[row, i + p * 2].Value = item.PxValues.pxValueList[p].pxo;
                        ws.Cells[row, i + p * 2 + 1].Value = item.PxValues.pxValueList[p].px1;
                    }
                }
            }
        }

        /// <summary>
        /// Places a new header block below any existing content. An empty sheet starts at row 1.
        /// Otherwise the block goes three rows past the last used row, so last row 20 puts the
        /// header at 23 and leaves rows 21–22 blank. The block is a date/time/temperature row
        /// followed by a column-header row.
        /// </summary>
        private static void CreateExcelTableHeaders(IAtmosTable dataTable, UserConfig cfg, ExcelWorksheet ws, DataKind dk)
        {
            int row;
            if (ws.Dimension == null)
            {
                row = 1;
            }
            else
            {
                row = ws.Dimension.End.Row;
            }
            if (row > 1)
            {
                row += 3;
            }
            ws.Cells[row, 1].Value = $"Date = {dataTable.Header.Date}";
            ws.Cells[row, 2].Value = $"Time = {dataTable.Header.Time}";
            ws.Cells[row, 4].Value = $"T = {dataTable.Header.Temperature}";
            // Tcorr is written to column 5 only when it is not an empty string. Column 3 of this
            // row is always left empty.
            if (dataTable.Header.Tcorr != "")
            {
                ws.Cells[row, 5].Value = $"Tcorr = {dataTable.Header.Tcorr}";
            }
            row ++;
            if (cfg.Verbosity == DataVerbosity.standard)
            {
                string col5 = string.Empty;
                // Both listed kinds label column 5 "Leak %". Any other DataKind leaves that header
                // as an empty string.
                switch (dk)
                {
                    case DataKind.cal:
                        col5 = "Leak %";
                        break;
                    case DataKind.readAtmos:
                        col5 = "Leak %";
                        break;
                }
                
                    HeaderStoreNormalValues(ws, cfg, row, col5);
            }
            else
            {
                // Extended headers come from the table's own column header list, one per column
                // starting at column 1. They therefore follow whatever order the data header
                // supplies.
                IDataHeader dataHeader = dataTable.DataHeader;
                HeaderStoreExtendedValues(ws, cfg, dataHeader, row);
            }
        }

        private static void HeaderStoreExtendedValues(ExcelWorksheet ws, UserConfig cfg, IDataHeader dataHeader, int row)
        {
            foreach (var item in dataHeader.ColumnHeader.Select((item, index) => new { item, index }))
            {
                ws.Cells[row, item.index + 1].Value = item.item;
            }
        }

        /// <summary>
        /// Single mode labels five columns ending in col5. Multi mode puts "VRef" in column 4 and
        /// dV1–dV8 in columns 5–12, since the loop runs i = 1 to 8.
        /// </summary>
        private static void HeaderStoreNormalValues(ExcelWorksheet ws, UserConfig cfg, int row  , string col5)
        {
            ws.Cells[row, 1].Value = "Pipette-ID";
            ws.Cells[row, 2].Value = "VCal";
            ws.Cells[row, 3].Value = "oC";
            ws.Cells[row, 4].Value = cfg.Multi ? "VRef" : "dV";

            if (!cfg.Multi)
            {
                ws.Cells[row, 5].Value = col5;
            }
            else
            {
                for (int i = 1; i != 9; i++)
                {
                    ws.Cells[row, i + 4].Value = "dV" + i.ToString();
                }
            }
        }

        /// <summary>
        /// Reuses a worksheet whose name matches exactly (case-sensitive) or adds a new one. If Add
        /// throws, ws is not assigned, and the error is logged and returned as a failure.
        /// </summary>
        private static Fin<Unit> ExcelWs(string wsName, ExcelWorkbook wb, ref ExcelWorksheet ws, Action<string>? logger)
        {
            foreach (ExcelWorksheet w in wb.Worksheets)
            {
                if (w.Name.Equals(wsName))
                {
                    ws = w;
                    logger?.Invoke($"Found existing worksheet: \"" + wsName + "\"");
                    return Fin<Unit>.Succ(Unit.Default);
                }
            }
            logger?.Invoke($"Adding new worksheet: \"" + wsName + "\"");
            try
            {
                // Add a new worksheet if it doesn't exist
                ws = wb.Worksheets.Add(wsName);
                return Fin<Unit>.Succ(Unit.Default);
            }
            catch (Exception ex)
            {
                logger?.Invoke($"Error adding worksheet \"" + wsName + "\": " + ex.Message);
                return Fin<Unit>.Fail($"Error adding worksheet \"" + wsName + "\": " + ex.Message);
            }
        }

        /// <summary>
        /// WriteToExcel passes index 0, so the first measurement of a table decides its worksheet
        /// name.
        /// </summary>
        private static (double, string) GetInfoForWorksheetName(IAtmosTable dataTable, int measurementIndex)
        {
            double vCal = dataTable.Measurements[measurementIndex].VCal;
            string pipetteID = dataTable.Measurements[measurementIndex].PipetteID;
            return (vCal, pipetteID);
        }

        /// <summary>
        /// Backs up the fixed file E_SerialNumber.xlsx in the given directory as
        /// "E_SerialNumber_&lt;timestamp&gt;.bak". The timestamp has one-second resolution, and
        /// overwrite is enabled, so two backups in the same second keep only the later copy.
        /// Returns the backup path, or an empty string when there is no source file.
        /// </summary>
        public static string BackupExcelFile(string excelFileDir, Action<string>? logger)
        {
            string filePath = Path.Combine(excelFileDir, "E_SerialNumber.xlsx");

            if (File.Exists(filePath))
            {
                DateTime now = DateTime.Now;
                string backupFileName = $"{Path.GetFileNameWithoutExtension(filePath)}_{now:yyyy-MM-dd_HH-mm-ss}.bak";
                string backupFilePath = Path.Combine(excelFileDir, backupFileName);

                File.Copy(filePath, backupFilePath, true);

                logger?.Invoke($"Backup of Excel file created at: {backupFilePath}");
                return backupFilePath;
            }
            else
            {
                logger?.Invoke($"Excel file not found for backup: {excelFileDir}");
                return string.Empty;
            }
        }
    }
}
