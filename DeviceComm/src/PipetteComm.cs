using System;
using LanguageExt;
using System.Runtime.Versioning;

namespace DeviceComm
{
    public class PipetteComm
    {
        /// <summary>
        /// Try to connect at the Pipette Port
        /// </summary>
        /// <returns>The connected port if it succeeded, otherwise a failure with the reason</returns>
        [SupportedOSPlatform("windows")]
        public static Fin<ConnectionPort> ConnectPipette()
        {
            // An empty name means no serial port reported the pipette's vendor and product IDs, so
            // nothing is opened.
            string portName = PortLister.GetPipettePortName();
            if (string.IsNullOrEmpty(portName))
            {
                return Fin.Fail<ConnectionPort>("No Pipette port found.");
            }

            var port = new ConnectionPort(portName);
            return port.Connect()
                .Match(
                    _ =>
                    {
                        try
                        {
                            return Fin.Succ(port);
                        }
                        catch (Exception ex)
                        {
                            // Only the connect failure branch needs this; the port is closed here
                            // so a half-initialised handle is not left open.
                            port.Close();
                            return Fin.Fail<ConnectionPort>("Failed to initialize pipette: " + ex.Message);
                        }
                    },
                    ex =>
                    {
                        // Ensure port is closed if something failed during connect
                        port.Close();
                        return Fin.Fail<ConnectionPort>("Failed to connect: " + ex.Message);
                    }
                );
        }
    }
}
