/*
 * Finds serial ports through a WMI query of Win32_SerialPort and identifies each one by the USB
 * vendor and product IDs parsed from its PNP device ID. PortInfo parses those IDs when it is
 * constructed. PortLister builds a PortInfo for every query result and then either returns the
 * name of the first port whose ID matches a requested identifier, or collects all of them. A
 * lookup with no match returns an empty string, which ConnectPipette checks for before opening a
 * port.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Management;
using System.Runtime.Versioning;

namespace DeviceComm
{
    public class PortInfo
    {
        public string PnpDeviceId { get; }
        public PortIdentifier ID { get; }
        public string Caption { get; }
        public string PortName { get; }
        public string Description { get; set; }

        public PortInfo(string pnpDeviceId, string caption, string deviceId, string desc)
        {
            PnpDeviceId = pnpDeviceId;
            // The identifier is derived once, at construction, so matching never re-parses the PNP
            // ID; a PNP ID that doesn't parse leaves both parts empty.
            var (vendorId, productId) = GetVendorAndProductId(pnpDeviceId);
            ID = new PortIdentifier {VendorId = vendorId, ProductId = productId};
            Caption = caption;
            PortName = deviceId;
            Description = desc;
        }

        public override string ToString()
        {
            return $"{PortName} ({ID.VendorId}, {ID.ProductId})";
        }

        public string ToVerboseString()
        {
            return $"Device: {PortName}, Name: {Caption}, ID: ({ID.VendorId}, {ID.ProductId})";
        }

        private static readonly char[] DeviceIdSeparator = { '\\', '&' };

        private static (string vendorId, string productId) GetVendorAndProductId(string pnpDeviceId)
        {
            // Example: "USB\VID_24BC&PID_2202\X" splits on backslash and ampersand into
            // ["USB","VID_24BC","PID_2202","X"], so fields 1 and 2 carry the IDs, and dropping
            // their four-character prefixes gives "24BC" and "2202".
            var fields = pnpDeviceId.Split(DeviceIdSeparator, StringSplitOptions.RemoveEmptyEntries);
            // With fewer than three fields, or without both prefixes in those positions, the ID is
            // not in this form and both parts come back empty.
            if (fields.Length >= 3 && fields[1].StartsWith("VID_") && fields[2].StartsWith("PID_"))
            {
                // A field holding only the "VID_" prefix yields an empty ID instead of a slicing
                // error.
                var vendorId = fields[1].Length > 4 ? fields[1][4..] : "";
                var productId = fields[2].Length > 4 ? fields[2][4..] : "";
                return (vendorId, productId);
            }
            return ("", "");
        }
    }

    public class PortLister
    {
        static public string[] GetAvailablePorts()
        {
            return SerialPort.GetPortNames();
        }
        
        [SupportedOSPlatform("windows")]
        static public string GetAtmosPortName()
        {
            return GetPortName(new PortIdentifier { VendorId = "303A", ProductId = "1001" });
        }

        [SupportedOSPlatform("windows")]
        static public string GetPipettePortName()
        {
            return GetPortName(new PortIdentifier { VendorId = "24BC", ProductId = "2202" });
        }
        
        [SupportedOSPlatform("windows")]
        static public string GetPortName(PortIdentifier portID)
        {
            // The using declarations dispose the searcher and result collection on every exit,
            // including the early return on a match.
            using var searcher = new ManagementObjectSearcher(new SelectQuery("Win32_SerialPort"));
            using var results = searcher.Get();
            foreach (var queryObj in results)
            {
                var caption = queryObj.GetPropertyValue("Caption")?.ToString() ?? string.Empty;
                var deviceId = queryObj.GetPropertyValue("DeviceID")?.ToString() ?? string.Empty;
                var pnpDeviceId = queryObj.GetPropertyValue("PNPDeviceID")?.ToString() ?? string.Empty;
                var desc = queryObj.GetPropertyValue("Description")?.ToString() ?? string.Empty;
                // Properties are copied into strings first, so each result object can be disposed
                // before PortInfo is built.
                queryObj.Dispose();
                var portInfo = new PortInfo(pnpDeviceId, caption, deviceId, desc);

                // The first matching result wins; later ports with the same identifier are never
                // examined.
                if (portInfo.ID == portID)
                {
                    return portInfo.PortName;
                }
            }
            return string.Empty;
        }

        [SupportedOSPlatform("windows")]
        static public List<PortInfo> GetAllPorts()
        {
            using var searcher = new ManagementObjectSearcher(new SelectQuery("Win32_SerialPort"));
            using var results = searcher.Get();
            var list    = new List<PortInfo>();
            // Unlike GetPortName, every result is kept, even those whose IDs parsed as empty.
            foreach (ManagementObject queryObj in results)
            {
                var pnpDeviceId = queryObj.GetPropertyValue("PNPDeviceID")?.ToString() ?? string.Empty;
                var caption     = queryObj.GetPropertyValue("Caption")?.ToString() ?? string.Empty;
                var deviceId    = queryObj.GetPropertyValue("DeviceID")?.ToString() ?? string.Empty;
                var desc        = queryObj.GetPropertyValue("Description")?.ToString() ?? string.Empty;
                queryObj.Dispose();
                var portInfo    = new PortInfo(pnpDeviceId, caption, deviceId, desc);
                list.Add(portInfo);
            }
            return list;
        }
    }
}
