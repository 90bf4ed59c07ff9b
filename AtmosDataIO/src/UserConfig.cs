using DeviceComm;
using static DeviceComm.AtmosProtocol;

namespace AtmosDataIO;

/// <summary>
/// User configution values that are used in reading the DVS file
/// </summary>
public class UserConfig
{
    /// <summary>
    /// Multi mode always reports this fixed channel count, and it sets how many dV columns
    /// ParseDVxAndPx reads.
    /// </summary>
    private const int NUM_CHANNELS_MULTI = 8;

    /// <summary>
    /// Is the pipette single or multi mode
    /// </summary>
    public bool Multi { get; set; }

    /// <summary>
    /// Has the read operation cleared the ATMOS memory
    /// </summary>
    public bool ClearMemory { get; set; }
    /// <summary>
    /// Revision marking of the ATMOS unit
    /// </summary>
    public AtmosRevision RefChar { get; set; } = AtmosRevision.AT09;

    public bool NewEntry { get; set; }

    public DataVerbosity Verbosity { get; set; } = DataVerbosity.standard;

    /// <summary>
    /// Derived only from Multi and Verbosity; any verbosity other than extended maps to a Standard
    /// value.
    /// </summary>
    public DeviceDataConfig DeviceDataConfig { 
        get
        {
            if (this.Multi && Verbosity == DataVerbosity.extended)
            {
                return DeviceDataConfig.MultiExtended;
            }
            else if (this.Multi && Verbosity == DataVerbosity.standard)
            {
                return DeviceDataConfig.MultiStandard;
            }
            else if (this.Multi == false && Verbosity == DataVerbosity.extended)
            {
                return DeviceDataConfig.SingleExtended;
            }
            else
            {
                return DeviceDataConfig.SingleStandard;
            }
        }
    }

    /// <summary>
    /// Single mode always reports one channel.
    /// </summary>
    public int NumberOfChannels
    {
        get  
        {
            if (this.Multi)
            {
                return NUM_CHANNELS_MULTI;
            }
            else
            {
                return 1 ;
            }
        }
    }
}
