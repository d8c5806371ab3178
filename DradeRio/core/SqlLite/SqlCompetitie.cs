/*
 * Describes one competition row that sqlite-net stores in a table, one column per public property
 * except the ignored IsSelected.
 */
using SQLite;

namespace DradeRio.core.SqlLite;

public class SqlCompetitie
{
    /// <summary>
    /// The database assigns Id on insert.
    /// </summary>
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }

    public string CompetitieNaam { get; set; }
    public string URL { get; set; }
    public string Type { get; set; }
    public string StandaardCar { get; set; }
    public string StandaardSpelsoort { get; set; }

    /// <summary>
    /// Ticked in the download dialog; not stored.
    /// </summary>
    [Ignore]
    public bool IsSelected { get; set; }
}
