using AtmosDataIO;
using System;

namespace AtmosDataIO;

/// <summary>
/// MH data factory set that returns a reader function for a specific type of file.
/// </summary>
static class MhFactory
{
    /// <summary>
    /// Create a data reader function for a specific type of file.
    /// </summary>
    /// <param name="multi">Single or multi channel mode</param>
    /// <param name="verbosity">Standard or extended data values</param>
    /// <param name="dataKind">Reading or calibration data</param>
    /// <returns>Data reader as a Func</returns>
    public static Func<string, UserConfig, IAtmosMeasurementRecord> Create(bool multi, DataVerbosity verbosity, DataKind dataKind)
    {
        // Only the cal and readAtmos kinds get a reader; any other DataKind value, including an
        // undefined cast, throws NotImplementedException.
        if (dataKind == DataKind.cal)
        {
            // The single or multi choice decides which column layout the returned parser expects.
            if (multi == false)
            {
                // Any verbosity other than standard, including an undefined enum value, falls
                // through to the extended parser.
                if (verbosity == DataVerbosity.standard)
                {
                    return DataParsers.ParseAtmosCalSingleStandard;
                }
                else
                {
                    return DataParsers.ParseAtmosCalSingleExtended;
                }
            }
            else
            {
                if (verbosity == DataVerbosity.standard)
                {
                    return DataParsers.ParseAtmosCalMultiStandard;
                }
                else
                {
                    return DataParsers.ParseAtmosCalMultiExtended;
                }
            }
        }
        else if (dataKind == DataKind.readAtmos)
        {
            if (multi == false)
            {
                if (verbosity == DataVerbosity.standard)
                {
                    return DataParsers.ParseReadAtmosSingleStandard;
                }
                else
                {
                    return DataParsers.ParseReadAtmosSingleExtended;
                }
            }
            else
            {
                if (verbosity == DataVerbosity.standard)
                {
                    return DataParsers.ParseReadAtmosMultiStandard;
                }
                else
                {
                    return DataParsers.ParseReadAtmosMultiExtended;
                }
            }
        }
        else
        {
            throw new NotImplementedException("Combination of DataKind, multi and verbosity not implemented.");
        }
    }
}
