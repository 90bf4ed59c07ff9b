using System;
using System.Collections.Generic;
using System.Threading;
using LanguageExt;
using System.Runtime.Versioning;

namespace DeviceComm
{
    internal static class PipetteCommands
    {
        /// <summary>
        /// Command to reset the pipette.
        /// </summary>
        public const string Reset = "{\"no\":0,\"data\":\"RESET\"}";

        /// <summary>
        /// Command to reboot the pipette.
        /// </summary>
        public const string Reboot = "{\"no\":0,\"data\":\"REBOOT\"}";

        /// <summary>
        /// Command to turn off the pipette.
        /// </summary>
        public const string CloseProd = "{\"no\":0,\"data\":\"CLOSE_PROD\"}";

        /// <summary>
        /// Command to get pipette identification.
        /// </summary>
        public const string GetID = "{\"no\":0,\"data\":\"GET_ID\"}";

        /// <summary>
        /// Command for the pipette to home.
        /// </summary>
        public const string Home = "{\"no\":0,\"data\":\"HOME\",\"gui_pre\":\"HOME\"}";

        /// <summary>
        /// Command to initialize the pipette.
        /// </summary>
        public const string RunInit = "{\"no\":0,\"data\":\"RUN_INIT\",\"gui_pre\":\"RUN_INIT\"}";

        /// <summary>
        /// Command to eject the tip.
        /// </summary>
        public const string TipEject = "{\"no\":0,\"data\":\"TIP_EJECT\",\"gui_pre\":\"TIP_EJEC\"}";

        /// <summary>
        /// Command to set serial number for the pipette.
        /// </summary>
        public const string SerialNumber = "{\"no\":0,\"data\":\"SET_SERIAL123456\"}";

        /// <summary>
        /// Simulates pressing the power button on the pipette.
        /// </summary>
        public const string Power = "{\"button\":\"TRIGGER_BUTTON_POWER\"}";

        /// <summary>
        /// Simulates pressing the eject button on the pipette.
        /// </summary>
        public const string BEject = "{\"button\":\"TRIGGER_BUTTON_TIPEJECT\"}";

        /// <summary>
        /// Command to enable verbose mode.
        /// </summary>
        public const string Verbose = "{\"no\":0,\"data\":\"VERBOSE 1\",\"gui_pre\":\"VERBOS\"}";

        /// <summary>
        /// Command to set the backlight for the pipette's screen.
        /// </summary>
        public const string Backlight = "{\"no\":0,\"data\":\"SET_BACKLIGHT 20\"}";

        /// <summary>
        /// Command to retrieve the battery level.
        /// </summary>
        public const string Battery = "{\"no\":0,\"data\":\"GET_BATTERY_LEVEL\"}";

        /// <summary>
        /// Command to clear the motor command queue.
        /// </summary>
        public const string ClearMotor = "{\"no\":0,\"data\":\"CLEAR_MOTOR_CMD_QUEUE\"}";

        /// <summary>
        /// Command to enable automatic motor control.
        /// </summary>
        public const string EnableMotor = "{\"no\":0,\"data\":\"ENABLE_MOTOR_CONTROL 1\"}";

        /// <summary>
        /// Command to set the serial number.
        /// </summary>
        public const string SetSerial = "{\"no\":0,\"data\":\"SET_SERIAL 44685989\"}";

        /// <summary>
        /// Command to enable Automatic mode.
        /// </summary>
        public const string Auto = "{\"no\":0,\"data\":\"AUTO 1\",\"gui\":\"AUTO\"}";

        /// <summary>
        /// Command to perform the blow-out action, clearing residue from the pipette.
        /// </summary>
        public const string Blow_out = "{\"no\":0,\"data\":\"BLOW_OUT 1 1 30\",\"gui_pre\":\"BLOW_OUT\"}";

        /// <summary>
        /// Keyed by calibration volume; the value is the second number sent in aspirate and
        /// dispense commands. A volume not listed here throws KeyNotFoundException before anything
        /// is sent.
        /// </summary>
        private static readonly Dictionary<int, int> AspirateDispenseParams = new()
        {
            { 1000, 9 },
            { 500, 7 },
            { 300, 7 },
            { 200, 7 },
            { 120, 7 },
            { 100, 7 },
            { 50, 7 },
            { 20, 7 }
        };

        /// <summary>
        /// Generates a command to aspirate the specified volume with a certain percentage.
        /// </summary>
        /// <param name="volume">The calibration volume for aspiration.</param>
        /// <param name="percentage">The percentage of the calibrated volume to aspirate.</param>
        /// <returns>A string representing the JSON-formatted aspirate command.</returns>
        public static string GetAspirateCommand(int volume, int percentage)
        {
            var p = AspirateDispenseParams[volume];
            // Integer division truncates, so 1000 at 33 percent gives 330, and 20 at 33 percent
            // gives 6 rather than 6.6.
            var v = volume * percentage / 100;
            return $"{{\"no\":0,\"data\":\"RUN_ASPIRATE {v} {p}\",\"gui_pre\":\"RUN_ASPIRATE\",\"position\":{{\"title\":\"Count\",\"value\":\"1\"}}}}";
        }

        /// <summary>
        /// Generates a command to dispense the specified volume.
        /// </summary>
        /// <param name="volume">The calibration volume for dispensing.</param>
        /// <param name="dispenseVolume">The volume to dispense.</param>
        /// <returns>A string representing the JSON-formatted dispense command.</returns>

        public static string GetDispenseCommand(int volume, int dispenseVolume)
        {
            // The lookup uses the first argument, so it must be one of the table's keys; the
            // second argument is sent unchanged as the dispense amount.
            var p = AspirateDispenseParams[volume];
            return $"{{\"no\":0,\"data\":\"RUN_DISPENSE {dispenseVolume} {p}\",\"gui_pre\":\"RUN_DISPENSE\",\"position\":{{\"title\":\"Count\",\"value\":\"1\"}}}}";
        }
    }

    /// <summary>
    /// Provides methods to control a pipette device via serial communication, including sending commands such as aspirate, dispense, and home.
    /// </summary>
    public class PipetteController
    {
        public readonly ConnectionPort port;
        private readonly string              fwEol;

        /// <summary>
        /// Initializes a new PipetteController with the given port.
        /// </summary>
        public PipetteController(ConnectionPort port, string fwEol = "\r\n")
        {
            this.port = port;
            // Appended to every command written; it must match the line ending the firmware
            // expects or the device will not see a complete command.
            this.fwEol = fwEol;
        }
        
        public string PortName => port?.PortName ?? "unknown";

        /// <summary>
        /// The steps run in this order and their results are ignored, so a failed step does not
        /// stop the ones after it. The final aspirate uses 100 percent of the given volume, which
        /// must be a key of the parameter table.
        /// </summary>
        public void Initialize(int volume)
        {
            DisplayInformation("Initializing pipette...");
            SendCommand( PipetteCommands.SetSerial);
            SendCommand( PipetteCommands.Home);
            SendCommand( PipetteCommands.EnableMotor);
            SendCommand( PipetteCommands.Auto);
            SendAspirate( volume, 100);
            DisplayInformation("Finished initializing pipette");
        }

        /// <summary>
        /// Sends a dispense command to the pipette.
        /// </summary>
        /// <param name="vCal">Calibration volume.</param>
        /// <param name="percentage">Volume value passed on to the dispense command.</param>
        /// <returns>Success or Fail with error message.</returns>
        public Fin<string> SendDispense(int vCal, int percentage)
        {
            // The first argument selects the parameter from the table and the second becomes the
            // dispensed amount.
            var command = PipetteCommands.GetDispenseCommand(vCal, percentage);
            
            return SendCommand(command);
        }

        /// <summary>
        /// Sends an aspirate command to the pipette.
        /// </summary>
        /// <param name="vCal">Calibration volume.</param>
        /// <param name="percentage">Percentage of the calibration volume to aspirate.</param>
        /// <returns>Success or Fail with error message.</returns>
        public Fin<string> SendAspirate(int vCal, int percentage)
        {
            var command = PipetteCommands.GetAspirateCommand(vCal, percentage);
            return SendCommand(command);
        }

        /// <summary>
        /// Sends a blow-out command to the pipette.
        /// </summary>
        public Fin<string> SendBlowOut()
        {
            return SendCommand(PipetteCommands.Blow_out);
        }

        /// <summary>
        /// Sends a home command to the pipette.
        /// </summary>
        public Fin<string> SendHome()
        {
            return SendCommand(PipetteCommands.Home);
        }

        /// <summary>
        /// Sends an auto command to the pipette.
        /// </summary>
        public Fin<string> SendAuto()
        {
            return SendCommand(PipetteCommands.Auto);
        }

        /// <summary>
        /// Sends a command to the pipette and checks for response.
        /// </summary>
        /// <param name="command">Command string to send.</param>
        /// <returns>Success or Fail with result message.</returns>
        public Fin<string> SendCommand(string command)
        {
            // If port is null, return an error
            if (port == null)
            {
                DisplayError("Pipette serial port is not initialized.");
                return Fin.Fail<string>("Pipette serial port is not initialized.");
            }

            try
            {
                // Write the command to the port; a failed write ends here with its own error
                port.Write(command + fwEol).ThrowIfFail();

                // Simple read loop until we find "END"
                var response = "";
                // Each line read replaces the previous one, so only a line that itself contains
                // "END" ends the wait. If the device never sends one, this loop only exits when
                // ReadLine throws, for example on a read timeout set on the port.
                while (!response.Contains("END"))
                {
                    response = port.ReadLine();
                    Thread.Sleep(1);
                }
            }
            catch (Exception ex)
            {
                DisplayError("Error sending command '" + command + "': " + ex.Message);
                return Fin.Fail<string>("Error sending command '" + command + "': " + ex.Message);
            }

            // Success carries an empty string; the lines read before "END" are not returned.
            return Fin.Succ("");
        }

        private void DisplayError(string msg)
        {
        }

        private void DisplayInformation(string msg)
        {
        }
    }
}
