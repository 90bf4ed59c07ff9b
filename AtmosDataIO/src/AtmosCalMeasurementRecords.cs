/*
 * Record types for AtmosCal data. AtmosCalSingleStandard keeps each value in its own property.
 * AtmosCalSingleExtended forwards PipetteID, VCal and VRef to a wrapped Measurement, so setting
 * them through the record changes that Measurement.
 */
using System.Runtime.ConstrainedExecution;

namespace AtmosDataIO
{
    /// <summary>
    /// Container for AtmosCal data for a single pipette in a single/standard configuration.
    /// </summary>
    public class AtmosCalSingleStandard : ISingleStandardRecord
    {
        public AtmosCalSingleStandard()
        {
            PipetteID = string.Empty;
        }

        /// <summary>
        /// Parameter order is ID, vCal, oC, vRef, dV, so positional callers must keep it.
        /// </summary>
        public AtmosCalSingleStandard(string PipetteID, double vCal, double oC, double vRef, double dV)
        {
            this.PipetteID = PipetteID;
            VCal = vCal;
            OC = oC;
            VRef = vRef;
            DV = dV;
        }
        public string PipetteID { get; set; }
        public double VCal { get; set; }
        public double OC { get; set; }
        public double VRef { get; set; }
        public double DV { get; set; }
        public AdditionalData AdditionalData { get; set; }
        public double LeakPercent { get; set; }
    }

    /// <summary>
    /// Container for AtmosCal data for a single pipette in single and extended configuration.
    /// </summary>
    public class AtmosCalSingleExtended : ISingleExtendedRecord
    {
        public AtmosCalSingleExtended()
        {
            // Creates a Measurement so the forwarding properties have a target. The other
            // constructor stores the instance it is given, and a null one makes PipetteID, VCal
            // and VRef throw when accessed.
            Measurement = new Measurement();
        }
        public AtmosCalSingleExtended(Measurement measurement)
        {
            Measurement = measurement;
        }
        public string PipetteID { get => Measurement.PipetteID; set => Measurement.PipetteID = value; }
        public double VCal { get => Measurement.VCal; set => Measurement.VCal = value; }
        public double VRef { get => Measurement.VRef; set => Measurement.VRef = value; }
        public AdditionalData AdditionalData { get; set; }
        public Measurement Measurement { get; }
        public ReadAtmosCalculated Additions { get; }
    }
}
