/*
 * Reads measurement logs from an Atmos device line by line, groups the parsed rows into tables,
 * and turns calibration tables into averages, a reference value and per-channel offsets that can
 * be written back to the device. Both readers pull lines through AtmosProtocol with one line of
 * lookahead and pass each line to ProcessLineUsingDataStructures. That method asks
 * ProcessPreliminaries for a ParseState, gathers header details in a shared Preliminaries object,
 * and adds data rows to the current table; a NewMeasurement state closes the table. CalculateVRef
 * and CalculateVoi read the CalibAverage that CalculateAverages stores, and UpdateAtmos sends
 * RefValue and Voi to the device, so for calibration these calls have to run in that order.
 */
namespace AtmosDataIO;
/// <summary>
/// Holds only static members, so it keeps no state between calls; all state travels in the
/// AtmosCalData, ReadAtmosData and Preliminaries objects that are passed in.
/// </summary>
public class CalibData {
    /// <summary>
    /// States returned by ProcessPreliminaries for one line; the caller feeds each result back as
    /// prevState for the next line. A typical table runs BeforeTable (serial line), Date,
    /// PipetteID_NextIsData, FirstDataLine, then DataLine for the remaining rows, until a
    /// NewMeasurement closes it.
    /// </summary>
    public enum ParseState {
        None,
        BeforeTable,
        Date,
        PipetteID_NextIsData,
        EmptyLine,
        Skip,
        FirstDataLine,
        DataLine,
        NewMeasurement,
        Invalid
    }
    /// <summary>
    /// Reads a plain data log into tables and returns them together with the count of characters
    /// received. A FormatException thrown while parsing a line is not caught here, so it leaves
    /// this method.
    /// </summary>
    public static ReadAtmosData ReadReadAtmosData(DeviceComm.AtmosProtocol ap, UserConfig cfg, Action<string>? logger) {
        int totalBytesRead = 0;
        int numberOfTables = 0;

        Preliminaries prelims = new();
        IAtmosTable readAtmosTable = IAtmosTable.CreateReadAtmosTable(cfg.Multi, cfg.Verbosity);
        ReadAtmosData atmosReadData = new();
        // Puts the device into log-reading mode before the first ReadLine; the first line is read
        // outside the loop so that each pass can hold both the current line and its successor.
        ap.StartReadLogFile();
        string line;
        string nextLine;
        line = ap.ReadLine();
        // The byte count adds the string length of each line as returned by ReadLine, so
        // characters removed by ReadLine are not counted.
        totalBytesRead += line.Length;
        bool newTable = false;
        ParseState prevParseResult = ParseState.None;
        logger?.Invoke("reading data from Atmos device...");
        while (true) {
            // The lookahead line is needed because several decisions depend on what follows: a
            // Date or Atmos line after a short line opens a new table, and a data row whose next
            // line is "Skip" is not stored.
            nextLine = ap.ReadLine();
            totalBytesRead += nextLine.Length;
            line += "\n";
            // The loop ends on the first current line containing "End Data"; the lookahead line
            // read just before this check is counted in totalBytesRead but never parsed.
            if (line.Contains("End Data")) break;
            DataKind dataKind = DataKind.readAtmos;
            ParseState parseResult = ProcessLineUsingDataStructures(line, nextLine, prevParseResult, cfg, prelims, readAtmosTable, dataKind, logger);
            // A serial line that closes a table holds the serial number of the next one.
            string nextSerialNumber = line.Contains("Atmos") ? prelims.SerialNumber : "";
            line = nextLine;
            prevParseResult = parseResult;
            // The table is closed when the state reports a new measurement, before the lines of
            // the next table are collected. The next table then gets a fresh Preliminaries, so the
            // header and file size do not carry over, nor the serial number unless it came from the
            // serial line that closed the table.
            if (parseResult == ParseState.NewMeasurement)
                newTable = true;
            if (newTable) {
                // Tables without measurements are dropped instead of added, so header-only blocks
                // never appear in the result.
                if (readAtmosTable.Measurements.Count > 0) {
                    // Date comes from the header that ProcessLineUsingDataStructures copied onto
                    // the table when it added a row; First() is safe here because Count was
                    // checked above.
                    string datum = readAtmosTable.Header.Date;
                    int count = readAtmosTable.Measurements.Count;
                    string pipetteID = readAtmosTable.Measurements.First().PipetteID;
                    logger?.Invoke($"New measurement table: Date={datum}, Count={count}, PipetteID={pipetteID}");
                    atmosReadData.Tables.Add(readAtmosTable);
                    numberOfTables++;
                }
                readAtmosTable = IAtmosTable.CreateReadAtmosTable(cfg.Multi, cfg.Verbosity);
                prelims = new Preliminaries { SerialNumber = nextSerialNumber };
                newTable = false;
            }
            // Each processed line is acknowledged with a handshake, followed by a 10 ms pause
            // before the next ReadLine.
            ap.SendHandshake();
            Thread.Sleep(10);
        }
        // After "End Data" a final handshake is sent and pending input is flushed before the last
        // open table is added.
        ap.SendHandshake();
        ap.Flush();
        // The table still open when the loop ends never received a NewMeasurement state, so it is
        // added here if it holds any rows.
        if (readAtmosTable.Measurements.Count > 0) {
            logger?.Invoke($"Adding last measurement table: Date={readAtmosTable.Header.Date}, Count={readAtmosTable.Measurements.Count}, PipetteID={readAtmosTable.Measurements.First().PipetteID}");
            atmosReadData.Tables.Add(readAtmosTable);
            numberOfTables++;
        }
        atmosReadData.TotalBytesRead = totalBytesRead;
        logger?.Invoke("Finished reading data from Atmos device.");
        logger?.Invoke($"Number of measurement tables read: {numberOfTables}");
        logger?.Invoke($"Total bytes read: {totalBytesRead}");
        return atmosReadData;
    }
    /// <summary>
    /// Reads a calibration log the same way as ReadReadAtmosData, but lets the parser create
    /// calibration records and skips lines that fail with a FormatException. When cfg.ClearMemory
    /// is set, it also clears the device memory after reading.
    /// </summary>
    public static AtmosCalData ReadAtmosCalData(DeviceComm.AtmosProtocol ap, UserConfig cfg, Action<string>? logger) {
        int totalBytesRead = 0;
        int numberOfTables = 0;
        
        Preliminaries prelims = new();
        IAtmosCalTable calibTable = IAtmosTable.CreateAtmosCalTable(cfg.Multi, cfg.Verbosity);
        AtmosCalData atmosCalData = new();
        ap.StartReadLogFile();
        string line;
        string nextLine;
        line = ap.ReadLine();
        totalBytesRead += line.Length;
        bool newTable = false;
        ParseState prevParseResult = ParseState.None;
        logger?.Invoke("reading data from Atmos device...");
        while (true) {
            nextLine = ap.ReadLine();
            totalBytesRead += nextLine.Length;
            line += "\n";
            if (line.Contains("End Data")) break;
            // DataKind.cal makes IAtmosMeasurementRecord.GetParseFunc choose the calibration
            // record parser for every line.
            DataKind dataKind = DataKind.cal;
            try {
                ParseState parseResult = ProcessLineUsingDataStructures(line, nextLine, prevParseResult, cfg, prelims, calibTable, dataKind, logger);
                string nextSerialNumber = line.Contains("Atmos") ? prelims.SerialNumber : "";
                line = nextLine;
                prevParseResult = parseResult;
                if (parseResult == ParseState.NewMeasurement)
                    newTable = true;
                if (newTable) {
                    if (calibTable.Measurements.Count > 0) {
                        atmosCalData.Tables.Add(calibTable);
                        numberOfTables++;
                    }
                    calibTable = IAtmosTable.CreateAtmosCalTable(cfg.Multi, cfg.Verbosity);
                    prelims = new Preliminaries { SerialNumber = nextSerialNumber };
                    newTable = false;
                }
                ap.SendHandshake();
                Thread.Sleep(10);
            }
            catch (FormatException) {
                line = nextLine;
                ap.SendHandshake();
                continue;
            }
        }
        ap.SendHandshake();
        ap.Flush();
        // Memory is cleared only after the whole log has been read and flushed, so the data being
        // cleared has already been received.
        if (cfg.ClearMemory)
            ap.ClearMemory();
        if (calibTable.Measurements.Count > 0) {
            atmosCalData.Tables.Add(calibTable);
            numberOfTables++;
        }
        logger?.Invoke("Finished reading data from Atmos device.");
        logger?.Invoke($"Number of measurement tables read: {numberOfTables}");

        logger?.Invoke($"Total bytes read: {totalBytesRead}");

        return atmosCalData;
    }
    /// <summary>
    /// Sends calibration results to the device in programmer mode and then returns it to customer
    /// mode. The sequence is: reference volume, handshake, per-channel Voi in multi mode, the
    /// current local time, and, when newEntry is true, a serial number built from cfg.RefChar,
    /// NextNumber and the channel count. cfg.ClearMemory adds a memory clear followed by a 1.5 s
    /// wait.
    /// </summary>
    public static void UpdateAtmos(DeviceComm.AtmosProtocol ap, AtmosCalData atmosCalData, UserConfig cfg, bool newEntry, int NextNumber) {
        ap.SetProgrammerMode();
        Thread.Sleep(500);
        ap.Flush();
        ap.SetReferenceVolume(atmosCalData.RefValue);
        ap.Atmos_Handshake();
        if (cfg.Multi) {
            // Channels are numbered from 1 on the device but Voi is indexed from 0, so Voi must
            // hold at least cfg.NumberOfChannels entries, for example four entries for channels 1
            // to 4.
            for (int i = 0; i < cfg.NumberOfChannels; i++) {
                ap.SetVoi(i + 1, atmosCalData.Voi[i]);
            }
        }
        ap.SetDateTime(DateTime.Now);
        ap.Flush();
        if (newEntry) {
            ap.SetSerialNumber(cfg.RefChar, NextNumber, cfg.NumberOfChannels);
            ap.Flush();
        }
        if (cfg.ClearMemory) {
            ap.ClearMemory();
            Thread.Sleep(1500);
            ap.Flush();
        }
        ap.SetCustomerMode();
    }
    /// <summary>
    /// For each table with measurements, sums every numeric field of its records and divides by the
    /// record count to get that table's Average. For example, dV values of 1.0, 1.2 and 1.4 sum to
    /// 3.6, which divided by 3 gives 1.2. The accumulators are created anew for each table, so sums
    /// never carry over from one table to the next.
    /// </summary>
    public static void CalculateAverages(AtmosCalData dataTable, UserConfig cfg, Action<string>? logger) {
        var tables = dataTable.Tables.Select((item, index) => new { item, index });
        bool standard = false;
        // The flag set by IsPipetteIDPresent with this literal decides whether one table's average
        // is also stored as dataTable.CalibAverage, which CalculateVRef and CalculateVoi read
        // later.
        if (AtmosCalData.IsPipetteIDPresent(dataTable, "4361")) {
            standard = true;
        }
        foreach (var table in tables) {
            // number counts the records actually added to the sums and is the divisor below; a
            // null SingleExtended record is skipped by continue before number++, so it does not
            // count.
            int number = 0;
            var measurements = table.item.Measurements.Select((item, index) => new { item, index });
            if (table.item.Measurements.Count > 0) {
                AtmosCalSingleStandard dataAvgSS = new();
                AtmosCalSingleExtended dataAvgSE = new();
                AtmosCalMultiStandard dataAvgMS = new();
                AtmosCalMultiExtended dataAvgME = new();
                foreach (var measurement in measurements) {
                    AtmosCalSingleStandard? dataSS;
                    AtmosCalSingleExtended? dataSE;
                    AtmosCalMultiStandard? dataMS;
                    AtmosCalMultiExtended? dataME;
                    // The cast to a concrete table type follows cfg.Multi and cfg.Verbosity, so
                    // the tables must have been created with the same configuration, as the
                    // readers do through CreateAtmosCalTable.
                    if (!cfg.Multi) {
                        if (cfg.Verbosity == DataVerbosity.standard) {
                            dataSS = (AtmosCalSingleStandard)((AtmosCalTableSS)table.item).Measurements[measurement.index];
                            dataAvgSS.OC += dataSS.OC;
                            dataAvgSS.VCal += dataSS.VCal;
                            dataAvgSS.VRef += dataSS.VRef;
                            dataAvgSS.DV += dataSS.DV;
                            throw new NotImplementedException("Average calculation for SingleStandard not implemented yet.");
                        }
                        AtmosCalTableSE atmosCalTableSE = (AtmosCalTableSE)table.item;
                        dataSE = (AtmosCalSingleExtended)atmosCalTableSE.Measurements[measurement.index];
                        if (dataSE == null) continue;
                        // PipetteID and Pipette are copied, not summed, so the average carries the
                        // values of the last record in the table.
                        dataAvgSE.Measurement.PipetteID = dataSE.PipetteID;
                        dataAvgSE.Measurement.Pipette = dataSE.Measurement.Pipette;
                        dataAvgSE.Measurement.VCal += dataSE.Measurement.VCal;
                        dataAvgSE.Measurement.oC += dataSE.Measurement.oC;
                        dataAvgSE.Measurement.VRef += dataSE.Measurement.VRef;
                        dataAvgSE.Measurement.Vo += dataSE.Measurement.Vo;
                        dataAvgSE.Measurement.Vint += dataSE.Measurement.Vint;
                        dataAvgSE.Measurement.Po += dataSE.Measurement.Po;
                        // Poo is nullable because only version 2 column headers contain it, so a
                        // running sum that has no value yet is treated as 0 before the record's
                        // value is added.
                        dataAvgSE.Measurement.Poo = (dataAvgSE.Measurement.Poo ?? 0) + dataSE.Measurement.Poo;
                        dataAvgSE.Measurement.PRef_o += dataSE.Measurement.PRef_o;
                        dataAvgSE.Measurement.PRef_c += dataSE.Measurement.PRef_c;
                        dataAvgSE.Measurement.P1 += dataSE.Measurement.P1;
                        dataAvgSE.Measurement.P11 += dataSE.Measurement.P11;
                        dataAvgSE.Measurement.P2 += dataSE.Measurement.P2;
                        dataAvgSE.Measurement.P22 += dataSE.Measurement.P22;
                        dataAvgSE.Measurement.P4 += dataSE.Measurement.P4;
                        dataAvgSE.Measurement.dV += dataSE.Measurement.dV;
                        dataAvgSE.Measurement.dVAir += dataSE.Measurement.dVAir;
                    }
                    else {
                        if (cfg.Verbosity == DataVerbosity.standard) {
                            dataMS = (AtmosCalMultiStandard)((AtmosCalTableMS)table.item).Measurements[measurement.index];
                            dataAvgMS.VCal += dataMS.VCal;
                            dataAvgMS.OC += dataMS.OC;
                            dataAvgMS.VRef += dataMS.VRef;
                            var dVxlistMS = dataMS.DVxValues.dVx.Select((item, index) => new { item, index });
                            if (number == 0) {
                                // The per-channel sum list is sized from the first record and
                                // zero-filled; later records add by index, so none may have more
                                // dVx entries than the first.
                                dataAvgMS.DVxValues.dVx = new List<double>(new double[dataMS.DVxValues.dVx.Count]);
                            }
                            foreach (var dvx in dVxlistMS) {
                                dataAvgMS.DVxValues.dVx[dvx.index] += dvx.item;
                            }
                            throw new NotImplementedException("Average calculation for MultiStandard not implemented yet.");
                        }
                        AtmosCalTableME atmosCalTableME = (AtmosCalTableME)table.item;
                        dataME = (AtmosCalMultiExtended)atmosCalTableME.Measurements[measurement.index];
                        dataAvgME.Measurement.PipetteID = dataME.PipetteID;
                        dataAvgME.Measurement.Pipette = dataME.Measurement.Pipette;
                        dataAvgME.Measurement.VCal += dataME.Measurement.VCal;
                        dataAvgME.Measurement.oC += dataME.Measurement.oC;
                        dataAvgME.Measurement.VRef += dataME.Measurement.VRef;
                        dataAvgME.Measurement.Vo += dataME.Measurement.Vo;
                        dataAvgME.Measurement.Vint += dataME.Measurement.Vint;
                        dataAvgME.Measurement.Po += dataME.Measurement.Po;
                        dataAvgME.Measurement.Poo = (dataAvgME.Measurement.Poo ?? 0) + dataME.Measurement.Poo;
                        dataAvgME.Measurement.PRef_o += dataME.Measurement.PRef_o;
                        dataAvgME.Measurement.PRef_c += dataME.Measurement.PRef_c;
                        dataAvgME.Measurement.P1 += dataME.Measurement.P1;
                        dataAvgME.Measurement.P11 += dataME.Measurement.P11;
                        dataAvgME.Measurement.P2 += dataME.Measurement.P2;
                        dataAvgME.Measurement.P22 += dataME.Measurement.P22;
                        dataAvgME.Measurement.P4 += dataME.Measurement.P4;
                        dataAvgME.Measurement.dV += dataME.Measurement.dV;
                        dataAvgME.Measurement.dVAir += dataME.Measurement.dVAir;
                        var dVxlist = dataME.DVxValues.dVx.Select((item, index) => new { item, index });
                        if (number == 0) {
                            // As for MultiStandard, the dVx sum list is created on the first
                            // record only, with one zero per entry of that record.
                            dataAvgME.DVxValues.dVx = new List<double>(new double[dataME.DVxValues.dVx.Count]);
                        }
                        foreach (var dvx in dVxlist) {
                            dataAvgME.DVxValues.dVx[dvx.index] += dvx.item;
                        }
                        var pxlist = dataME.PxValues.pxValueList.Select((item, index) => new { item, index });
                        if (number == 0) {
                            // Px sums are built as new zeroed pxValues objects instead of copies
                            // of the first record, so the additions below never change the
                            // measured records.
                            dataAvgME.PxValues.pxValueList = new List<pxValues>();
                            for (int i = 0; i < dataME.PxValues.pxValueList.Count; i++) {
                                dataAvgME.PxValues.pxValueList.Add(new pxValues(0.0, 0.0));
                            }
                        }
                        foreach (var px in pxlist) {
                            dataAvgME.PxValues.pxValueList[px.index].pxo += px.item.pxo;
                            dataAvgME.PxValues.pxValueList[px.index].px1 += px.item.px1;

                        }
                    }
                    number++;
                }
                // The divisor switch follows cfg.DeviceDataConfig rather than the Multi and
                // Verbosity checks used while summing, so both settings have to agree.
                switch (cfg.DeviceDataConfig) {
                    case DeviceDataConfig.SingleStandard:
                        dataAvgSS.OC /= number;
                        dataAvgSS.VCal /= number;
                        dataAvgSS.VRef /= number;
                        dataAvgSS.DV /= number;
                        table.item.Average = dataAvgSS;
                        if (standard) {
                            dataTable.CalibAverage = dataAvgSS;
                        }
                        break;
                    case DeviceDataConfig.SingleExtended:
                        dataAvgSE.Measurement.VCal /= number;
                        dataAvgSE.Measurement.oC /= number;
                        dataAvgSE.Measurement.VRef /= number;
                        dataAvgSE.Measurement.Vo /= number;
                        dataAvgSE.Measurement.Vint /= number;
                        dataAvgSE.Measurement.Poo = dataAvgSE.Measurement.Poo / number;
                        dataAvgSE.Measurement.Po /= number;
                        dataAvgSE.Measurement.PRef_o /= number;
                        dataAvgSE.Measurement.PRef_c /= number;
                        dataAvgSE.Measurement.P1 /= number;
                        dataAvgSE.Measurement.P11 /= number;
                        dataAvgSE.Measurement.P2 /= number;
                        dataAvgSE.Measurement.P22 /= number;
                        dataAvgSE.Measurement.P4 /= number;
                        dataAvgSE.Measurement.dV /= number;
                        dataAvgSE.Measurement.dVAir /= number;
                        table.item.Average = dataAvgSE;
                        // In the extended cases the flag is cleared after the first use, so only
                        // the first table with measurements, in table order, becomes CalibAverage.
                        if (standard) {
                            dataTable.CalibAverage = dataAvgSE;
                            standard = false;
                        }
                        break;
                    case DeviceDataConfig.MultiStandard:
                        dataAvgMS.VCal /= number;
                        dataAvgMS.OC /= number;
                        dataAvgMS.VRef /= number;
                        for (int i = 0; i < dataAvgMS.DVxValues.dVx.Count; i++) {
                            dataAvgMS.DVxValues.dVx[i] /= number;
                        }
                        table.item.Average = dataAvgMS;
                        if (standard) {
                            dataTable.CalibAverage = dataAvgMS;
                        }
                        throw new NotImplementedException("Average calculation for MultiStandard not implemented yet.");
                    case DeviceDataConfig.MultiExtended:
                        dataAvgME.Measurement.VCal /= number;
                        dataAvgME.Measurement.oC /= number;
                        dataAvgME.Measurement.VRef /= number;
                        dataAvgME.Measurement.Vo /= number;
                        dataAvgME.Measurement.Vint /= number;
                        dataAvgME.Measurement.Poo = dataAvgME.Measurement.Poo / number;
                        dataAvgME.Measurement.Po /= number;
                        dataAvgME.Measurement.PRef_o /= number;
                        dataAvgME.Measurement.PRef_c /= number;
                        dataAvgME.Measurement.P1 /= number;
                        dataAvgME.Measurement.P11 /= number;
                        dataAvgME.Measurement.P2 /= number;
                        dataAvgME.Measurement.P22 /= number;
                        dataAvgME.Measurement.P4 /= number;
                        dataAvgME.Measurement.dV /= number;
                        dataAvgME.Measurement.dVAir /= number;
                        // Each channel's dVx and both Px values are divided by the same record
                        // count as the scalar fields.
                        for (int i = 0; i < dataAvgME.DVxValues.dVx.Count; i++) {
                            dataAvgME.DVxValues.dVx[i] /= number;
                        }
                        for (int i = 0; i < dataAvgME.PxValues.pxValueList.Count; i++) {
                            dataAvgME.PxValues.pxValueList[i].pxo /= number;
                            dataAvgME.PxValues.pxValueList[i].px1 /= number;
                        }
                        table.item.Average = dataAvgME;
                        if (standard) {
                            dataTable.CalibAverage = dataAvgME;
                            standard = false;
                        }
                        logger?.Invoke($"Calculated averages: VCal: {dataAvgME.Measurement.VCal}, VRef: {dataAvgME.Measurement.VRef}, dV: {dataAvgME.Measurement.dV}");
                        break;
                    default:
                        break;
                }
            }
        }

    }
    /// <summary>
    /// Uses the VRef of the first record in the first table as the starting value. Tables must hold
    /// at least one table with at least one record, otherwise FirstOrDefault returns null or First
    /// throws.
    /// </summary>
    public static void CalculateVRef(AtmosCalData atmosCalData, UserConfig cfg, Action<string>? logger) {
        var firstMeasurement = atmosCalData.Tables.FirstOrDefault().Measurements.Select((item, index) => new { item, index }).First();
        CalculateVRef(firstMeasurement.item.VRef, atmosCalData, cfg, logger);
    }
    /// <summary>
    /// Picks dV_Avg from CalibAverage for the configured layout and stores the result of
    /// CalcRefValue with RefValue = VCal × startVRef / dV_Avg, where VCal is taken from the first
    /// record of the first table. If CalibAverage does not have the expected type, RefValue is set
    /// to 0 and the method returns without calling CalcRefValue.
    /// </summary>
    public static void CalculateVRef(double startVRef, AtmosCalData atmosCalData, UserConfig cfg, Action<string>? logger) {
        double dV_Avg;
        IAtmosMeasurementRecord firstMeasurement = atmosCalData.Tables.FirstOrDefault().Measurements.Select((item, index) => new { item, index }).First().item;
        switch (cfg.DeviceDataConfig) {
            case DeviceDataConfig.SingleStandard:
                throw new NotImplementedException("CalculateVRef is not implemented for SingleStandard");
            case DeviceDataConfig.SingleExtended:
                if (atmosCalData.CalibAverage is not AtmosCalSingleExtended measSE) {
                    logger?.Invoke("No calibration average found, using first available table for dV_Avg.");
                    dV_Avg = ((AtmosCalSingleExtended)((AtmosCalTableSE)atmosCalData.Tables.FirstOrDefault()).Average).Measurement.dV;
                    atmosCalData.SetRefValue(0);
                    return;
                }
                else {
                    dV_Avg = measSE.Measurement.dV;
                }
                logger?.Invoke($"Calculating VRef: start value: {startVRef}, VCal: {firstMeasurement.VCal}, avg: {dV_Avg}");
                double refValue = CalcRefValue(startVRef, firstMeasurement.VCal, dV_Avg, logger);
                logger?.Invoke($"Calculated VRef: {refValue}");
                atmosCalData.SetRefValue(refValue);
                break;
            case DeviceDataConfig.MultiStandard:
                throw new NotImplementedException("CalculateVRef is not implemented for MultiStandard");
            case DeviceDataConfig.MultiExtended:
                if (atmosCalData.CalibAverage is not AtmosCalMultiExtended measME) {
                    logger?.Invoke("No calibration average found, using first available table for dV_Avg.");
                    atmosCalData.SetRefValue(0);
                    return;
                }
                else
                    dV_Avg = measME.Measurement.dV;
                logger?.Invoke($"Calculating VRef: start value: {startVRef}, VCal: {firstMeasurement.VCal}, avg: {dV_Avg}");
                double refValueME = CalcRefValue(startVRef, firstMeasurement.VCal, dV_Avg, logger);
                logger?.Invoke($"Calculated VRef: {refValueME}");
                atmosCalData.SetRefValue(refValueME);
                break;
            default:
                break;
        }
    }
    /// <summary>
    /// Computes one integer offset per Px channel from the calibration average in MultiExtended
    /// mode and stores the list with SetVoi; the other layouts throw.
    /// </summary>
    public static void CalculateVoi(AtmosCalData atmosCalData, UserConfig cfg) {
        List<int> voi = new();
        switch (cfg.DeviceDataConfig) {
            case DeviceDataConfig.SingleStandard:
                throw new NotImplementedException("CalculateVoi is only implemented for MultiExtended.");
            case DeviceDataConfig.SingleExtended:
                throw new NotImplementedException("CalculateVoi is only implemented for MultiExtended.");
            case DeviceDataConfig.MultiStandard:
                throw new NotImplementedException("CalculateVoi is only implemented for MultiExtended.");
            case DeviceDataConfig.MultiExtended:
                AtmosCalMultiExtended measME = (AtmosCalMultiExtended)atmosCalData.CalibAverage;
                double dVAir = measME.Measurement.dVAir;
                // The fifth Px entry (index 4) is the reference every channel is compared against,
                // so pxValueList needs at least five entries.
                double Px5_1_avg = measME.PxValues.pxValueList[4].px1;
                double Px5_o_avg = measME.PxValues.pxValueList[4].pxo;
                var pxList = measME.PxValues.pxValueList.Select((item, index) => new { item, index });
                foreach (var px in pxList) {
                    double px1 = measME.PxValues.pxValueList[px.index].px1;
                    double pxo = measME.PxValues.pxValueList[px.index].pxo;
                    // For example, with dVAir 2.0, reference px1 10 and pxo 8 (10/2 = 5), and a
                    // channel with px1 12 and pxo 9 (12/3 = 4), the result is 2.0 × (5 − 4) = 2.0.
                    // The reference channel itself always gives 0.
                    double v_i = dVAir * (Px5_1_avg / (Px5_1_avg - Px5_o_avg) - px1 / (px1 - pxo));
                    // The value is scaled by 10 and cast to int, which truncates toward zero: 2.57
                    // becomes 25, and −1.23 becomes −12.
                    voi.Add((int)(v_i * 10));
                }
                atmosCalData.SetVoi(voi);
                break;
            default:
                break;
        }
    }
    /// <summary>
    /// Returns 0.0 instead of dividing when dV_Avg is exactly zero; any other value, negative
    /// included, goes through the division.
    /// </summary>
    private static double CalcRefValue(double vRefStart, double vCal, double dV_Avg, Action<string>? logger) {
        if (dV_Avg == 0.0) {
            logger?.Invoke("dV_Avg is 0.0, cannot calculate RefValue, returning 0.0");
            return 0.0;
        }
        // Calculate the new reference value
        double newRefValue = (vCal * vRefStart) / dV_Avg;
        logger?.Invoke($"Calculated RefValue: VCal={vCal} * VRef={vRefStart} / dV_Avg={dV_Avg}, RefValue={newRefValue}");
        return newRefValue;
    }
    /// <summary>
    /// Classifies one line and, for a data row, parses it and appends it to table, returning the
    /// state for use as the next prevState. Both CR and LF are removed first because the readers
    /// append "\n" and the device line may also carry "\r".
    /// </summary>
    private static ParseState ProcessLineUsingDataStructures(string line, string nextLine, ParseState prevState, UserConfig cfg, Preliminaries prelims, IAtmosTable table, DataKind dk, Action<string>? logger) {
        line = line.Replace("\n", "");
        line = line.Replace("\r", "");
        var fields = line.Split('\t');
        ParseState parseResult = ProcessPreliminaries(line, nextLine, prevState, prelims, logger).state;
        // A data row whose following line is exactly "Skip" after trimming is classified but not
        // stored.
        bool isSkipLine = nextLine.Trim() == "Skip";
        Func<string, UserConfig, IAtmosMeasurementRecord> parseLambda = IAtmosMeasurementRecord.GetParseFunc(dk, cfg);
        if ((parseResult == ParseState.FirstDataLine || parseResult == ParseState.DataLine) && !isSkipLine) {
            var record = parseLambda(line, cfg);
            // Each record is tagged with the file size and serial number known at that moment, so
            // the order of header lines decides which values a row receives.
            record.AdditionalData = new AdditionalData(prelims.FileSize, prelims.SerialNumber);
            // The table's header, column header and version are overwritten on every stored row,
            // so they always match the Preliminaries in effect for the latest row.
            table.Header = prelims.Header;
            table.DataHeader.ColumnHeader = prelims.DataHeader.ColumnHeader;
            table.DataHeader.Version = prelims.DataHeader.Version;
            table.Measurements.Add(record);
            logger?.Invoke($"Added measurement: PipetteID={record.PipetteID}, VCal={record.VCal}, VRef={record.VRef}");
        }
        else if (prelims.PipetteIDLine == null) {
            logger?.Invoke("PipetteID is null, skipping line processing.");
        }
        else if (prelims.PipetteIDLine.Length == 0) {
            logger?.Invoke("PipetteID is empty, skipping line processing.");
        }
        return parseResult;
    }
    /// <summary>
    /// Checks run in a fixed order and the first match decides the state, so a line containing
    /// several keywords, such as both "Atmos" and "Date", is handled by the earliest test. Lines
    /// that match no keyword count as data rows.
    /// </summary>
    private static (bool skip, ParseState state) ProcessPreliminaries(string line, string nextLine, ParseState prevState, Preliminaries prelims, Action<string>? logger) {
        logger?.Invoke($"ProcessPreliminaries: prevState: {prevState}");
        ParseState parseResult = ParseState.None;
        // An Atmos line that directly follows a data row closes the table when the next line is a
        // Date line or a single tab. The text after the first '=' becomes the serial number, which
        // the caller passes to the next table's Preliminaries.
        if (line.Contains("Atmos") && prevState == ParseState.DataLine) {
            if (nextLine.Contains("Date")) {
                var parts = line.Split('=');
                prelims.SerialNumber = parts[1].Trim();
                return (skip: false, state: ParseState.NewMeasurement);
            }
            else if (nextLine == "\t") {
                var parts = line.Split('=');
                prelims.SerialNumber = parts[1].Trim();
                return (skip: false, state: ParseState.NewMeasurement);
            }
        }
        // Lines of two characters or fewer, or lines containing "Last", act as separators: they
        // close a table when a Date or Atmos line follows, unless the previous line was a header
        // line (BeforeTable). Otherwise they return None.
        if (line.Length <= 2 || line.Contains("Last")) {
            if (nextLine.Contains("Date") && prevState != ParseState.BeforeTable) {
                return (skip: false, state: ParseState.NewMeasurement);
            }
            else if (nextLine.Contains("Atmos") && prevState != ParseState.BeforeTable) {
                return (skip: false, state: ParseState.NewMeasurement);
            }
            else
                return (skip: false, state: parseResult);
        }
        else if (line.Contains("Customer") || line.Contains("Log")) {
            parseResult = ParseState.BeforeTable;
            return (skip: false, state: parseResult);
        }
        else if (line.Trim().StartsWith("Channel") || line.Contains("+/-")) {
            parseResult = ParseState.BeforeTable;
            return (skip: false, state: parseResult);
        }
        else if (line.Contains("File Size")) {
            // int.Parse throws FormatException on a non-numeric value; ReadAtmosCalData catches
            // this and drops the line, while ReadReadAtmosData does not.
            var parts = line.Split('=');
            prelims.FileSize = int.Parse(parts[1]);
            logger?.Invoke($"File Size: {prelims.FileSize}");
            parseResult = ParseState.BeforeTable;
            return (skip: false, state: parseResult);
        }
        else if (line.Trim().StartsWith("Atmos =") && !line.Contains("Date")) {
            // parts[1] is the segment between the first and second '='; any later segments are
            // ignored.
            var parts = line.Split('=');
            if (parts.Length < 2) {
                logger?.Invoke("Atmos line does not contain a serial number.");
                parseResult = ParseState.BeforeTable;
                prelims.SerialNumber = string.Empty;
                return (skip: false, state: parseResult);
            }
            prelims.SerialNumber = parts[1].Trim();
            logger?.Invoke("Serial Number: " + prelims.SerialNumber);
            parseResult = ParseState.BeforeTable;
            return (skip: false, state: parseResult);
        }
        else if (line.Contains("Date")) {
            string headerLine = string.Empty;
            // A Date line that also contains "Atmos" has its first tab-separated field removed,
            // and the remaining fields are rejoined as the header text.
            if (line.Contains("Atmos")) {
                var parts = line.Split("\t");
                headerLine = string.Join("\t", parts.Skip(1)).Trim();
            }
            else {
                headerLine = line;
            }
            // On a parse error only a log entry is written and the previous Header is kept, yet
            // the state is still Date.
            var headerResult = DataParsers.ParseMeasurementHeader(headerLine)
                .Match(
                    header => {
                        prelims.Header = header;
                        logger?.Invoke($"Measurement: Date={header.Date}, Time={header.Time}, Temperature={header.Temperature}");
                    },
                    err => logger?.Invoke($"Failed to parse measurement header: {err}")
                );
            parseResult = ParseState.Date;
            return (skip: false, state: parseResult);
        }
        else if (line.Contains("PipetteID")) {
            prelims.PipetteIDLine = line;
            prelims.DataHeader.ColumnHeader = DataParsers.ParseColumnHeader(line);
            // The data version is chosen from the column header: a Poo column means version 2,
            // otherwise version 1.
            if (prelims.DataHeader.ColumnHeader.Contains("Poo")) {
                prelims.DataHeader.Version = 2; // get version    
            }
            else {
                prelims.DataHeader.Version = 1; // get version
            }
            parseResult = ParseState.PipetteID_NextIsData;
            return (skip: false, state: parseResult);
        }
        else if (line.Contains("Skip")) {
            logger?.Invoke("Skip line found");
            parseResult = ParseState.Skip;
            return (skip: false, state: parseResult);
        }
        else if (line.Trim() == string.Empty) {
            logger?.Invoke("Empty line found");
            parseResult = ParseState.EmptyLine;
            return (skip: false, state: parseResult);
        }
        else {
            // Only the row directly after a PipetteID line is FirstDataLine; every later row, or a
            // row after any other state, is DataLine. The skip flag returned here is not read by
            // ProcessLineUsingDataStructures, which uses only the state.
            if (prevState == ParseState.PipetteID_NextIsData) {
                parseResult = ParseState.FirstDataLine;
            }
            else {
                parseResult = ParseState.DataLine;
            }
            return (skip: true, state: parseResult);
        }
    }
}
