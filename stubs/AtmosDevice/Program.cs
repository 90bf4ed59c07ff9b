// Stand-in for the Atmos device or, with --pipette, the electronic pipette: not the device, only
// what its callers read from it. It reads commands on standard input and answers on standard
// output; stubs/plug.sh joins it to a serial port. The Atmos's identity and stored log come from
// its options; each command received is appended to the --record file.
//   AtmosDevice.exe [--log FILE] [--serial S] [--channels 1|8] [--vref V] [--version V]
//                   [--temperature T] [--pressure P] [--pressure-ref P] [--record FILE]
//   AtmosDevice.exe --pipette [--record FILE]
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace AtmosDevice;

static class Program
{
    static readonly Stream output = Console.OpenStandardOutput();
    static readonly Dictionary<string, string> options = [];
    static readonly StringBuilder pending = new();
    static DateTime lastInput = DateTime.Now;
    static bool inputEnded;

    static string Option(string name, string fallback) => options.TryGetValue(name, out var value) ? value : fallback;

    static int Main(string[] args)
    {
        for (int i = 0; i < args.Length; i++)
        {
            bool hasValue = i + 1 < args.Length && !args[i + 1].StartsWith("--");
            options[args[i].TrimStart('-')] = hasValue ? args[++i] : "";
        }
        var reader = new Thread(ReadInput) { IsBackground = true };
        reader.Start();
        Action<string> receive = options.ContainsKey("pipette") ? new Pipette().Receive : new Atmos().Receive;
        while (NextChunk() is { } chunk)
        {
            receive(chunk);
        }
        return 0;
    }

    static void ReadInput()
    {
        var input = Console.OpenStandardInput();
        var buffer = new byte[4096];
        int n;
        while ((n = input.Read(buffer, 0, buffer.Length)) > 0)
        {
            lock (pending)
            {
                pending.Append(Encoding.ASCII.GetString(buffer, 0, n));
                lastInput = DateTime.Now;
            }
        }
        lock (pending)
        {
            inputEnded = true;
        }
    }

    /// <summary>
    /// The next input after a pause of 60 ms: the Atmos's commands have no terminator, and its
    /// callers pause after each. Null once the input has ended.
    /// </summary>
    static string? NextChunk()
    {
        while (true)
        {
            lock (pending)
            {
                if (pending.Length > 0 && (inputEnded || DateTime.Now - lastInput > TimeSpan.FromMilliseconds(60)))
                {
                    var chunk = pending.ToString();
                    pending.Clear();
                    return chunk;
                }
                if (inputEnded)
                {
                    return null;
                }
            }
            Thread.Sleep(10);
        }
    }

    public static void Record(string command)
    {
        if (options.TryGetValue("record", out var file))
        {
            File.AppendAllText(file, command + "\n");
        }
    }

    public static void Send(params string[] lines)
    {
        var bytes = Encoding.ASCII.GetBytes(string.Concat(lines.Select(line => line + "\r\n")));
        output.Write(bytes, 0, bytes.Length);
        output.Flush();
    }

    sealed class Pipette
    {
        string line = "";

        /// <summary>
        /// One JSON command a line; each is answered with its action and END.
        /// </summary>
        public void Receive(string chunk)
        {
            line += chunk;
            int end;
            while ((end = line.IndexOf('\n')) >= 0)
            {
                string command = line.Substring(0, end).Trim();
                line = line.Substring(end + 1);
                if (command.Length == 0) continue;
                Record(command);
                var action = Regex.Match(command, "\"(?:data|button)\":\"([^\"]*)\"");
                Send($"{(action.Success ? action.Groups[1].Value : "UNKNOWN")} END");
            }
        }
    }

    sealed class Atmos
    {
        readonly List<string> log;
        readonly bool multi = Option("channels", "1") == "8";
        readonly int[] voi = new int[8];
        string serialNumber = Option("serial", "E1-0001-UP");
        string vRef = Option("vref", "1000.0");
        TimeSpan clockOffset = TimeSpan.Zero;
        bool programmerMode;

        public Atmos()
        {
            log = options.TryGetValue("log", out var file) ? [.. File.ReadAllLines(file)] : [];
            Send("Atmos " + Option("version", "1.0"), "End Setup");
        }

        /// <summary>
        /// Single-letter commands follow each other directly; a letter followed by a space takes
        /// the rest of the line as its argument. '@' acknowledges a log line and is dropped.
        /// </summary>
        public void Receive(string chunk)
        {
            int i = 0;
            while (i < chunk.Length)
            {
                char letter = chunk[i++];
                if (letter is '@' or '\r' or '\n' or ' ') continue;
                string argument = "";
                if (i < chunk.Length && chunk[i] == ' ')
                {
                    int end = chunk.IndexOf('\n', i);
                    if (end < 0) end = chunk.Length;
                    argument = chunk.Substring(i + 1, end - i - 1).Trim();
                    i = end;
                }
                Record(argument.Length > 0 ? $"{letter} {argument}" : letter.ToString());
                Execute(letter, argument);
            }
        }

        void Execute(char letter, string argument)
        {
            switch (letter, argument.Length > 0)
            {
                case ('i', false):
                    SendInfo();
                    break;
                case ('k', false):
                    Send([.. log, "End Data", ""]);
                    break;
                case ('k', true):
                    serialNumber = argument.TrimEnd('/');
                    break;
                case ('w', false):
                    log.Clear();
                    break;
                case ('m', false):
                    Send($"Multi {(multi ? 1 : 0)}");
                    break;
                case ('e', false):
                    Send("Result: " + (log.LastOrDefault(IsDataLine) ?? "none"));
                    break;
                case ('c', false):
                    Send("Calibration done");
                    break;
                case ('p', false):
                    SendPressure();
                    break;
                case ('p', true):
                    programmerMode = true;
                    break;
                case ('^', false):
                    programmerMode = false;
                    break;
                case ('d', true):
                    SetClock(argument);
                    break;
                case ('v', true) when programmerMode:
                    vRef = argument;
                    break;
                case ('s', true):
                    var parts = argument.Split(' ');
                    if (parts.Length == 2 && int.TryParse(parts[0], out int channel) && channel is >= 1 and <= 8)
                    {
                        voi[channel - 1] = int.Parse(parts[1]);
                    }
                    break;
            }
        }

        static bool IsDataLine(string line) => line.Split('\t').Length >= 17 && !line.StartsWith("PipetteID");

        void SetClock(string argument)
        {
            var f = argument.Split('-').Select(int.Parse).ToArray();
            clockOffset = new DateTime(f[2], f[1], f[0], f[4], f[5], 0) - DateTime.Now;
        }

        void SendInfo()
        {
            var inv = CultureInfo.InvariantCulture;
            var lines = new List<string>
            {
                new('-', 21),
                "Atmos",
                "Version Number: " + Option("version", "1.0"),
                "Date = " + (DateTime.Now + clockOffset).ToString("dd.MM.yyyy", inv),
                "Serial Number: " + serialNumber,
                "---Temperature\t" + Option("temperature", "22.5"),
                "VRef = " + vRef,
            };
            if (multi)
            {
                lines.Add(string.Join("\t", voi.Select((v, i) => $"Voi[{i + 1}] = {v}")));
            }
            lines.Add(new string('-', 20));
            Send([.. lines]);
        }

        void SendPressure()
        {
            string pressure = Option("pressure", "1013.2");
            string reference = Option("pressure-ref", "1000.5");
            Send(multi
                    ? "Pressure\t" + reference + string.Concat(Enumerable.Repeat("\t" + pressure, 8))
                    : $"Pressure\t{pressure}\tRef = {reference}",
                "----Temperature\t" + Option("temperature", "22.5"),
                "---");
        }
    }
}
