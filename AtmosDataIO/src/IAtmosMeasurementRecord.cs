/*
 * Declares the members an Atmos measurement record exposes, and picks the parser that turns a
 * string into such a record. GetParseFunc branches first on the data kind, and then
 * GetParseFuncAtmosCal or GetParseFuncReadAtmos branches on the device configuration. A caller
 * therefore gets one of eight DataParsers methods, and any value outside those cases throws
 * ArgumentException.
 */
using System;
using System.Linq;
using System.Runtime.ConstrainedExecution;

namespace AtmosDataIO
{
    /// <summary>
    /// Represents a generic measurement from an Atmos device
    /// </summary>
    public interface IAtmosMeasurementRecord
    {
        string PipetteID { get; set; }
        public double VCal { get; }
        public double VRef { get; }

        /// <summary>
        /// Nullable, so a record may carry no additional data.
        /// </summary>
        public AdditionalData? AdditionalData { get; set; }

        public static Func<string, UserConfig, IAtmosMeasurementRecord> GetParseFuncReadAtmos(UserConfig cfg)
        {
            // The delegate returned here takes a string together with the same UserConfig, so it
            // can be reused for every row parsed under that configuration.
            return cfg.DeviceDataConfig switch
            {
                DeviceDataConfig.MultiExtended => DataParsers.ParseReadAtmosMultiExtended,
                DeviceDataConfig.SingleStandard => DataParsers.ParseReadAtmosSingleStandard,
                DeviceDataConfig.SingleExtended => DataParsers.ParseReadAtmosSingleExtended,
                DeviceDataConfig.MultiStandard => DataParsers.ParseReadAtmosMultiStandard,
                _ => throw new ArgumentException("Invalid DeviceDataConfig"),
            };
        }

        public static Func<string, UserConfig, IAtmosMeasurementRecord> GetParseFuncAtmosCal(UserConfig cfg)
        {
            return cfg.DeviceDataConfig switch
            {
                DeviceDataConfig.MultiExtended => DataParsers.ParseAtmosCalMultiExtended,
                DeviceDataConfig.SingleStandard => DataParsers.ParseAtmosCalSingleStandard,
                DeviceDataConfig.SingleExtended => DataParsers.ParseAtmosCalSingleExtended,
                DeviceDataConfig.MultiStandard => DataParsers.ParseAtmosCalMultiStandard,
                _ => throw new ArgumentException("Invalid DeviceDataConfig")
            };
        }

        public static Func<string, UserConfig, IAtmosMeasurementRecord> GetParseFunc(DataKind dk, UserConfig cfg)
        {
            // For example, DataKind.cal with DeviceDataConfig.MultiStandard resolves to
            // DataParsers.ParseAtmosCalMultiStandard.
            switch (dk)
            {
                case DataKind.cal:
                    return GetParseFuncAtmosCal(cfg);
                case DataKind.readAtmos:
                    return GetParseFuncReadAtmos(cfg);
                default:
                    throw new ArgumentException("Invalid DataKind");
            }
        }
    }
}
