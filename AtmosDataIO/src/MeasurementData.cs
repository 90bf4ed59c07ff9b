/*
 * Plain data holders for one measurement row. Measurement keeps the scalar columns as public
 * fields. Extended_Px and Standard_dV wrap lists of the repeated px and dV values, which the
 * multi-hole headers list as eight numbered entries each.
 */
using System.Collections.Generic;
using System.Runtime.ConstrainedExecution;

namespace AtmosDataIO
{
    /// <summary>
    /// The basic, shared numeric information for an Atmos measurement
    /// </summary>
    public class Measurement
    {
        public Measurement()
        {
            PipetteID = string.Empty;
        }

        /// <summary>
        /// Poo comes last and is the only nullable parameter, so null can be passed for it; every
        /// other value is required.
        /// </summary>
        public Measurement(
            string pipetteID,
            int pipette,
            double vCal,
            double oC,
            double vRef,
            double vo,
            double vint,
            double po,
            double pref_o,
            double pref_c,
            double p1,
            double p11,
            double p2,
            double p22,
            double p4,
            double dV,
            double dVAir,
            double? poo
            )
        {
            PipetteID = pipetteID;
            Pipette = pipette;
            VCal = vCal;
            this.oC = oC;
            VRef = vRef;
            Vo = vo;
            Vint = vint;
            Po = po;
            PRef_o = pref_o;
            PRef_c = pref_c;
            P1 = p1;
            P11 = p11;
            P2 = p2;
            P22 = p22;
            P4 = p4;
            this.dV = dV;
            this.dVAir = dVAir;
            Poo = poo;
        }

        /// <summary>
        /// These are fields with defaults, so a parameterless Measurement starts with an empty ID
        /// and zeros. The header classes read these names through nameof, so renaming a field
        /// changes the column header text.
        /// </summary>
        public string PipetteID = "";
        public int Pipette = 0;
        public double VCal = 0;
        public double oC = 0;
        public double VRef = 0;
        public double Vo = 0;
        public double Vint = 0;
        public double Po = 0;
        public double PRef_o = 0;
        public double PRef_c = 0;
        public double P1 = 0;
        public double P11 = 0;
        public double P2 = 0;
        public double P22 = 0;
        public double P4 = 0;
        public double dV = 0;
        public double dVAir = 0;
        /// <summary>
        /// Left null by the parameterless constructor.
        /// </summary>
        public double? Poo;
    }

    public class pxValues
    {
        /// <summary>
        /// These names feed the pxo[i] and px1[i] header entries through nameof.
        /// </summary>
        public double pxo { get; set; }
        public double px1 { get; set; }

        public pxValues(
            double pxo,
            double px1
            )
        {
            this.pxo = pxo;
            this.px1 = px1;
        }
    }

    /// <summary>
    /// Extended (full) or multi-hole pressure values   
    /// </summary>
    public class Extended_Px
    {
        public Extended_Px()
        {
            pxValueList = [];
        }

        public Extended_Px(
            List<pxValues> pxValues
            )
        {
            // Stores the given list reference without copying, so later changes to that list show
            // through here.
            pxValueList = pxValues;
        }

        public List<pxValues> pxValueList { get; set; }
    }

    /// <summary>
    /// Container for dVx values for Standard measurements
    /// </summary>
    public class Standard_dV
    {
        public Standard_dV()
        {
            dVx = [];
        }

        public Standard_dV(
            List<double> list
            )
        {
            // Stores the given list reference without copying; the parameterless form starts with
            // an empty list.
            dVx = list;
        }

        public List<double> dVx { get; set; }
    }
}
