/*
 * Drives an Atmos device over a ConnectionPort by writing short text commands and reading its
 * line-based replies. Most command methods write a command and then sleep for a fixed time so the
 * device can act before the next call, and several then Flush to drop its reply. Readers split
 * replies on tabs or spaces and pick fixed field positions, falling back to NaN, "N/A" or
 * "Unknown". The info reply is read between dashed separator lines, and a pressure reply ends at a
 * "---" line. Synchronous readers return timeouts as Fin failures, while the async reader lets
 * exceptions propagate.
 */
using System.Globalization;
using System.Text;
using LanguageExt;

namespace DeviceComm;

public class AtmosProtocol(ConnectionPort port)
{
    readonly ConnectionPort port = port;

    readonly object _portLock = new();

    /// <summary>
    /// Field position of the reported pressure in a multi-channel Pressure line (index 5 of the
    /// tab-split line), so multi-channel lines need at least six fields.
    /// </summary>
    static int MultiPressureParseIndex = 5;

    /// <summary>
    /// Starts true; SetProgrammerMode sets it false and SetCustomerMode sets it back to true.
    /// </summary>
    bool isCustomerInterpreter = true;

    /// <summary>
    /// Gets the name of the serial port associated with the connection.
    /// </summary>
    public string PortName => port.PortName;

    public ConnectionPort ConnectionPort => port;

    /// <summary>
    /// One parsed pressure reply. Values not found in the reply stay NaN, and MultiChannelPressures
    /// stays empty for single-channel reads.
    /// </summary>
    public class PressureReadout
    {
        public float PressureReference { get; set; }

        public float Pressure { get; set; }

        public float Temperature { get; set; }

        public List<float> MultiChannelPressures { get; set; } = [];

        /// <summary>
        /// Argument order is pressure, reference, temperature, list, which differs from the
        /// property order; ReadPressure and ReadPressureAsync pass them in this order.
        /// </summary>
        public PressureReadout(float p, float pRef, float temperature, List<float> pList)
        {
            Pressure = p;
            Temperature = temperature;
            PressureReference = pRef;
            MultiChannelPressures = pList;
        }
    }

    /// <summary>
    /// Raised by StartReadLogFile right after the log command is written, with empty event args.
    /// </summary>
    public event EventHandler? evtWaiting;
    public void OpenPort()
    {
        port.Open();
    }

    public void ClosePort()
    {
        port.Close();
    }

    /// <summary>
    /// Create a formatted info string from an Atmos info.
    /// </summary>
    /// <param name="info">AtmosInfo object.</param>
    /// <returns>Formatted string.</returns>
    static public string MakeInfoString(AtmosInfo info)
    {
        var sb = new StringBuilder();

        // Text fields are trimmed before formatting, and MultiChannel prints as Yes or No; the
        // result has one line per field.
        sb.AppendLine($"Version: {info.Version.Trim()}");
        sb.AppendLine($"Date: {info.Date.Trim()}");
        sb.AppendLine($"Ser. No: {info.SerialNumber.Trim()}");
        sb.AppendLine($"Multi: {(info.MultiChannel ? "Yes" : "No")}");
        sb.AppendLine($"VRef: {info.VRef}");

        return sb.ToString();
    }

    public void Flush()
    {
        port.Flush();
    }

    public string FlushAndSearchResult(IEnumerable<string> stringsToSearch)
    {
        return port.FlushAndSearchResult(stringsToSearch);
    }

    /// <summary>
    /// Retrieves the latest Atmos results from the serial port as a list of strings.
    /// </summary>
    /// <returns>List of result strings read from the serial port. The list is empty if no data is available.</returns>
    public List<string> DisplayResults()
    {
        var results = new List<string>();

        // Sends the same "e" command as EndOfMeasurement, waits 400 ms, and then reads at most one
        // line, only if bytes have arrived by then. A reply that arrives later, or any further
        // lines, stay in the buffer for the next reader.
        port.Write("e");
        Thread.Sleep(400);

        if (port.BytesToRead > 0)
        {
            string line = port.ReadLine();
            if (!string.IsNullOrEmpty(line))
            {
                results.Add(line);
            }
        }

        return results;
    }

    public void SetPipetteVolume(int vol)
    {
        // Sends "v" followed by the integer volume, so 250 gives "v 250". The flush after the 400
        // ms wait drops the device's reply.
        port.Write($"v {vol}");
        Thread.Sleep(400);
        Flush();
    }

    public void SetCalibrationVolumeAndPipetteID(double calibVol, int pipetteVol, bool calibRef)
    {
        // The calibration volume is sent with one decimal and a dot separator whatever the system
        // culture, so 2.5 gives "y 2.5" and 100 gives "y 100.0".
        port.Write("y " + calibVol.ToString("F1", CultureInfo.InvariantCulture));
        Thread.Sleep(400);
        Flush();

        // calibRef selects the fixed reference ID; otherwise the ID is built from pipetteVol. The
        // reply to the ID command is discarded after a 2-second wait, the longest wait in this
        // method.
        if (calibRef)
        {
            port.Write("s 4361");
        }
        else
        {
            port.Write($"s UPX-P-{pipetteVol}");
        }

        Thread.Sleep(2000);
        Flush();
    }

    public void SetReferenceVolume(double refVolume)
    {
        // Uses the same "v" command as SetPipetteVolume but with three decimals, so 1.5 gives "v
        // 1.500". Unlike SetPipetteVolume, nothing is flushed afterwards, so any reply stays in
        // the input buffer for the next reader.
        string command = "v " + refVolume.ToString("0.000", CultureInfo.InvariantCulture);
        port.Write(command);
        Thread.Sleep(400);
    }

    public void SetVoi(int channel, int volume)
    {
        // Ends with CRLF, unlike the single-letter commands; channel 2 and volume 50 give "s 2
        // 50\r\n".
        string command = $"s {channel} {volume}\r\n";
        port.Write(command);
        Thread.Sleep(150);
    }

    public void SetDateTime(DateTime dt)
    {
        // Fields are day, month, year, weekday number (Sunday is 0, as DayOfWeek numbers it), hour
        // and minute. They are unpadded and joined by dashes, and seconds are not sent.
        const string dateTimeFormat = "d {0}-{1}-{2}-{3}-{4}-{5}\r\n";
        string command = string.Format(dateTimeFormat,
                                       dt.Day,
                                       dt.Month,
                                       dt.Year,
                                       (int)dt.DayOfWeek,
                                       dt.Hour,
                                       dt.Minute);
        port.Write(command);
        Thread.Sleep(1000);
    }

    /// <summary>
    /// Sets the serial number and revision information on the device.
    /// </summary>
    public void SetSerialNumber(AtmosRevision refChar, int serialNumber, int numChannels)
    {
        // Revisions D and E map to single letters; any other value, such as AT09 or unknown, is
        // written as its enum name.
        string revision = refChar switch
        {
            AtmosRevision.RevisionD => "D",
            AtmosRevision.RevisionE => "E",
            _ => refChar.ToString()
        };
        // The serial number is zero-padded to four digits, so RevisionD with 4 channels and serial
        // 12 gives "k D4-0012-UP/\r\n"; serials above 9999 print in full.
        string command = $"k {revision}{numChannels}-{serialNumber:0000}-UP/\r\n";
        port.Write(command);
        Thread.Sleep(1500);
    }

    /// <summary>
    /// Erases the device's memory, resetting it to its default state.
    /// </summary>
    public void EraseMemory()
    {
        port.Write("w");
        Thread.Sleep(1500);
    }

    public void ClearMemory()
    {
        // Identical to EraseMemory, including its 1.5-second wait.
        EraseMemory();
    }

    /// <summary>
    /// Skips measurement process by sending measurement skip signal.
    /// </summary>
    public void SkipMeasurement()
    {
        port.Write("z\r\n");
    }

    /// <summary>
    /// Signals the device to wait for further actions.
    /// </summary>
    public void EndOfMeasurement()
    {
        port.Write("e");
    }

    public void SendHandshake()
    {
        port.Write("@");
    }

    /// <summary>
    /// Discards incoming data from the Atmos up to and including the next newline.
    /// </summary>
    public void Atmos_Handshake()
    {
        // After a 200 ms pause, reads one character at a time and stops after the first newline or
        // as soon as the buffer is empty. If the line has not fully arrived, its remainder stays
        // for the next reader.
        Thread.Sleep(200);

        while (port.BytesToRead > 0)
        {
            char ch = port.ReadChar();
            if (ch == '\n')
            {
                break;
            }
        }
    }

    public void StartCalibrate()
    {
        port.Write("c");
    }

    public void StartReadLogFile()
    {
        port.Write("k");
        // Nothing is read here; subscribers to evtWaiting are notified right after the command is
        // written.
        evtWaiting?.Invoke(this, EventArgs.Empty);
    }

    public void SetValveOpen()
    {
        SetValveState(ValveState.Open);
    }

    public void SetValveClosed()
    {
        SetValveState(ValveState.Closed);
    }

    internal void SetValveState(ValveState valveState)
    {
        // Any value other than Open writes "x", the same command SetValveClosed sends.
        switch (valveState)
        {
            case ValveState.Open:
                port.Write("o");
                break;
            case ValveState.Closed:
                port.Write("x");
                break;
            default:

                port.Write("x");
                break;
        }
    }

    /// <summary>
    /// Waits for the handshake response from the Atmos device.
    /// </summary>
    /// <returns>Success/unachieved</returns>
    public Fin<string> WaitForCalibrationHandshake(string expectedHandshake)
    {
        if (port == null)
        {
            return Fin<string>.Fail("Serial port is not initialized.");
        }

        // The counter only advances on polls that find the buffer empty, each followed by 10 ms,
        // so the limit is about 1001 idle polls (roughly 10 s after the first 300 ms). Lines
        // without the expected text are consumed and skipped without advancing it. A ReadLine
        // timeout throws out of this method instead of returning Fail.
        Thread.Sleep(300);

        for (int i = 0; i <= 1000;)
        {
            if (port.BytesToRead > 0)
            {
                string line = port.ReadLine();
                if (line.Contains(expectedHandshake))
                {
                    return Fin<string>.Succ(line);
                }

                continue;
            }

            i++;
            Thread.Sleep(10);
        }

        return Fin<string>.Fail("Timeout waiting for: " + expectedHandshake);
    }

    public Fin<AtmosInfo> ReadInfo()
    {
        // Pauses and flushes before the request so that leftover output from earlier commands is
        // not parsed as part of the info reply.
        Thread.Sleep(100);
        port.Flush();
        Thread.Sleep(50);


        try
        {
            var readInfoResult = RequestInfo();

            // On success, whatever remains of the info block is flushed after 100 ms; on failure
            // the buffer is left as it is.
            readInfoResult.Match(
                _ =>
                {
                    Thread.Sleep(100);
                    port.Flush();
                },
                _ => { }
            );

            return readInfoResult;
        }
        catch (TimeoutException ex)
        {
            return Fin<AtmosInfo>.Fail("Timeout while reading and checking Atmos info: " + ex.Message);
        }
    }

    public Fin<bool> IsMultiChannelStatus()
    {
        // Expects a reply like "Multi 1". The line is split on whitespace and the second token
        // compared with 1, so "Multi 1" gives true and "Multi 0" or "Multi 2" gives false.
        port.Write("m\r\n");

        try
        {
            // A ReadLine timeout, or a first line without "Multi", both fall through to
            // Succ(false). Only a Multi line with a missing or non-integer count gives Fail.
            string readTimeoutLine = port.ReadLine();

            if (readTimeoutLine.Contains("Multi"))
            {
                string[] parts = readTimeoutLine.Split();

                if (parts.Length > 1)
                {
                    if (int.TryParse(parts[1], out int multiDevices))
                    {
                        return Fin<bool>.Succ(multiDevices == 1);
                    }
                    return Fin<bool>.Fail("Failed to parse device count.");
                }
                return Fin<bool>.Fail("Failed to parse multi response");
            }
        }
        catch (TimeoutException) { }
        return Fin<bool>.Succ(false);
    }

    /// <summary>
    /// Set work mode into engineering (programmer) mode.
    /// </summary>
    public void SetProgrammerMode()
    {
        // Switches the device to its programmer command set; SetCustomerMode switches back.
        // UpdateClock places the date command between these two calls.
        port.Write("p <PROGRAMMER_PASSWORD>\n");
        Thread.Sleep(100);
        isCustomerInterpreter = false;
    }

    /// <summary>
    /// Set work mode into customer interpreter.
    /// </summary>
    public void SetCustomerMode()
    {
        port.Write("^\r\n");
        Thread.Sleep(100);
        isCustomerInterpreter = true;
    }

    public void SendPressureReadoutCommand()
    {
        // Only writes the request; ReadPressure and ReadPressureAsync call this themselves and
        // then read the reply.
        port.Write("p");
    }

    public string ReadLine()
    {
        if (port != null)
        {
            return port.ReadLine();
        }

        return string.Empty;
    }

    /// <summary>
    /// Read from STD memory log - latest pressure data.
    /// </summary>
    public Fin<PressureReadout> ReadPressure(bool isMulti)
    {

        SendPressureReadoutCommand();
        Thread.Sleep(100);

        float pressureReference = float.NaN;
        float currentPressure = float.NaN;
        float currentTemperature = float.NaN;

        List<float> pList = [];

        string line = string.Empty;
        bool hasError = false;
        string errorMessage = string.Empty;
        // Reads lines until one trims to "---". "Pressure Reference" is tested before "Pressure"
        // because both share that prefix. In single-channel mode the reference line is ignored and
        // the reference comes from the Pressure line's third field. In multi mode both lines set
        // it, and the later line wins. The temperature test runs on every line independently.
        while (line.Trim() != "---")
        {
            try
            {
                line = port.ReadLine();

                if (line.StartsWith("Pressure Reference"))
                {
                    if (isMulti)
                    {
                        pressureReference = ParsePressureReferenceMulti(line);
                    }
                }
                else if (line.StartsWith("Pressure"))
                {
                    (currentPressure, pList) = ParsePressureLine(line, isMulti);

                    if (isMulti)
                    {
                        pressureReference = ParsePressureReferenceMulti(line);
                    }
                    else
                    {
                        pressureReference = ParsePressureReferenceSingle(line);
                    }
                }

                if (line.Trim().StartsWith("----Temperature"))
                {
                    currentTemperature = ParseTemperatureLine(line);
                }
            }
            catch (TimeoutException)
            {
                errorMessage = "Timeout while reading pressure data.";
                hasError = true;
                break;
            }
            catch (InvalidOperationException ex)
            {
                errorMessage = ex.Message;
                hasError = true;
                break;
            }
        }

        if (hasError)
        {
            return Fin<PressureReadout>.Fail(errorMessage);
        }

        // The readout converts implicitly into a successful Fin.
        return new PressureReadout(currentPressure, pressureReference, currentTemperature, pList);
    }

    public async Task<PressureReadout> ReadPressureAsync(bool isMulti, CancellationToken cancellationToken = default)
    {
        // Uses the same reading and parsing as ReadPressure, but every exception propagates,
        // including timeouts and the OperationCanceledException from the token. Cancellation is
        // checked before each line, but a ReadLine already in progress is not interrupted and
        // blocks until a line arrives or the port's read timeout elapses.
        SendPressureReadoutCommand();
        await Task.Delay(100, cancellationToken);

        float pressureReference = float.NaN;
        float currentPressure = float.NaN;
        float currentTemperature = float.NaN;

        List<float> pList = [];

        string line = string.Empty;

        while (line.Trim() != "---")
        {
            cancellationToken.ThrowIfCancellationRequested();

            line = port.ReadLine();

            if (line.StartsWith("Pressure Reference"))
            {
                if (isMulti)
                {
                    pressureReference = ParsePressureReferenceMulti(line);
                }
            }
            else if (line.StartsWith("Pressure"))
            {
                (currentPressure, pList) = ParsePressureLine(line, isMulti);

                if (isMulti)
                {
                    pressureReference = ParsePressureReferenceMulti(line);
                }
                else
                {
                    pressureReference = ParsePressureReferenceSingle(line);
                }
            }

            if (line.Trim().StartsWith("----Temperature"))
            {
                currentTemperature = ParseTemperatureLine(line);
            }

            // A 10 ms pause between lines, which also observes the token.
            await Task.Delay(10, cancellationToken);
        }

        return new PressureReadout(currentPressure, pressureReference, currentTemperature, pList);
    }

    Fin<AtmosInfo> RequestInfo()
    {
        bool isMulti = false;
        string version = string.Empty;
        string date = string.Empty;
        string serialNumber = string.Empty;
        string temperature = string.Empty;
        string vRefLine = string.Empty;

        bool nextDashLinEnds = false;


        try
        {
            port.Write("i");
            Thread.Sleep(100);

            string readTimeoutLine;
            // The first pass skips the preamble. It stops at the "Version Number" line, or at a
            // second line containing 21 dashes once one has been seen; lines before that are not
            // parsed.
            while (true)
            {
                readTimeoutLine = port.ReadLine();
                if (readTimeoutLine.Contains("---------------------") && nextDashLinEnds)
                {
                    break;
                }

                if (readTimeoutLine.Contains("---------------------"))
                {
                    nextDashLinEnds = true;
                }

                if (readTimeoutLine.Trim().Contains("Version Number"))
                {
                    break;
                }

                Thread.Sleep(10);
            }

            // The second pass feeds each line to GetInfo, starting with the line that ended the
            // first pass, until a line starting with 20 dashes. If the first pass ended on a
            // dashed line, this loop does not run and every field stays empty.
            while (!readTimeoutLine.StartsWith("--------------------"))
            {
                GetInfo(readTimeoutLine, ref isMulti, ref version, ref date, ref serialNumber, ref temperature, ref vRefLine, ref nextDashLinEnds);
                readTimeoutLine = port.ReadLine();

                Thread.Sleep(10);
            }
        }
        catch (TimeoutException)
        {
            return Fin<AtmosInfo>.Fail("Timeout while reading Atmos info.");
        }

        // Missing fields become "N/A", "Unknown" or NaN from the parsers, so a reply without them
        // still yields a record. Temperature is kept as the raw line.
        string ver = ParseVersion(version);
        string dateStr = ParseDate(date);
        string serial = ParseSerialNumber(serialNumber);
        double vRef = ParseVRef(vRefLine);

        var atmosInfo = new AtmosInfo(ver, dateStr, serial, isMulti, temperature, vRef);

        return Fin<AtmosInfo>.Succ(atmosInfo);
    }

    /// <summary>
    /// Searches the Atmos info response string for certain information tags.
    /// </summary>
    /// <param name="str">Info response string</param>
    static void GetInfo(string str, ref bool multi, ref string version, ref string date, ref string serialNumber, ref string temperature, ref string vRefLine, ref bool nextDashLinEnds)
    {
        // Each tag is tested independently, so one line can set several fields, and a later
        // matching line overwrites an earlier one. multi becomes true once any line contains
        // "Voi[2]" and is never reset here.
        if (str.Contains("Version Number"))
        {
            nextDashLinEnds = true;
            version = str;
        }

        if (str.Contains("Serial Number"))
        {
            serialNumber = str.Trim();
        }

        if (str.Contains("Date"))
        {
            nextDashLinEnds = true;
            date = str;
        }

        if (str.Contains("---Temperature"))
        {
            nextDashLinEnds = true;
            temperature = str;
        }

        if (str.Trim().StartsWith("VRef"))
        {
            vRefLine = str;
        }

        if (str.Contains("Voi[2]"))
        {
            multi = true;
        }
    }

    static string ParseSerialNumber(string serialNumber)
    {
        // Takes the third space-separated token, so "Serial Number: 0012" gives "0012". Fewer than
        // three tokens give "N/A", and tokens after the third are dropped.
        string[] parts = serialNumber.Split(' ', StringSplitOptions.RemoveEmptyEntries);

        if (parts.Length > 2)
        {
            if (parts[2].Trim().Length == 0)
            {
                serialNumber = "N/A";
            }
            else
            {
                serialNumber = parts[2];
            }
        }
        else
        {
            serialNumber = "N/A";
        }

        return serialNumber.Trim();
    }

    static string ParseDate(string date)
    {
        // Returns the third space-separated token and drops any later ones; fewer than three
        // tokens give "Unknown".
        string[] parts = date.Split(' ', StringSplitOptions.RemoveEmptyEntries);

        if (parts.Length > 2)
        {
            return parts[2];
        }

        return "Unknown";
    }

    static double ParseVRef(string vRefLine)
    {
        // Only the text before the first tab is used. Its third space-separated token is parsed
        // with invariant culture, so "VRef = 2.50\t..." gives 2.5. Empty or short lines, and
        // unparsable tokens, give NaN.
        string[] vRefParts = vRefLine.Split('\t', StringSplitOptions.RemoveEmptyEntries);
        if (vRefParts.Length == 0)
        {
            return double.NaN;
        }

        string[] parts = vRefParts[0].Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length <= 2)
        {
            return double.NaN;
        }

        if (double.TryParse(parts[2].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double vRef))
        {
            return vRef;
        }

        return double.NaN; // Default value if parsing fails
    }

    static string ParseVersion(string version)
    {
        // Joins the third and fourth tokens with a space, so "Version Number: 1.2 b" gives "1.2
        // b". With exactly three tokens only the third is returned; otherwise the result is "N/A".
        string[] parts = version.Split(' ', StringSplitOptions.RemoveEmptyEntries);

        if (parts.Length > 3)
        {
            return $"{parts[2]} {parts[3]}";
        }

        if (parts.Length > 2)
        {
            return parts[2];
        }

        return "N/A";
    }

    static (float, List<float>) ParsePressureLine(string line, bool isMulti)
    {
        float p;
        List<float> pList = [];
        // Splits on tabs. Single mode reads field 1, while multi mode reads field
        // MultiPressureParseIndex and also fills the list from every field after the label, using
        // NaN for unparsable fields. For example, "Pressure\t1\t2\t3\t4\t5" in multi mode gives 5
        // and [1,2,3,4,5].
        string[] parts = line.Split('\t');

        if (parts.Length > 1)
        {
            int index = isMulti ? MultiPressureParseIndex : 1;

            if (float.TryParse(parts[index].Trim(), CultureInfo.InvariantCulture, out float value))
            {
                p = value;
            }
            else
            {
                p = float.NaN; // Default to NaN if parsing fails
            }

            if (isMulti)
            {
                foreach (string s in parts.Skip(1))
                {
                    if (float.TryParse(s.Trim(), CultureInfo.InvariantCulture, out float pressure))
                    {
                        pList.Add(pressure);
                    }
                    else
                    {
                        pList.Add(float.NaN);
                    }
                }
            }
        }
        else
        {
            p = float.NaN; // Default if split did not produce expected parts
        }

        return (p, pList);
    }

    public static float ParsePressureReferenceMulti(string line)
    {
        // Reads field 1 of the tab-split line, the same field ParsePressureLine uses as the
        // single-channel pressure; a missing or unparsable field gives NaN.
        string[] parts = line.Split('\t');

        if (parts.Length > 1)
        {
            int index = 1;
            if (!float.TryParse(parts[index].Trim(), CultureInfo.InvariantCulture, out float value))
            {
                return float.NaN;
            }
            return value;
        }
        return float.NaN; // Default if split did not produce expected parts
    }

    public static float ParsePressureReferenceSingle(string line)
    {
        // Takes the third tab-separated field and then its third space-separated token, so
        // "Pressure\t1013.2\tRef = 1012.8" gives 1012.8. When present, that field must hold at
        // least three space-separated tokens.
        string[] parts = line.Split('\t');

        if (parts.Length > 1)
        {
            int index = 2;
            if (parts.Length <= index)
            {
                return float.NaN;
            }

            if (!float.TryParse(parts[index].Trim().Split(' ')[2], CultureInfo.InvariantCulture, out float value))
            {
                return float.NaN;
            }
            return value;
        }
        return float.NaN; // Default if split did not produce expected parts
    }

    public static float ParseTemperatureLine(string s)
    {
        string[] parts = s.Split('\t');

        // Accepts only lines whose first tab field starts with "----Temperature", so
        // "----Temperature\t23.5" gives 23.5; anything else gives NaN.
        if (parts.Length > 1 && parts[0].Trim().StartsWith("----Temperature"))
        {
            if (!float.TryParse(parts[1].Trim(), CultureInfo.InvariantCulture, out float temperature))
            {
                return float.NaN;
            }

            return temperature;
        }

        return float.NaN;
    }

    /// <summary>
    /// Synchronizes the system clock with the device.
    /// </summary>
    public void UpdateClock()
    {
        // The date command is sent while in programmer mode, and each flush drops the reply to the
        // preceding command so that it is not read as part of a later reply. The time sent is
        // local time from DateTime.Now.
        SetProgrammerMode();
        Thread.Sleep(300);
        Flush();
        SetDateTime(DateTime.Now);
        Flush();
        SetCustomerMode();
        Flush();
    }

    /// <summary>
    /// Temperature is the raw info line, and VRef is NaN when no VRef line was found or parsed.
    /// </summary>
    public record AtmosInfo(string Version, string Date, string SerialNumber, bool MultiChannel, string Temperature, double VRef);

    public enum AtmosRevision
    {
        unknown,
        RevisionD,
        RevisionE,
        AT09
    }

    internal enum ValveState
    {
        Open,
        Closed
    }
}
