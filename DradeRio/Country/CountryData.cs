using System.Globalization;

namespace DradeRio.Country;

public class CountryData
{
    /// <summary>
    /// The countries of the framework's region data, by name. One shared list, so a country
    /// chosen from it is the same object the views' lists hold.
    /// </summary>
    public static List<CountryData> AllCountries { get; } = CultureInfo.GetCultures(CultureTypes.SpecificCultures)
        .Select(culture => new RegionInfo(culture.Name))
        .Where(region => region.TwoLetterISORegionName.All(char.IsAsciiLetterUpper))
        .DistinctBy(region => region.TwoLetterISORegionName)
        .Select(region => new CountryData { Iso2 = region.TwoLetterISORegionName, Naam = region.EnglishName })
        .OrderBy(country => country.Naam)
        .ToList();

    public string Iso2 { get; init; }
    public string Naam { get; init; }
}
