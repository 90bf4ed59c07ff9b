/*
 * Single standard record carries settable OC, DV and leak percentage values.
 */
namespace AtmosDataIO;

public interface ISingleStandardRecord: IAtmosMeasurementRecord
{
    public double OC { get; set; }
    public double DV { get; set; }
    public double LeakPercent { get; set; }

}
