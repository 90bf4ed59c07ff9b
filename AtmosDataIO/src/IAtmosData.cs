/*
 * Exposes a settable list of IAtmosTable tables for ATMOS data.
 */
using System.Collections.Generic;

namespace AtmosDataIO
{
    public interface IAtmosData
    {
        List<IAtmosTable> Tables { get; set; }
    }
}
