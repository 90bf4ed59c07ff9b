using System.Runtime.Versioning;
using LanguageExt;

namespace DeviceComm;

public class AtmosComm
{
    /// <summary>
    /// Establishes a connection to an Atmos device on the system, verifying the connection and returning the
    /// initialized connection port.
    /// </summary>
    /// <returns>A Fin containing the successfully connected ConnectionPort if successful, or failure with an error
    /// message if connection cannot be established.</returns>
    [SupportedOSPlatform("windows")]
    public static Fin<ConnectionPort> Connect()
    {
        string portName = PortLister.GetAtmosPortName();
        return GetConnectionPort(portName);
    }

    /// <summary>
    /// Establishes a connection to an Atmos device on the specified port.
    /// </summary>
    /// <param name="portName">The name of the serial port to connect to the Atmos device.</param>
    /// <returns>A result containing the port if successful; otherwise, an error if no Atmos port is found or if the
    /// connection attempt fails.</returns>
    [SupportedOSPlatform("windows")]
    public static Fin<ConnectionPort> Connect(string portName)
    {
        return GetConnectionPort(portName);
    }

    /// <summary>
    /// Establishes a connection to the specified port and validates the connection as an Atmos device.
    /// </summary>
    [SupportedOSPlatform("windows")]
    private static Fin<ConnectionPort> GetConnectionPort(string portName)
    {
        // An empty name is the signal from the port lookup that no Atmos device was found, so no
        // serial port is constructed for it.
        if (string.IsNullOrEmpty(portName))
        {
            return Fin<ConnectionPort>.Fail("No Atmos port found.");
        }

        var port = new ConnectionPort(portName);

        // The same port object is returned on success; on failure it is not closed or disposed
        // here.
        return port.Connect().Match<Fin<ConnectionPort>>(
            _ => Fin<ConnectionPort>.Succ(port), fail => Fin<ConnectionPort>.Fail($"Failed to connect to Atmos: {fail.Message}")
        );
    }

    [SupportedOSPlatform("windows")]
    public static string GetPortName()
    {
        return PortLister.GetAtmosPortName();
    }

    public static void Disconnect(ConnectionPort port)
    {
        port.Close();
    }
}
