namespace AtmosDataIO;

/// <summary>
/// Amount of values stored per data point
/// </summary>
public enum DataVerbosity
{
    /// <summary>
    /// Only standard is tested explicitly elsewhere; any other value is treated as extended.
    /// </summary>
    standard = 0,
    extended = 1,
}
