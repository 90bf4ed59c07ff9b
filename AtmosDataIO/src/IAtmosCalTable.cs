namespace AtmosDataIO;

/// <summary>
/// An AtmosCal table, holding calibration records; it is taken wherever an IAtmosTable is.
/// </summary>
public interface IAtmosCalTable : IAtmosTable
{
}
