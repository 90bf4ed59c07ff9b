/*
 * Holds the values read from a data file's opening lines. Every field starts as an empty string,
 * zero or an empty header, so none is null before parsing fills it.
 */
using System.Runtime.ConstrainedExecution;

namespace AtmosDataIO
{
    /// <summary>
    /// First four lines of each data file
    /// </summary>
    public class Preliminaries
    {
        public int FileSize = 0;
        public string PipetteIDLine = "";
        public MeasurementHeader Header = new MeasurementHeader("", "", "", "");
        public IDataHeader DataHeader = new GenericDataHeader([], 0);
        public string SerialNumber = "";

        public Preliminaries()
        {
            Header = new MeasurementHeader("", "", "", "");
            DataHeader = new GenericDataHeader([], 0);
            PipetteIDLine = "";
            SerialNumber = "";
        }
    }
}
