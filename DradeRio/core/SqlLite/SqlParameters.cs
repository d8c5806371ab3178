namespace DradeRio.core.SqlLite;

public static class SqlParameters
{
    /// <summary>
    /// Relative to the working directory, which App sets to the executable's folder.
    /// </summary>
    public static string DatabasePath => "DradeRio.db3";
}
