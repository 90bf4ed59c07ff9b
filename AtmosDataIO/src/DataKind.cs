namespace AtmosDataIO;

/// <summary>
/// Kind of data contained in the file
/// </summary>
public enum DataKind
{
    /// <summary>
    /// The numeric values are explicit, so keep them stable if the enum is stored or cast.
    /// </summary>
    cal = 0,
    readAtmos = 1,
}
