namespace DradeRio.core.Utils;

public static class Constants
{
    /// <summary>
    /// The game types; "Geen" (none) comes first.
    /// </summary>
    public static readonly List<string> Spelsoorten = new()
    {
        "Geen", "Libre", "Libre GH", "Bandstoten", "Driebanden", "Kader 38/2", "Kader 57/1", "Kader 57/2", "Neo kader 57/2"
    };

    /// <summary>
    /// The competition types, stored by these names in SqlCompetitie.Type.
    /// </summary>
    public const string ComKNBBDivisie = "KNBB Divisie";
    public const string ComKNBBDistrictLibre = "KNBB District Libre";
    public const string ComKNBBDistrictDriebanden = "KNBB District Driebanden";
    public const string ComKNBBKader = "KNBB Kader";
    public const string ComOverige = "Overige";
}
