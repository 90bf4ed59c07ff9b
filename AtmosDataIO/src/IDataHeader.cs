using System;
using System.Collections.Generic;

namespace AtmosDataIO;

/// <summary>
///     An interface for implementing different type of DV file headers
/// </summary>
public interface IDataHeader
{
    /// <summary>
    ///     Version of the DV file
    /// </summary>
    public int Version { get; set; }
    
    /// <summary>
    ///     Column header values of from the file
    /// </summary>
    public List<string> ColumnHeader { get; set; }
}
