/*
 * Checks how PortInfo reads vendor and product IDs from a PNP device ID, and that PortLister and
 * AtmosComm find the Atmos only by its USB IDs among ports written as ".port" files into
 * ManagementObjectSearcher.RegistryFolder.
 */
using System.Management;
using DeviceComm;
using Xunit;

namespace ReadAtmos.Tests;

public class PortInfoTests
{
    [Fact]
    public void OnlyAUsbDeviceIdGivesVendorAndProduct()
    {
        // The IDs come from the VID_ and PID_ fields, and ToString adds them after the port name.
        var usb = new PortInfo(@"USB\VID_303A&PID_1001\5&1234", "Atmos", "COM3", "");
        Assert.Equal(("303A", "1001"), (usb.ID.VendorId, usb.ID.ProductId));
        Assert.Equal("COM3 (303A, 1001)", usb.ToString());

        // Empty VID and PID fields yield empty strings.
        var bare = new PortInfo(@"USB\VID_&PID_\1", "", "COM4", "");
        Assert.Equal(("", ""), (bare.ID.VendorId, bare.ID.ProductId));

        // A non-USB ID with "+" separators yields no IDs, even though it carries the same numbers.
        var other = new PortInfo(@"FTDIBUS\VID_303A+PID_1001+A1\0000", "", "COM5", "");
        Assert.Equal(("", ""), (other.ID.VendorId, other.ID.ProductId));
        Assert.NotEqual(new PortIdentifier { VendorId = "303A", ProductId = "1001" }, other.ID);
    }
}

[Collection("Devices")]
public class PortListerTests
{
    [Fact]
    public void TheAtmosIsFoundOnlyByItsUsbIds()
    {
        var foreign = Path.Combine(ManagementObjectSearcher.RegistryFolder, "ttyS9.port");
        // Another product of the Atmos's vendor, listed before it.
        var sibling = Path.Combine(ManagementObjectSearcher.RegistryFolder, "ttyA.port");
        Devices.Unplug(0);
        Devices.Plug("pipette", 1);
        File.WriteAllText(foreign, "Caption=COM9\nDeviceID=/dev/ttyS9\nPNPDeviceID=FTDIBUS\\VID_303A+PID_1001+A1\\0000\nDescription=\n");
        try
        {
            // An empty name means that no port matched.
            Assert.Equal("", PortLister.GetAtmosPortName());
            Assert.Equal("/dev/ttyACM1", PortLister.GetPipettePortName());
            Assert.Equal(["/dev/ttyACM1", "/dev/ttyS9"], PortLister.GetAllPorts().Select(p => p.PortName));
            Assert.True(AtmosComm.Connect().IsFail);

            Devices.Plug("atmos", 0);
            File.WriteAllText(sibling, "Caption=COM2\nDeviceID=/dev/ttyA\nPNPDeviceID=USB\\VID_303A&PID_1002\\1\nDescription=\n");
            // The sibling's product ID of 1002 does not match, so the Atmos port is still chosen.
            Assert.Equal("/dev/ttyACM0", AtmosComm.GetPortName());
        }
        finally
        {
            File.Delete(sibling);
            File.Delete(foreign);
            Devices.Unplug(1);
        }
    }
}
