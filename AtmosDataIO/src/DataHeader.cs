/*
 * Column-name lists for the four AtmosCal layouts, each a GenericDataHeader built from fixed names
 * plus a version number. Most names come from nameof on Measurement and pxValues members, so
 * renaming those members changes the header text; the rest are string literals. The multi-hole
 * headers then add numbered dV columns in loops after the base list, and the extended one also
 * adds interleaved pxo/px1 columns.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ConstrainedExecution;

namespace AtmosDataIO
{
    /// <summary>
    /// Represents the header line (line 6) for a .atmos data file
    /// </summary>
    public class GenericDataHeader : IDataHeader
    {
        /// <summary>
        /// Starts with an empty column list and version 0; the subclasses use the other constructor
        /// instead.
        /// </summary>
        public GenericDataHeader()
        {
            ColumnHeader = [];
            Version = 0;
        }

        /// <summary>
        /// Stores the given list itself, so the later Add calls in the subclass constructors extend
        /// that same list.
        /// </summary>
        public GenericDataHeader(List<string> columnHeader, int version)
        {
            ColumnHeader = columnHeader;
            Version = version;
        }

        public List<string> ColumnHeader { get; set; }
        public int Version { get; set; }
    }

    public class DataHeaderSS : GenericDataHeader
    {
        /// <summary>
        /// Five columns, version 1.
        /// </summary>
        public DataHeaderSS() :
            base(
                [
                nameof(Measurement.PipetteID),
                "Vcal",
                nameof(Measurement.oC),
                nameof(Measurement.VRef),
                nameof(Measurement.dV),
                ], 1
            )
        { }
    }

    public class DataHeaderMS : GenericDataHeader
    {
        /// <summary>
        /// Four named columns come first, and the loop below adds dV1 through dV8, giving twelve
        /// columns with dV1 at index 4.
        /// </summary>
        public DataHeaderMS() :
            base(
                [
                nameof(Measurement.PipetteID),
                "Vcal",
                nameof(Measurement.oC),
                nameof(Measurement.VRef),
                ], 1
            )
        {
            for (int i = 1; i <= 8; i++)
            {
                ColumnHeader.Add($"{nameof(Measurement.dV)}{i}");
            }
        }
    }

    public class DataHeaderSE : GenericDataHeader
    {
        /// <summary>
        /// Eighteen columns, version 2. Vcal, Pref-o and PRef-c are literals because nameof would
        /// give VCal, PRef_o and PRef_c.
        /// </summary>
        public DataHeaderSE() :
            base(
                [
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
                ], 2
            )
        { }
    }

    public class DataHeaderME : GenericDataHeader
    {
        /// <summary>
        /// Begins with the same eighteen names and version as DataHeaderSE, then grows to 44
        /// entries: 18 + 1 unnamed + 8 dV + 1 unnamed + 16 px.
        /// </summary>
        public DataHeaderME() :
            base(
                [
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
                ], 2
            )
        {
            // dVx Values
            ColumnHeader.Add(string.Empty); // dVAir;column index 19
            // Counting from zero, the unnamed entry sits at 18 and dV1 through dV8 at 19 to 26.
            for (int i = 1; i <= 8; i++)
            {
                ColumnHeader.Add($"{nameof(Measurement.dV)}{i}");
            }

            // px Values
            ColumnHeader.Add(string.Empty); // Vmean;column index 28
            // Each pass adds pxo[i] and then px1[i], so pxo[1] lands at zero-based index 28 and
            // px1[8] at 43.
            for (int i = 1; i <= 8; i++)
            {
                ColumnHeader.Add($"{nameof(pxValues.pxo)}[{i}]");
                ColumnHeader.Add($"{nameof(pxValues.px1)}[{i}]");
            }
        }
    }
}
