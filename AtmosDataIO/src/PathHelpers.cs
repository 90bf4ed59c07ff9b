using System;
using System.IO;
using System.Runtime.ConstrainedExecution;

namespace AtmosDataIO;

/// <summary>
/// Helpers for path and related IO  tasks
/// </summary>
public static class PathHelpers
{
    /// <summary>
    /// Is the provided path a network path, that is UNC path or a mapped drive name to a network volume.
    /// </summary>    
    /// <param name="filePath">Path to be studied</param>
    /// <returns>True, if the path is a network path</returns>
    /// <exception cref="ArgumentException">Path is null or empty</exception>
    public static bool IsNetworkPath(string filePath)
    {
        // Throws on a null or empty path instead of returning false.
        if (string.IsNullOrEmpty(filePath))
            throw new ArgumentException("Path cannot be null or empty.", nameof(filePath));

        // 1. Check if it's a UNC path
        if (filePath.StartsWith(@"\\") || filePath.StartsWith(@"//"))
        {
            // The Uri constructor throws UriFormatException for strings it cannot parse.
            Uri uri = new Uri(filePath);
            if (uri.IsUnc)
                return true;
        }

        // 2. Check if the drive is mapped to a network location (like Z:\)
        string? rootPath = Path.GetPathRoot(filePath);
        if (string.IsNullOrEmpty(rootPath))
            return false;
        // DriveInfo asks the operating system about the drive, so the result depends on the
        // machine the code runs on.
        DriveInfo driveInfo = new DriveInfo(rootPath);
        if (driveInfo.DriveType == DriveType.Network)
            return true;

        return false;
    }
}
