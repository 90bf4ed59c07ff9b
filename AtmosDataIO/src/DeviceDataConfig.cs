namespace AtmosDataIO;

/// <summary>
/// Combination of channel mode and verbosity of the device data
/// </summary>
public enum DeviceDataConfig
{
    /// <summary>
    /// One value for each pairing of Multi and Verbosity in UserConfig.
    /// </summary>
    SingleStandard = 0,
    SingleExtended = 1,
    MultiStandard = 2,
    MultiExtended = 3,
}
