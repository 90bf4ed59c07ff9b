using System.Diagnostics;
using System.Management;
using Xunit;

namespace ReadAtmos.Tests;

/// <summary>
/// Plugs the stand-in devices in and out through stubs/plug.sh. They share /dev/ttyACM* and the
/// port registry, so every test that uses them is in this one collection and they run in turn.
/// </summary>
[CollectionDefinition("Devices", DisableParallelization = true)]
public class Devices
{
    public static readonly string Root = FindRoot(AppDomain.CurrentDomain.BaseDirectory);

    static string FindRoot(string dir) =>
        File.Exists(Path.Combine(dir, "ReadAtmos.sln")) ? dir : FindRoot(Path.GetDirectoryName(dir.TrimEnd('/'))!);

    public static string Sample(string name) => Path.Combine(Root, "stubs", "samples", name);

    /// <summary>
    /// Plugs a fresh Atmos (or pipette) in at /dev/ttyACM{n}; options as AtmosDevice.exe takes them.
    /// </summary>
    public static void Plug(string kind, int n, params string[] options) => PlugScript([kind, n.ToString(), .. options]);

    public static void Unplug(int n) => PlugScript(["unplug", n.ToString()]);

    /// <summary>
    /// The commands that the device at /dev/ttyACM{n} received, in order.
    /// </summary>
    public static string[] Received(int n) =>
        File.ReadAllLines(Path.Combine(ManagementObjectSearcher.RegistryFolder, $"ttyACM{n}.received"));

    static void PlugScript(string[] args)
    {
        var info = new ProcessStartInfo("bash", string.Join(" ", new[] { Path.Combine(Root, "stubs", "plug.sh") }.Concat(args).Select(a => $"'{a}'")))
        {
            UseShellExecute = false,
        };
        using var process = Process.Start(info)!;
        process.WaitForExit();
        Assert.Equal(0, process.ExitCode);
    }
}
