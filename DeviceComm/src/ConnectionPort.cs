/*
 * Wraps a SerialPort so that reads and writes go through one lock, and opens the device with fixed
 * settings. Connect replaces the SerialPort made by the constructor with a configured one (115200
 * baud, 8 data bits, no parity, one stop bit, 8-second timeouts). It then opens the port and
 * drains startup output through the "End Setup" line. Open works on whichever SerialPort is held
 * at that moment, so its settings depend on whether Connect has run. Write reports failures as Fin
 * values, while ReadLine and ReadChar let SerialPort exceptions propagate.
 */
using System.IO.Ports;
using LanguageExt;

namespace DeviceComm;

public class ConnectionPort(string portName) : IDisposable
{
    SerialPort? port = new(portName);
    readonly object _portLock = new object();
    const int READ_TIMEOUT = 8000; // 8 seconds
    const int WRITE_TIMEOUT = 8000; // 8 seconds

    public string PortName { get; } = portName;

    /// <summary>
    /// Read without taking the lock.
    /// </summary>
    public int BytesToRead => port!.BytesToRead;

    public void Open()
    {
        port!.Open();
    }

    public void Close()
    {
        port!.Close();
    }

    public void Dispose()
    {
        if (port != null)
        {
            if (port.IsOpen)
            {
                port.Close();
            }

            port.Dispose();
        }

        GC.SuppressFinalize(this);
    }

    public Fin<string> Connect()
    {
        // Fails early only when the system has no serial ports at all. An unknown PortName
        // surfaces when Open throws, and any exception in this method becomes a Fail carrying its
        // message.
        if (SerialPort.GetPortNames().Length == 0)
        {
            return Fin<string>.Fail("No serial ports found.");
        }

        try
        {
            // Initialize the serial port
            port = new SerialPort(PortName)
            {
                BaudRate = 115200,
                Parity = Parity.None,
                DataBits = 8,
                StopBits = StopBits.One,
                Handshake = Handshake.None,
                ReadTimeout = READ_TIMEOUT,
                WriteTimeout = WRITE_TIMEOUT
            };

            port.Open();
            // Waits 3 s after opening, then reads lines until one contains "End Setup" or the
            // buffer is empty. A partial line makes ReadLine block up to READ_TIMEOUT and then
            // fail the connect.
            Thread.Sleep(3000);

            while (port.BytesToRead > 0)
            {
                string line = port.ReadLine();
                if (line.Contains("End Setup"))
                {
                    break;
                }
            }

            return Fin<string>.Succ("");
        }
        catch (Exception ex)
        {
            return Fin<string>.Fail(ex.Message);
        }
    }

    public void Flush()
    {
        if (port != null)
        {
            lock (_portLock)
            {
                // Discards one character at a time under the lock until no bytes remain, so bytes
                // that arrive during the drain are dropped as well.
                while (port.BytesToRead > 0)
                {
                    port.ReadChar();
                }
            }
        }
    }

    public string FlushAndSearchResult(IEnumerable<string> stringsToSearch)
    {
        string res = string.Empty;
        if (port != null)
        {
            var sb = new System.Text.StringBuilder();
            lock (_portLock)
            {
                while (port.BytesToRead > 0)
                {
                    char c = (char)port.ReadChar();
                    sb.Append(c);
                }
            }

            // For each search string in order, adds the first buffered CRLF-separated line
            // containing it, joining matches with CRLF. A search string with no match adds
            // nothing, and one line can be added twice. Searching "OK" then "ERR" in "a OK\r\nb
            // ERR\r\n" gives "a OK\r\nb ERR".
            foreach (string s in stringsToSearch)
            {
                string[] lines = sb.ToString().Split("\r\n", StringSplitOptions.RemoveEmptyEntries);
                foreach (string line in lines)
                {
                    if (line.Contains(s))
                    {
                        if (res != string.Empty)
                        {
                            res += "\r\n";
                        }
                        res += line;
                        break;
                    }
                }
            }
        }

        return res;
    }

    public string ReadLine()
    {
        // The lock is held while ReadLine blocks, so other reads and writes on this instance wait
        // until a line arrives or the read timeout elapses.
        lock (_portLock)
        {
            if (port == null)
            {
                return string.Empty;
            }
            return port.ReadLine();
        }
    }

    public Fin<string> Write(string cmd)
    {
        // A missing or closed port gives a Fail here instead of an exception.
        if (port == null || !port.IsOpen)
        {
            return Fin<string>.Fail("Serial port is not open.");
        }

        try
        {
            lock (_portLock)
            {
                port.Write(cmd);
            }

            return Fin<string>.Succ("");
        }
        catch (Exception ex)
        {
            return Fin<string>.Fail(ex.Message);
        }
    }

    /// <summary>
    /// Reads all available data from the serial port's input buffer, but only returns what is available, 
    /// then stops.
    /// </summary>
    /// <returns>Reads all available data from the port's buffer.</returns>
    internal string ReadExisting()
    {
        lock (_portLock)
        {
            return port!.ReadExisting();
        }
    }

    /// <summary>
    /// Reads and returns the next available character from the serial port buffer.
    /// </summary>
    /// <returns>The next available character read from the port.</returns>
    internal char ReadChar()
    {
        lock (_portLock)
        {
            return (char)port!.ReadChar();
        }
    }

    /// <summary>
    /// Remove data from the reception buffer.
    /// </summary>
    internal void DiscardAll()
    {
        lock (_portLock)
        {
            port!.DiscardInBuffer();
        }
    }
}
