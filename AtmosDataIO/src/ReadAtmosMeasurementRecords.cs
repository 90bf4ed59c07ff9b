/*
 * Record types for read Atmos rows, plus ReadAtmosCalculated, an immutable set of four values
 * fixed in its constructor. The standard records hold each value in their own properties. The
 * extended records forward PipetteID, VCal and VRef to a wrapped Measurement.
 * ReadAtmosMultiExtended also carries the dV list, the px list and the calculated values.
 */
using System.Runtime.ConstrainedExecution;

namespace AtmosDataIO
{
    public class ReadAtmosCalculated
    {
        public ReadAtmosCalculated(double Vo, double dVAir, double LH, double VStar)
        {
            this.Vo = Vo;
            DVAir = dVAir;
            this.LH = LH;
            this.VStar = VStar;
        }

        public double Vo { get; }
        public double DVAir { get; }
        public double LH { get; }
        public double VStar { get; }
    }

    /// <summary>
    /// Container for read Atmos data for a single pipette in multi-hole and standard configuration. Note that the class
    /// contains one of each.
    /// </summary>
    public class ReadAtmosMultiStandard : IMultiStandardRecord
    {
        /// <summary>
        /// VRef and DV are not parameters here, so they stay at 0 until set afterwards.
        /// </summary>
        public ReadAtmosMultiStandard(string PipetteID, int pipette, double VCal, double oC, Standard_dV dVxValues)
        {
            this.PipetteID = PipetteID;
            this.pipette = pipette;
            this.VCal = VCal;
            OC = oC;
            DVxValues = dVxValues;
        }

        public string PipetteID { get; set; }
        public int pipette { get; set; }
        public double VCal { get; set; }
        public double VRef { get; set; }
        public double OC { get; set; }
        public double DV { get; set; }
        public AdditionalData AdditionalData { get; set; }
        /// <summary>
        /// Get-only, so the dV list can only be supplied through the constructor; its contents can
        /// still change through the list itself.
        /// </summary>
        public Standard_dV DVxValues { get; }
    }

    /// <summary>
    /// Container for read Atmos data for a single pipette in a single/standard configuration.
    /// </summary>
    public class ReadAtmosSingleStandard : ISingleStandardRecord
    {
        public ReadAtmosSingleStandard()
        {

        }

        /// <summary>
        /// Parameter order is ID, VCal, oC, dV, vRef, leakPercent. AtmosCalSingleStandard puts vRef
        /// before dV instead, so positional callers must match each class.
        /// </summary>
        public ReadAtmosSingleStandard(string PipetteID, double VCal, double oC, double dV, double vRef, double leakPercent)
        {
            this.PipetteID = PipetteID;
            this.VCal = VCal;
            OC = oC;
            DV = dV;
            VRef = vRef;
            LeakPercent = leakPercent;
        }
        public string PipetteID { get; set; }
        public double VCal { get; set; }
        public double OC { get; set; }
        public double DV { get; set; }
        public double LeakPercent { get; set; }
        public double VRef { get; set; }
        public AdditionalData AdditionalData { get; set; }
    }

    /// <summary>
    /// Container for read Atmos data for a single pipette in single and extended configuration.
    /// </summary>
    public class ReadAtmosSingleExtended : ISingleExtendedRecord
    {
        /// <summary>
        /// Additions stays null with this constructor.
        /// </summary>
        public ReadAtmosSingleExtended(Measurement measurement)
        {
            Measurement = measurement;
        }

        public ReadAtmosSingleExtended(Measurement Measurement, ReadAtmosCalculated Additions)
        {
            this.Measurement = Measurement;
            this.Additions = Additions;
        }

        /// <summary>
        /// These three forward to Measurement, so a null Measurement makes them throw. OC and DV
        /// below are separate properties and are not filled from Measurement.oC or Measurement.dV.
        /// </summary>
        public string PipetteID { get => Measurement.PipetteID; set => Measurement.PipetteID = value; }
        public double VCal { get => Measurement.VCal; set => Measurement.VCal = value; }
        public double VRef { get => Measurement.VRef; set => Measurement.VRef = value; }
        public AdditionalData AdditionalData { get; set; }
        public Measurement Measurement { get; }
        public ReadAtmosCalculated Additions { get; }
        public double OC { get; set; }
        public double DV { get; set; }
    }

    /// <summary>
    /// Container for read Atmos data for a single pipette in multi-hole and extended configuration.
    /// </summary>
    public class ReadAtmosMultiExtended : IMultiExtendedRecord
    {
        public string PipetteID { get => Measurement.PipetteID; set => Measurement.PipetteID = value; }
        public double VCal { get => Measurement.VCal; set => Measurement.VCal = value; }
        public double VRef { get => Measurement.VRef; set => Measurement.VRef = value; }
        public AdditionalData AdditionalData { get; set; }
        /// <summary>
        /// Independent of Measurement.oC and Measurement.dV; the constructor does not set them.
        /// </summary>
        public double OC { get; set; }
        public double DV { get; set; }
        public Measurement Measurement { get; }
        public Standard_dV DVxValues { get; }
        public Extended_Px PxValues { get; set; }
        public ReadAtmosCalculated Additions { get; }


        /// <summary>
        /// Stores all four references as given. Measurement, DVxValues and Additions are get-only,
        /// so only PxValues can be replaced later.
        /// </summary>
        public ReadAtmosMultiExtended(Measurement Measurement, Standard_dV dVxValues, Extended_Px pxValues, ReadAtmosCalculated additions)
        {
            this.Measurement = Measurement;
            DVxValues = dVxValues;
            PxValues = pxValues;
            Additions = additions;
        }
    }
}
