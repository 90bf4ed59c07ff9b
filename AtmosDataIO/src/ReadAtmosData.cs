using System.Collections.Generic;
using System.Linq;
using System.Runtime.ConstrainedExecution;

namespace AtmosDataIO
{
    /// <summary>
    /// Container for read Atmos data, including all tables from a .atmos file
    /// </summary>
    public class ReadAtmosData : IAtmosData
    {
        /// <summary>
        /// Tables starts empty so callers can append without a null check; TotalBytesRead starts at
        /// 0.
        /// </summary>
        public ReadAtmosData()
        {
            Tables = [];
            TotalBytesRead = 0;
        }
        public List<IAtmosTable> Tables { get; set; }
        public int TotalBytesRead { get; set; }
    }
}
