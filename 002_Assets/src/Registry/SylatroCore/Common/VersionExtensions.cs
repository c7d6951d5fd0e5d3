using System;

/// <summary>
/// Collection of useful extensions for Version class.
/// </summary>
public static class VersionExtensions
{
    public static string ToStringShort(this Version version)
    {
        return string.Format("{0}.{1}.{2}",
            version.Major,
            version.Minor,
            version.RevisionSylatro());
    }

    /// <summary>
    /// A replacement for System.Version.Revision.  The CLR-provided way for
    /// Version.Revision is very limiting, and is unable to append values to the
    /// revision number as a string, manually or automatically.
    /// </summary>
    /// <returns>The revision as a basic int32.
    /// </returns>
    /// <param name="version">Version.</param>
    public static int RevisionSylatro(this Version version)
    {
        // Returns Build, not Revision, which is -1 when the version has fewer than three parts.
        return version.Build;
    }
}
