using System;
using System.Runtime.ConstrainedExecution;

namespace AtmosDataIO
{
    /// <summary>
    /// Contains date and temperature strings for an Atmos measurement -- sometimes reused for average
    /// </summary>
    public class MeasurementHeader
    {
        /// <summary>
        /// Tcorr is optional and defaults to an empty string, so GetTcorr throws unless a value was
        /// given.
        /// </summary>
        public MeasurementHeader(string Date, string Time, string Temperature, string Tcorr = "")
        {
            this.Date = Date;
            this.Time = Time;
            this.Temperature = Temperature;
            this.Tcorr = Tcorr;
        }
        public string Date { get; }
        public string Time { get; }
        public string Temperature { get; }
        public string Tcorr { get; }

        /// <summary>
        /// Only Date and Time count, so two headers differing only in temperature are equal;
        /// GetHashCode uses the same two fields to keep hashing consistent.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is MeasurementHeader objMH && 
                Date == objMH.Date &&
                Time == objMH.Time;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Date, Time);
        }

        /// <summary>
        /// Gets the date and time as a DateTime object
        /// </summary>
        /// <returns></returns>
        public DateTime GetDateTime()
        {
            if (DateTime.TryParse($"{Date} {Time}", out DateTime result))
            {
                return result;
            }
            else
            {
                throw new FormatException($"Invalid date or time format: {Date} {Time}");
            }
        }

        /// <summary>
        /// Gets the temperature as a float
        /// </summary>
        /// <returns></returns>
        public float GetTemperature()
        {
            if (float.TryParse(Temperature, out float result))
            {
                return result;
            }
            else
            {
                throw new FormatException($"Invalid temperature format: {Temperature}");
            }
        }

        /// <summary>
        /// Gets the Tcorr as a float
        /// </summary>
        /// <returns></returns>
        public float GetTcorr()
        {
            if (float.TryParse(Tcorr, out float result))
            {
                return result;
            }
            else
            {
                throw new FormatException($"Invalid Tcorr format: {Tcorr}");
            }
        }
    }
}
