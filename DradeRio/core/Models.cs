/*
 * Plain data holders with string fields: a player with id, name, caramboles, game type and
 * country; a line of text with its brush and weight; BiljartPoint team entries; and scoreboard
 * entries.
 */
using System.Windows;
using System.Windows.Media;

namespace DradeRio.core
{
    /// <summary>
    /// The player-list view model joins these fields with hyphens in the order Id, Naam,
    /// Caramboles, Spelsoort, Land, as the tests show with "1-Jan Jansen-30-Libre-NL".
    /// </summary>
    public class Spelers
    {
        public string Id { get; set; }
        public string Naam { get; set; }
        public string Caramboles { get; set; }
        public string Spelsoort { get; set; }
        public string Land { get; set; }
    }

    public class TextLine
    {
        public string TheText { get; set; }
        public SolidColorBrush TheColour { get; set; }
        /// <summary>
        /// Defaults to normal weight, so only emphasised lines need to set it.
        /// </summary>
        public FontWeight TheWeight { get; set; } = FontWeights.Normal;
    }

    public class BiljartPointStand
    {
        public string TeamNaam { get; set; }
        public string TeamHref { get; set; }
    }

    public class BiljartPointTeams
    {
        public string Bondsnummer { get; set; }
        public string Naam { get; set; }
        public string Caramboles { get; set; }
        public string Spelsoort { get; set; }
    }

    public class Scoreborden
    {
        public string Key { get; set; }
        public string Username { get; set; }
        public string Type { get; set; }
    }
}
