using DeviceComm;
using LanguageExt;
using Xunit;

namespace ReadAtmos.Tests;

[Collection("Devices")]
public class AtmosProtocolTests
{
    /// <summary>
    /// Plugs an Atmos in at /dev/ttyACM0 and connects to it by its port name.
    /// </summary>
    internal static AtmosProtocol Connect(params string[] options)
    {
        Devices.Plug("atmos", 0, options);
        var port = AtmosComm.Connect("/dev/ttyACM0").Match(p => p, e => throw new Exception(e.Message));
        return new AtmosProtocol(port);
    }

    static AtmosProtocol.AtmosInfo ReadInfo(AtmosProtocol atmos)
    {
        // The port is disposed when ReadInfo returns or throws.
        using var port = atmos.ConnectionPort;
        return atmos.ReadInfo().Match(i => i, e => throw new Exception(e.Message));
    }

    [Fact]
    public void InfoOfAnEightChannelAtmos()
    {
        var info = ReadInfo(Connect("--channels", "8", "--version", "2.4", "--serial", "E8-0007-UP", "--vref", "998.5", "--temperature", "23.1"));

        Assert.Equal(("2.4", "E8-0007-UP", true, 998.5), (info.Version.Trim(), info.SerialNumber, info.MultiChannel, info.VRef));
        Assert.Equal("---Temperature\t23.1", info.Temperature.Trim());
        Assert.Contains("Multi: Yes", AtmosProtocol.MakeInfoString(info));
    }

    [Fact]
    public void InfoWithMissingFieldsGivesTheirDefaults()
    {
        var info = ReadInfo(Connect("--serial", "", "--vref", ""));

        Assert.Equal(("N/A", false), (info.SerialNumber, info.MultiChannel));
        Assert.True(double.IsNaN(info.VRef));
    }
}
