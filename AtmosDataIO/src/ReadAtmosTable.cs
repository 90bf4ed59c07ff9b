/*
 * Tables for read Atmos data and AtmosCal data in memory. Each of the four layouts (single or
 * multi-hole, standard or extended) has a table class holding a MeasurementHeader, a column
 * header, the records and an average record, plus a column-header class listing the expected
 * names. The static factories on IAtmosTable pick the table and header pair from a multi flag and
 * a verbosity, and any verbosity other than DataVerbosity.standard yields the extended layout. The
 * AtmosCal record classes for multi-hole rows are also defined here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ConstrainedExecution;

namespace AtmosDataIO
{
    /// <summary>
    /// Column names for multi-hole standard read Atmos rows: four leading names, then dV1 through
    /// dV8, twelve in all.
    /// </summary>
    public class ReadAtmosDataHeaderMS : IDataHeader
    {
        public List<string> ColumnHeader { get; set; }
        public int Version { get; set; }

        /// <summary>
        /// Version is not assigned here and stays 0.
        /// </summary>
        public ReadAtmosDataHeaderMS()
        {
            ColumnHeader = [
                nameof(Measurement.PipetteID),
                "Vcal",
                nameof(Measurement.oC),
                nameof(Measurement.VRef),
            ];
            for (int i = 1; i <= 8; i++)
            {
                ColumnHeader.Add($"{nameof(Measurement.dV)}{i}");
            }
        }
    }

    /// <summary>
    /// Column names for multi-hole extended read Atmos rows, matching the layout of DataHeaderME
    /// but without a version.
    /// </summary>
    public class ReadAtmosDataHeaderME : IDataHeader
    {
        public List<string> ColumnHeader { get; set; }
        public int Version { get; set; }

        /// <summary>
        /// Starts with the same eighteen names as ReadAtmosDataHeaderSE. Two unnamed entries, eight
        /// dV names and sixteen px names follow, for 44 entries in all.
        /// </summary>
        public ReadAtmosDataHeaderME()
        {
            ColumnHeader = [
                nameof(Measurement.PipetteID),
                nameof(Measurement.Pipette),
                "Vcal",
                nameof(Measurement.oC),
                nameof(Measurement.VRef),
                nameof(Measurement.Vo),
                nameof(Measurement.Vint),
                nameof(Measurement.Poo),
                nameof(Measurement.Po),
                "Pref-o",
                "PRef-c",
                nameof(Measurement.P1),
                nameof(Measurement.P11),
                nameof(Measurement.P2),
                nameof(Measurement.P22),
                nameof(Measurement.P4),
                nameof(Measurement.dV),
                nameof(Measurement.dVAir),
            ];

            // dVx Values
            ColumnHeader.Add(string.Empty); // dVAir; index 19
            // Counting from zero, the unnamed entry sits at 18 and dV1 through dV8 at 19 to 26.
            for (int i = 1; i <= 8; i++)
            {
                ColumnHeader.Add($"{nameof(Measurement.dV)}{i}");
            }

            // px Values
            ColumnHeader.Add(string.Empty); // Vmean;column index 28
            // Each pass adds pxo[i] and then px1[i], so pxo[1] is at zero-based index 28 and
            // px1[8] at 43.
            for (int i = 1; i <= 8; i++)
            {
                ColumnHeader.Add($"{nameof(pxValues.pxo)}[{i}]");
                ColumnHeader.Add($"{nameof(pxValues.px1)}[{i}]");
            }
        }
    }

    /// <summary>
    /// Has no constructor, so ColumnHeader is null and Version is 0 until they are assigned.
    /// </summary>
    public class ReadAtmosDataHeaderSS : IDataHeader
    {
        public List<string> ColumnHeader { get; set; }
        public int Version { get; set; }
    }

    public class ReadAtmosDataHeaderSE : IDataHeader
    {
        public List<string> ColumnHeader { get; set; }
        public int Version { get; set; }
        /// <summary>
        /// The same eighteen names as DataHeaderSE, with no trailing dV or px columns; Version
        /// stays 0.
        /// </summary>
        public ReadAtmosDataHeaderSE()
        {
            ColumnHeader = [
                nameof(Measurement.PipetteID),
                nameof(Measurement.Pipette),
                "Vcal",
                nameof(Measurement.oC),
                nameof(Measurement.VRef),
                nameof(Measurement.Vo),
                nameof(Measurement.Vint),
                nameof(Measurement.Poo),
                nameof(Measurement.Po),
                "Pref-o",
                "PRef-c",
                nameof(Measurement.P1),
                nameof(Measurement.P11),
                nameof(Measurement.P2),
                nameof(Measurement.P22),
                nameof(Measurement.P4),
                nameof(Measurement.dV),
                nameof(Measurement.dVAir)
                ];
        }
    }

    /// <summary>
    /// Container for tabula data from an Atmos device in single and standard configuration.
    /// </summary>
    public class ReadAtmosTableSS : IAtmosTable
    {
        /// <summary>
        /// Measurements starts empty; DataHeader and Average stay null until assigned.
        /// </summary>
        public ReadAtmosTableSS(
            MeasurementHeader Header
            )
        {
            this.Header = Header;
            this.Measurements = [];
        }

        public MeasurementHeader Header { get; set; }
        public IDataHeader DataHeader { get; set; }
        public List<IAtmosMeasurementRecord> Measurements { get; set; }
        public IAtmosMeasurementRecord Average { get; set; }
    }

    /// <summary>
    /// Container for tabula data from an Atmos device in multi-hole and standard configuration.
    /// </summary>
    public class ReadAtmosTableMS : IAtmosTable
    {
        /// <summary>
        /// Leaves Header null. CreateReadAtmosTable uses this constructor for the multi-hole
        /// standard case, while the other three cases pass a MeasurementHeader of empty strings.
        /// </summary>
        public ReadAtmosTableMS()
        {
            Measurements = [];
        }
        public ReadAtmosTableMS(
            MeasurementHeader Header
            )
        {
            this.Header = Header;
            this.Measurements = [];
        }

        public MeasurementHeader Header { get; set; }
        public IDataHeader DataHeader { get; set; }
        public List<IAtmosMeasurementRecord> Measurements { get; set; }
        public IAtmosMeasurementRecord Average { get; set; }
    }

    /// <summary>
    /// Container for tabula data from an Atmos device in single and extended configuration.
    /// </summary>
    public class ReadAtmosTableSE : IAtmosTable
    {
        public ReadAtmosTableSE(
            MeasurementHeader Header
            )
        {
            this.Header = Header;
            this.Measurements = [];
        }

        public MeasurementHeader Header { get; set; }
        public IDataHeader DataHeader { get; set; }
        public List<IAtmosMeasurementRecord> Measurements { get; set; }
        public IAtmosMeasurementRecord Average { get; set; }
    }

    /// <summary>
    /// Container for tabula data from an Atmos device in multi-hole and extended configuration.
    /// </summary>
    public class ReadAtmosTableME : IAtmosTable
    {
        public ReadAtmosTableME(
            MeasurementHeader Header
            )
        {
            this.Header = Header;
            this.Measurements = [];
        }

        public MeasurementHeader Header { get; set; }
        public IDataHeader DataHeader { get; set; }
        public List<IAtmosMeasurementRecord> Measurements { get; set; }
        public IAtmosMeasurementRecord Average { get; set; }
    }

    /// <summary>
    /// Represents a .atmos data table in memory
    /// </summary>
    public interface IAtmosTable
    {
        /// <summary>
        /// Average is a single record kept beside the Measurements list, not an entry in it.
        /// </summary>
        MeasurementHeader Header { get; set; }
        IDataHeader DataHeader { get; set; }
        List<IAtmosMeasurementRecord> Measurements { get; set; }
        IAtmosMeasurementRecord Average { get; set; }

        /// <summary>
        /// Creates an instance of an Atmos data table based on the given configuration
        /// </summary>
        /// <param name="verbosity">Represents the number of data columns provided for each measurement</param>
        /// <param name="multi">Indicates multiple vs single hole measurement</param>
        /// <returns></returns>
        public static IAtmosTable CreateReadAtmosTable(bool multi, DataVerbosity verbosity)
        {
            // For example, multi = false with DataVerbosity.standard gives a ReadAtmosTableSS
            // whose DataHeader is a ReadAtmosDataHeaderSS.
            if (multi)
            {
                if (verbosity == DataVerbosity.standard)
                {
                    return new ReadAtmosTableMS
                    {
                        DataHeader = new ReadAtmosDataHeaderMS()
                    };
                }
                else
                {
                    // The empty MeasurementHeader makes Header non-null. Calling GetDateTime or
                    // GetTemperature on it throws FormatException until it is replaced with real
                    // values.
                    return new ReadAtmosTableME(new MeasurementHeader("", "", "", ""))
                    {
                        DataHeader = new ReadAtmosDataHeaderME()
                    };
                }
            }
            else
            {
                if (verbosity == DataVerbosity.standard)
                {
                    return new ReadAtmosTableSS(new MeasurementHeader("", "", "", ""))
                    {
                        DataHeader = new ReadAtmosDataHeaderSS()
                    };
                }
                else
                {
                    return new ReadAtmosTableSE(new MeasurementHeader("", "", "", ""))
                    {
                        DataHeader = new ReadAtmosDataHeaderSE()
                    };
                }
            }
        }

        /// <summary>
        /// Uses the same branching as CreateReadAtmosTable but pairs AtmosCal tables with the
        /// DataHeader column sets, which carry version 1 for standard and 2 for extended. None of
        /// the four tables gets a Header here, so it stays null.
        /// </summary>
        public static IAtmosCalTable CreateAtmosCalTable(bool multi, DataVerbosity verbosity)
        {
            if (multi)
            {
                if (verbosity == DataVerbosity.standard)
                {
                    return new AtmosCalTableMS
                    {
                        DataHeader = new DataHeaderMS()
                    };
                }
                else
                {
                    return new AtmosCalTableME
                    {
                        DataHeader = new DataHeaderME()
                    };
                }
            }
            else
            {
                if (verbosity == DataVerbosity.standard)
                {
                    return new AtmosCalTableSS
                    {
                        DataHeader = new DataHeaderSS()
                    };
                }
                else
                {
                    return new AtmosCalTableSE
                    {
                        DataHeader = new DataHeaderSE()
                    };
                }
            }
        }
    }

    /// <summary>
    /// Container for AtmosCal data from an Atmos device in single and standard configuration.
    /// </summary>
    public class AtmosCalTableSS : IAtmosCalTable
    {
        /// <summary>
        /// Only Measurements is initialised; Header, DataHeader and Average stay null until set.
        /// </summary>
        public AtmosCalTableSS()
        {
            Measurements = [];
        }

        public MeasurementHeader Header { get; set; }
        public IDataHeader DataHeader { get; set; }
        public List<IAtmosMeasurementRecord> Measurements { get; set; }
        public IAtmosMeasurementRecord Average { get; set; }
    }

    /// <summary>
    /// Container for AtmosCalTabular data from an Atmos device in single and extended configuration.
    /// </summary>
    public class AtmosCalTableSE : IAtmosCalTable
    {
        public AtmosCalTableSE()
        {
            Measurements = [];
        }

        public MeasurementHeader Header { get; set; }
        public IDataHeader DataHeader { get; set; }
        public List<IAtmosMeasurementRecord> Measurements { get; set; }
        public IAtmosMeasurementRecord Average { get; set; }
    }

    /// <summary>
    /// Container for AtmosCal data for a single pipette in multi-hole and standard configuration.
    /// </summary>
    public class AtmosCalMultiStandard : IAtmosMeasurementRecord
    {
        /// <summary>
        /// Starts with an empty dV list. PipetteID stays null here, whereas AtmosCalSingleStandard
        /// starts it as an empty string.
        /// </summary>
        public AtmosCalMultiStandard()
        {
            DVxValues = new Standard_dV([]);
        }
        /// <summary>
        /// The dV list is stored by reference. Neither constructor sets AdditionalData.
        /// </summary>
        public AtmosCalMultiStandard(string PipetteID, int pipette, double VCal, double oC, double vRef, Standard_dV dVxValues)
        {
            this.PipetteID = PipetteID;
            this.Pipette = pipette;
            this.VCal = VCal;
            OC = oC;
            VRef = vRef;
            DVxValues = dVxValues;
        }

        public string PipetteID { get; set; }
        public int Pipette { get; set; }
        public double VCal { get; set; }
        public double OC { get; set; }
        public double VRef { get; set; }
        public AdditionalData AdditionalData { get; set; }
        public Standard_dV DVxValues { get; set; }
    }

    /// <summary>
    /// Container for AtmosCal data for a single pipette in multi-hole and extended configuration.
    /// </summary>
    public class AtmosCalMultiExtended : IAtmosMeasurementRecord
    {
        /// <summary>
        /// Creates every nested object so the forwarding properties and lists can be used at once;
        /// the Measurement constructor starts PipetteID as an empty string.
        /// </summary>
        public AtmosCalMultiExtended()
        {
            Measurement = new Measurement();
            DVxValues = new Standard_dV([]);
            PxValues = new Extended_Px();
        }
        /// <summary>
        /// Stores the given objects unchanged. Measurement and DVxValues are get-only, so this is
        /// the only way to supply them.
        /// </summary>
        public AtmosCalMultiExtended(Measurement measurement, Standard_dV dVxValues, Extended_Px pxValues)
        {
            Measurement = measurement;
            DVxValues = dVxValues;
            PxValues = pxValues;
        }

        /// <summary>
        /// These three forward to Measurement, so writing them changes the shared Measurement
        /// instance.
        /// </summary>
        public string PipetteID { get => Measurement.PipetteID; set => Measurement.PipetteID = value; }
        public double VCal { get => Measurement.VCal; set => Measurement.VCal = value; }
        public double VRef { get => Measurement.VRef; set => Measurement.VRef = value; }
        public AdditionalData AdditionalData { get; set; }
        public Measurement Measurement { get; }
        public Standard_dV DVxValues { get; }
        public Extended_Px PxValues { get; set; }
    }

    /// <summary>
    /// Container for AtmosCal data from an Atmos device in multi-hole and standard configuration.
    /// </summary>
    public class AtmosCalTableMS : IAtmosCalTable
    {
        /// <summary>
        /// Only Measurements is initialised; the factory sets DataHeader, and Header and Average
        /// stay null.
        /// </summary>
        public AtmosCalTableMS()
        {
            Measurements = [];
        }

        public MeasurementHeader Header { get; set; }
        public IDataHeader DataHeader { get; set; }
        public List<IAtmosMeasurementRecord> Measurements { get; set; }
        public IAtmosMeasurementRecord Average { get; set; }
    }

    /// <summary>
    /// Container for AtmosCalTabular data from an Atmos device instance in multi-hole and extended mode.
    /// </summary>
    public class AtmosCalTableME : IAtmosCalTable
    {
        /// <summary>
        /// Only Measurements is initialised; the factory supplies a DataHeaderME with its 44 column
        /// names.
        /// </summary>
        public AtmosCalTableME()
        {
            Measurements = [];
        }

        public MeasurementHeader Header { get; set; }
        public IDataHeader DataHeader { get; set; }
        public List<IAtmosMeasurementRecord> Measurements { get; set; }
        public IAtmosMeasurementRecord Average { get; set; }
    }
}
