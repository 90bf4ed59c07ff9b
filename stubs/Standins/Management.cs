// Stand-in for System.Management (WMI), whose queries Mono cannot answer. A Win32_SerialPort query
// lists the serial ports that the stand-in devices registered when they were plugged in
// (stubs/plug.sh): one file "<port>.port" per port in the folder named by WIN32_SERIALPORT_DIR
// (default: <temp>/win32-serialport), holding "Name=value" lines for Caption, DeviceID,
// PNPDeviceID and Description. Any other class, or a missing folder, gives an empty list. The
// objects hold nothing to release: Dispose does nothing.
namespace System.Management;

public class SelectQuery(string className)
{
    public string ClassName { get; } = className;
}

public class ManagementObject(IReadOnlyDictionary<string, string> properties) : IDisposable
{
    public object? GetPropertyValue(string propertyName) =>
        properties.TryGetValue(propertyName, out var value) ? value : null;

    public void Dispose() { }
}

public class ManagementObjectCollection(List<ManagementObject> objects) : IEnumerable<ManagementObject>, IDisposable
{
    public IEnumerator<ManagementObject> GetEnumerator() => objects.GetEnumerator();

    Collections.IEnumerator Collections.IEnumerable.GetEnumerator() => GetEnumerator();

    public void Dispose() { }
}

public class ManagementObjectSearcher(SelectQuery query) : IDisposable
{
    public static string RegistryFolder =>
        Environment.GetEnvironmentVariable("WIN32_SERIALPORT_DIR") is { Length: > 0 } folder
            ? folder
            : Path.Combine(Path.GetTempPath(), "win32-serialport");

    public ManagementObjectCollection Get()
    {
        if (query.ClassName != "Win32_SerialPort" || !Directory.Exists(RegistryFolder))
        {
            return new([]);
        }

        return new(Directory.GetFiles(RegistryFolder, "*.port")
            .OrderBy(file => file, StringComparer.Ordinal)
            .Select(file => new ManagementObject(File.ReadAllLines(file)
                .Select(line => line.Split(['='], 2))
                .Where(parts => parts.Length == 2)
                .ToDictionary(parts => parts[0].Trim(), parts => parts[1].Trim())))
            .ToList());
    }

    public void Dispose() { }
}
