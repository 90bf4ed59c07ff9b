namespace AtmosDataIO;

/// <summary>
/// What the log's preamble tells about the records of a table: its file size and the Atmos serial
/// number.
/// </summary>
public record AdditionalData(int FileSize, string SerialNumber);
