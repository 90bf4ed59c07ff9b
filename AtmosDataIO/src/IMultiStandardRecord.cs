/*
 * Multi standard record adds a settable OC and per-channel dV values.
 */
namespace AtmosDataIO;

public interface IMultiStandardRecord : IAtmosMeasurementRecord
{
    public double OC { get; set; } 

    public Standard_dV DVxValues { get; }



}
