/*
 * Single extended record exposes the parsed measurement and its derived reading values.
 */
namespace AtmosDataIO;

public interface ISingleExtendedRecord : IAtmosMeasurementRecord
{
    public Measurement Measurement { get; }
    public ReadAtmosCalculated Additions { get; }

}
