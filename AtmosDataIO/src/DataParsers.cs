/*
 * Turns tab-separated lines of ATMOS data files into typed records, with one parser for each
 * combination of calibration or reading data, single or multi channel, and standard or extended
 * verbosity. Each parser splits the line on tabs and checks the column count, and that count also
 * sets the column positions, because an optional extra column shifts later values by one place.
 * The extended and multi parsers share ParseMeasurement for the leading columns, and every multi
 * parser reads its per-channel values through ParseDVxAndPx, which sizes them from
 * UserConfig.NumberOfChannels. The reading parsers derive extra values through
 * CalculateAdditionalValues and liquid_height. A malformed number in most columns throws from
 * double.Parse, while a bad header line returns a Fin failure.
 */
using AtmosDataIO;
using LanguageExt;
using LanguageExt.Common;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using static AtmosDataIO.DataParsers;

namespace AtmosDataIO;

/// <summary>
/// Class responsible for parsing data from different types of data files.
/// </summary>
public static class DataParsers
{
    /// <summary>
    /// The default ID of the pipette
    /// </summary>
    public const string unknownPipetteID = "";
    /// <summary>
    /// Splits the header on its field labels and takes the pieces by position: date, time,
    /// temperature and an optional fourth Tcorr piece. Fewer than three or more than four pieces
    /// give a Fin failure instead of an exception. For example "Date = d Time = t T = 21.5 oC"
    /// yields three pieces, and the temperature becomes "21.5" once the unit is removed. All values
    /// stay strings.
    /// </summary>
    public static Fin<MeasurementHeader> ParseMeasurementHeader(string headerLine)
    {
        var lineSplit = headerLine.Trim().Split(["Date =", "Time =", "T =", "Tcorr ="], StringSplitOptions.RemoveEmptyEntries);
        if (lineSplit.Length < 3)
        {
            return Fin<MeasurementHeader>.Fail("Header line is not in the expected format.");
        }
        if (lineSplit.Length > 4)
        {
            return Fin<MeasurementHeader>.Fail("Header line has too many parts.");
        }

        var date = lineSplit[0].Trim();
        var time = lineSplit[1].Trim();
        var temp = lineSplit[2].Trim().Replace("oC","").Trim();
        // Tcorr stays empty when the header has only three pieces.
        string TCorr = string.Empty;
        if (lineSplit.Length == 4)
        {
            TCorr = lineSplit[3].Trim();
        }

        var measurementHeader = new MeasurementHeader(date, time, temp, TCorr);

        return Fin<MeasurementHeader>.Succ(measurementHeader);
    }

    /// <summary>
    /// Returns every tab-separated column name untrimmed, keeping empty names between adjacent
    /// tabs.
    /// </summary>
    internal static List<string> ParseColumnHeader(string headerLine)
    {
        var lineSplit = headerLine.Split('\t');

        return [.. lineSplit];
    }

    /// <summary>
    /// Data parsing for single, standard ATMOS calibration data points.
    /// </summary>
    /// <param name="dataLine">One tab-separated line of the data file</param>
    /// <param name="cfg">User configuration with data read settings</param>
    /// <returns>One data point</returns>
    /// <exception cref="FormatException">Wrong data line format</exception>
    public static AtmosCalSingleStandard ParseAtmosCalSingleStandard(string dataLine, UserConfig cfg)
    {
        var values = dataLine.Split('\t');
        if (values.Length < 16)
        {
            throw new FormatException($"Data line does not contain enough values ({values.Length}).");
        }

        var serial = values[0].Trim();
        // A serial that is blank after trimming takes the unknownPipetteID value.
        if (serial == "")
        {
            serial = unknownPipetteID;
        }
        // TryParse leaves the pipette at 0 when the column is not numeric, so this column never
        // fails the line.
        double.TryParse(values[1], CultureInfo.InvariantCulture, out var pipette);
        // These columns use double.Parse with the invariant culture, so a non-numeric value throws
        // a FormatException and fails the whole line.
        var vCal = double.Parse(values[2], CultureInfo.InvariantCulture);
        var temp = double.Parse(values[3], CultureInfo.InvariantCulture);
        var vRef = double.Parse(values[4], CultureInfo.InvariantCulture);
        // The result is in column 15, or in 16 for an 18-column line, whose extra column moves it.
        var dv = double.Parse(values[values.Length == 18 ? 16 : 15], CultureInfo.InvariantCulture);

        var data = new AtmosCalSingleStandard(serial, vCal, temp, vRef, dv);
     
        return data;
    }

    /// <summary>
    /// Data parsing for single, extended ATMOS calibration data points.
    /// </summary>
    /// <param name="dataLine">One tab-separated line of the data file</param>
    /// <param name="cfg">User configuration with data read settings</param>
    /// <returns>One data point</returns>
    /// <exception cref="FormatException">Wrong data line format</exception>
    public static AtmosCalSingleExtended ParseAtmosCalSingleExtended(string dataLine, UserConfig cfg)
    {
        var values = dataLine.Split('\t');
        // Seventeen is the fewest columns ParseMeasurement can read, because without the Poo
        // column its last value sits at index 16.
        if (values.Length < 17)
        {
            throw new FormatException($"Data line does not contain enough values ({values.Length}).");
        }

        var measurement = ParseMeasurement(values);

        var data = new AtmosCalSingleExtended(measurement);

        return data;
    }

    /// <summary>
    /// Reads the leading measurement columns for the extended parsers and the reading
    /// multi-standard parser. Columns 0 to 6 are fixed. A 17-column line ends with dVAir at index
    /// 16. An 18-column line has Poo at 7, which pushes Po through dVAir one place later, so dVAir
    /// ends at index 17.
    /// </summary>
    private static Measurement ParseMeasurement(string[] values)
    {
        var serial = values[0].Trim();
        if (serial == "")
        {
            serial = unknownPipetteID;
        }
        double.TryParse(values[1], CultureInfo.InvariantCulture, out var doublePipette);
        // The pipette size is rounded to the nearest integer, so 199.6 becomes 200, and a
        // non-numeric cell gives 0.
        var pipette = (int)Math.Round(doublePipette);
        var vCal = double.Parse(values[2], CultureInfo.InvariantCulture);
        var temp = double.Parse(values[3], CultureInfo.InvariantCulture);
        var vRef = double.Parse(values[4], CultureInfo.InvariantCulture);
        var vo = double.Parse(values[5], CultureInfo.InvariantCulture);
        var vint = double.Parse(values[6], CultureInfo.InvariantCulture);
        // The optional Poo column at index 7 stays null when the line has no such column.
        double? poo = null;
        var nextValue = 7;
        // Only 18- and 44-column lines count as having the extra column; 17- and 43-column lines
        // are read without it.
        if (values.Length == 18 || values.Length == 44)
        {
            poo = double.Parse(values[nextValue], CultureInfo.InvariantCulture);
            nextValue++;

        }
        var po = double.Parse(values[nextValue + 0], CultureInfo.InvariantCulture);
        var prefO = double.Parse(values[nextValue + 1], CultureInfo.InvariantCulture);
        var prefC = double.Parse(values[nextValue + 2], CultureInfo.InvariantCulture);
        var p1 = double.Parse(values[nextValue + 3], CultureInfo.InvariantCulture);
        var p11 = double.Parse(values[nextValue + 4], CultureInfo.InvariantCulture);
        var p2 = double.Parse(values[nextValue + 5], CultureInfo.InvariantCulture);
        var p22 = double.Parse(values[nextValue + 6], CultureInfo.InvariantCulture);
        var p4 = double.Parse(values[nextValue + 7], CultureInfo.InvariantCulture);
        var dV = double.Parse(values[nextValue + 8], CultureInfo.InvariantCulture);
        var dVAir = double.Parse(values[nextValue + 9], CultureInfo.InvariantCulture);

        var measurement = new Measurement(serial, pipette, vCal, temp, vRef, vo, vint, po, prefO, prefC, p1, p11, p2, p22, p4, dV, dVAir, poo);
        return measurement;
    }

    /// <summary>
    /// Reads the first five columns directly and the per-channel dV values from column 18, or from
    /// 19 on 18- or 44-column lines. The pressure pairs from ParseDVxAndPx are discarded. The
    /// pipette is cast to int, which truncates, so 199.6 becomes 199.
    /// </summary>
    public static AtmosCalMultiStandard ParseAtmosCalMultiStandard(string dataLine, UserConfig cfg)
    {
        var values = dataLine.Split('\t');
        if (values.Length < 6)
        {
            throw new FormatException($"Data line does not contain enough values ({values.Length}).");
        }


        var serial = values[0].Trim();
        if (serial == "")
        {
            serial = unknownPipetteID;
        }
        double.TryParse(values[1], CultureInfo.InvariantCulture, out var pipette);
        var vCal = double.Parse(values[2], CultureInfo.InvariantCulture);
        var temp = double.Parse(values[3], CultureInfo.InvariantCulture);
        var vRef = double.Parse(values[4], CultureInfo.InvariantCulture);
        int nextValue = 18;
        if (values.Length == 18 || values.Length == 44)
        {
            nextValue++;
        }
        ParseDVxAndPx(nextValue, cfg.NumberOfChannels, values, out var dVxValues, out var _);

        var data = new AtmosCalMultiStandard(serial, (int)pipette, vCal, temp, vRef, dVxValues);

        return data;
    }

    /// <summary>
    /// Walks the columns from startIndex. The first numChannels columns go into dVx, the column
    /// right after them is skipped, and each later pair of columns becomes one pxValues entry. For
    /// a 43-column line with startIndex 18 and 8 channels, columns 18 to 25 are dV values, column
    /// 26 is skipped, and columns 27 to 42 give eight pairs.
    /// </summary>
    static void ParseDVxAndPx(int startIndex, int numChannels, string[] values, out Standard_dV dVxValues, out Extended_Px pxValues)
    {
        dVxValues = new Standard_dV([]);
        pxValues = new Extended_Px([]);

        for (int i = startIndex; i < values.Length; i++)
        {
            if (i < (startIndex + numChannels))
            {
                dVxValues.dVx.Add(double.Parse(values[i], CultureInfo.InvariantCulture));
            }
            else if (i > (startIndex + numChannels))
            {
                pxValues.pxValueList.Add(
                    new pxValues(
                        double.Parse(values[i], CultureInfo.InvariantCulture),
                        double.Parse(values[i + 1], CultureInfo.InvariantCulture)
                        )
                    );
                // Steps past the pair's second value, so the loop's own increment lands on the
                // next pair.
                i++;
            }
        }
    }

    /// <summary>
    /// Accepts only 43 or 44 columns. The 44-column form carries Poo, which moves the channel
    /// values one place right.
    /// </summary>
    public static AtmosCalMultiExtended ParseAtmosCalMultiExtended(string dataLine, UserConfig cfg)
    {
        var values = dataLine.Split('\t');
        if (values.Length < 6)
        {
            throw new FormatException($"Data line does not contain enough values ({values.Length}).");
        }
        if (values.Length < 43)
        {
            throw new FormatException($"Data line does not contain enough values ({values.Length}).");
        }
        if (values.Length > 44)
        {
            throw new FormatException($"Data line contains too many values: {values.Length}");
        }

        var measurement = ParseMeasurement(values);

        // Per-channel values start at column 18, or at 19 when the extra column is present.
        int nextValue = 18;
        if (values.Length == 44)
        {
            nextValue++;
        }
        ParseDVxAndPx(nextValue, cfg.NumberOfChannels, values, out var dVxValues, out var pxValues);

        var data = new AtmosCalMultiExtended(measurement, dVxValues, pxValues);

        return data;
    }


    internal static ReadAtmosSingleStandard ParseReadAtmosSingleStandard(string dataLine, UserConfig cfg)
    {

        var values = dataLine.Split('\t');
        if (values.Length < 16)
        {
            throw new FormatException($"Data line does not contain enough values ({values.Length}).");
        }

        var serial = values[0].Trim();
        if (serial == "")
        {
            serial = unknownPipetteID;
        }
        double.TryParse(values[1], CultureInfo.InvariantCulture, out var pipette);
        var vCal = double.Parse(values[2], CultureInfo.InvariantCulture);
        var temp = double.Parse(values[3], CultureInfo.InvariantCulture);
        var vRef = double.Parse(values[4], CultureInfo.InvariantCulture);
        int dVIndex = 15;
        int poIndex = 7;
        int p1Index = 10;
        int p11Index = 11;
        // The 18-column layout has one extra column before Po, so Po, P1, P11 and dV each move one
        // index later than in the 16- and 17-column layouts.
        if (values.Length == 18)
        {
            dVIndex = 16;
            poIndex = 8;
            p1Index = 11;
            p11Index = 12;
        }
        var dV = double.Parse(values[dVIndex], CultureInfo.InvariantCulture);
        // leakPercent is Vo (column 5) times (P1 minus P11) divided by Po. For example,
        // 2 * (10 - 4) / 3 gives 4. A zero Po yields Infinity or NaN rather than an exception.
        var leakPercent = double.Parse(values[5], CultureInfo.InvariantCulture) *
        (double.Parse(values[p1Index], CultureInfo.InvariantCulture) - double.Parse(values[p11Index], CultureInfo.InvariantCulture))/
        double.Parse(values[poIndex], CultureInfo.InvariantCulture);

        var data = new ReadAtmosSingleStandard(serial, vCal, temp, dV, vRef, leakPercent);
        return data;
    }
    /// <summary>
    /// Accepts 17 or 18 columns, then adds the values that CalculateAdditionalValues derives from
    /// the parsed measurement.
    /// </summary>
    internal static ReadAtmosSingleExtended ParseReadAtmosSingleExtended(string dataLine, UserConfig cfg)
    {
        var values = dataLine.Split('\t');
        if (values.Length < 17)
        {
            throw new FormatException($"Data line does not contain enough values ({values.Length}).");
        }
        if (values.Length > 18)
        {
            throw new FormatException($"Data line contains too many values: {values.Length}");
        }
        var measurement = ParseMeasurement(values);
        CalculateAdditionalValues(measurement, out var Vo, out var dVair, out var LH, out var dVStar);

        var additions = new ReadAtmosCalculated(Vo, dVair, LH, dVStar);

        var data = new ReadAtmosSingleExtended(measurement, additions);

        return data;
    }
    /// <summary>
    /// Requires 43 or 44 columns. ParseMeasurement sets Poo only on 44-column lines, so the null
    /// check gives a channel start of 18 or 19. Pressure pairs are discarded, and VRef is set after
    /// construction.
    /// </summary>
    internal static ReadAtmosMultiStandard ParseReadAtmosMultiStandard(string dataLine, UserConfig cfg)
    {
        var values = dataLine.Split('\t');
        if (values.Length < 6)
        {
            throw new FormatException($"Data line does not contain enough values ({values.Length}).");
        }
        if (values.Length < 43)
        {
            throw new FormatException($"Data line does not contain enough values ({values.Length}).");
        }
        if (values.Length > 44)
        {
            throw new FormatException($"Data line contains too many values: {values.Length}");
        }

        var measurement = ParseMeasurement(values);
        if (measurement.PipetteID == "")
        {
            measurement.PipetteID = unknownPipetteID;
        }

        int nextValue;
        if (measurement.Poo == null)
        {
            nextValue = 18;
        }
        else
        {
                nextValue = 19;
        }

        ParseDVxAndPx(nextValue, cfg.NumberOfChannels, values, out var dVxValues, out var pxValues);

        var data = new ReadAtmosMultiStandard(measurement.PipetteID, measurement.Pipette, measurement.VCal, measurement.oC, dVxValues);
        data.VRef = measurement.VRef;
        return data;
    }
    /// <summary>
    /// Sets only a lower column limit. The channel start still follows Poo, which ParseMeasurement
    /// sets only for 18 or 44 columns, so any other count starts at 18.
    /// </summary>
    internal static ReadAtmosMultiExtended ParseReadAtmosMultiExtended(string dataLine, UserConfig cfg)
    {
        var values = dataLine.Split('\t');
        if (values.Length < 43)
        {
            throw new FormatException($"Data line does not contain enough values ({values.Length}).");
        }

        var measurement = ParseMeasurement(values);

        int nextValue;
        if (measurement.Poo == null)
        {
            nextValue = 18;
        }
        else
        {
            nextValue = 19;
        }

        ParseDVxAndPx(nextValue, cfg.NumberOfChannels, values, out var dVxValues, out var pxValues);

        CalculateAdditionalValues(measurement, out var Vo, out var dVair, out var LH, out var dVStar);
        var additions = new ReadAtmosCalculated(Vo, dVair, LH, dVStar);

        var data = new ReadAtmosMultiExtended(measurement, dVxValues, pxValues, additions);
        return data;
    }

    /// <summary>
    /// Derives Vo from the reference volume and pressures, dVair from that Vo, LH from
    /// liquid_height, and dVStar from the parsed dVAir, Vo and Vint columns. For example, VRef 10,
    /// P2 5, Po 3, PRef_c 1 and P1 7 give Vo = 10*(5-2)/2 = 15 and dVair = 15*(7-3)/3 = 20. Equal
    /// P1 and P2, or a zero Po, give Infinity or NaN rather than an exception.
    /// </summary>
    private static void CalculateAdditionalValues(Measurement measurement, out double Vo, out double dVair, out double LH, out double dVStar)
    {
        Vo = measurement.VRef * (measurement.P2 - (measurement.Po - measurement.PRef_c)) / (measurement.P1 - measurement.P2);
        dVair = Vo * (measurement.P1 - measurement.Po) / measurement.Po;
        LH = liquid_height(measurement.VCal, measurement.Pipette);
        dVStar = measurement.dVAir - ((measurement.Vo - measurement.Vint) * LH * 9.81 / (measurement.Po * 100));
    }

    /// <summary>
    /// Covers the pipette sizes 1000, 300, 200, 100, 50, 20 and 10. Full, half and tenth volumes
    /// return fixed table heights, and they must match exactly under plain double comparison. Any
    /// other volume scales the full-volume height by the square root of Volume/Pipette. Unknown
    /// sizes return 1.
    /// </summary>
    private static float liquid_height(double Volume, double Pipette)
    {
        int LHOpt = 50;

        if (Pipette == 1000)
        {
            if (Volume == Pipette) { return LHOpt; }
            if (Volume == Pipette / 2) { return 32; }
            if (Volume == Pipette / 10) { return 13; }
        }
        else if (Pipette == 300)
        {
            LHOpt = 42;
            if (Volume == Pipette) { return LHOpt; }
            if (Volume == Pipette / 2) { return 29; }
            if (Volume == Pipette / 10) { return 12; }
        }
        else if (Pipette == 200)
        {
            LHOpt = 40;
            if (Volume == Pipette) { return LHOpt; }
            if (Volume == Pipette / 2) { return 25; }
            if (Volume == Pipette / 10) { return 12; }
        }
        else if (Pipette == 100)
        {
            LHOpt = 29;
            if (Volume == Pipette) { return LHOpt; }
            if (Volume == Pipette / 2) { return 18; }
            if (Volume == Pipette / 10) { return 7; }

        }
        else if (Pipette == 20)
        {
            // Sizes 20, 50 and 10 share the same heights: 22 at full volume, 11 at half and 3 at a
            // tenth.
            LHOpt = 22;
            if (Volume == Pipette) { return LHOpt; }
            if (Volume == Pipette / 2) { return 11; }
            if (Volume == Pipette / 10) { return 3; }
        }
        else if (Pipette == 50)
        {
            LHOpt = 22;
            if (Volume == Pipette) { return LHOpt; }
            if (Volume == Pipette / 2) { return 11; }
            if (Volume == Pipette / 10) { return 3; }
        }
        else if (Pipette == 10)
        {
            LHOpt = 22;
            if (Volume == Pipette) { return LHOpt; }
            if (Volume == Pipette / 2) { return 11; }
            if (Volume == Pipette / 10) { return 3; }
        }
        else
        {
            return 1;
        }

        // For example, pipette 1000 and volume 250 give 50 * sqrt(0.25) = 25.
        return (float)(LHOpt * Math.Sqrt(Volume / Pipette));
    }
}
