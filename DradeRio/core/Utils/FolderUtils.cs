using System.IO;

namespace DradeRio.core.Utils;

public static class FolderUtils
{
    /// <summary>
    /// The log file, in the Logs folder beside the executable.
    /// </summary>
    public static string GetApplicationLogFilePath() => Path.Combine(AppContext.BaseDirectory, "Logs", "DradeRio.log");
}
