/*
 * Builds a player list from the competitions the user ticks and hands it back to the dialog's
 * caller. Competitions come from a local SQLite table when the view model is built. The send
 * command goes through each selected competition in turn. For each one it downloads a standings
 * page, reads team links from that page's second table, then downloads each team page and turns
 * its rows into player records. Players from all competitions gather in one shared list, which is
 * deduplicated by id and sorted by name before the dialog closes with OK. A failed download stops
 * the run, shows an error and enables the send button again.
 */
using DradeRio.core.Collections;
using DradeRio.core.Mvvm;
using DradeRio.core.SqlLite;
using DradeRio.core.Utils;
using DradeRio.Country;
using HtmlAgilityPack;
using NLog;
using Prism.Commands;
using Prism.Services.Dialogs;
using SQLite;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace DradeRio.ViewModels
{
    public class DownloadListViewModel : DialogViewModelBase
    {
        public override string Title { get; set; } = "Spelerslijst verzenden";

        private bool _sendBtnEnabled;
        private bool _downloadLogVisible;
        private ObservableCollection<TextLine> _voortgangLog;
        private CountryData _selectedCountry;
        private bool _selectAll;
        private string _spelersLijstNaam;
        private ObservableCollection<SqlCompetitie> _competities;
        private List<SqlCompetitie> _selectedCompetities = new();

        private ICommand _sendListCmd;
        /// <summary>
        /// Collects players across every selected competition during one send. It is cleared at the
        /// start of each send, then replaced by the deduplicated, name-sorted list that goes out in
        /// the dialog parameters.
        /// </summary>
        private List<Spelers> Players = new();

        public DownloadListViewModel(ILogger logger) : base(logger)
        {
            // Competitions are loaded first, so the list is filled before the view reads it, and
            // the send button starts enabled.
            LoadCompetitieData();
            SendBtnEnabled = true;

            //Setting default country = netherlands
            foreach (var d in CountryData.AllCountries)
            {
                // The loop does not break, so the last matching entry wins; if nothing matches,
                // SelectedCountry stays null.
                if (d.Iso2 == "NL")
                    SelectedCountry = d;
            }
        }

        /// <summary>
        /// The command is created on first access and then reused; it defines no CanExecute, so
        /// SendBtnEnabled is the only guard this class sets.
        /// </summary>
        public ICommand SendListCmd => _sendListCmd ??= new DelegateCommand(SendListExc);

        public ObservableCollection<SqlCompetitie> Competities => _competities ??= new ObservableCollection<SqlCompetitie>();

        public ObservableCollection<TextLine> VoortgangLog => _voortgangLog ??= new ObservableCollection<TextLine>();

        public bool SendBtnEnabled
        {
            get => _sendBtnEnabled;
            set => SetProperty(ref _sendBtnEnabled, value);
        }

        public bool DownloadLogVisible
        {
            get => _downloadLogVisible;
            set => SetProperty(ref _downloadLogVisible, value);
        }

        public string SpelersLijstNaam
        {
            get => _spelersLijstNaam;
            set => SetProperty(ref _spelersLijstNaam, value);
        }

        /// <summary>
        /// This is separate from SelectedCompetities further down, which is computed from the
        /// IsSelected flags and is what the send actually uses.
        /// </summary>
        public List<SqlCompetitie> Selectedcompetities
        {
            get => _selectedCompetities;
            set => SetProperty(ref _selectedCompetities, value);
        }

        public CountryData SelectedCountry
        {
            get => _selectedCountry;
            set => SetProperty(ref _selectedCountry, value);
        }

        public bool SelectAll
        {
            get => _selectAll;
            set
            {
                // SetProperty returns true only when the value changes, so assigning the same
                // value again does not re-apply the selection to every competition.
                if (SetProperty(ref _selectAll, value))
                {
                    SelectAllOrNot();
                }
            }
        }

        private void LoadCompetitieData()
        {
            // A fresh connection is opened for each load; CreateTable leaves an existing table in
            // place, so a first run gives an empty list instead of an error.
            var db = new SQLiteConnection(SqlParameters.DatabasePath);
            Competities.Clear();
            db.CreateTable<SqlCompetitie>();
            // All rows are read first and then sorted in memory by competition name.
            var competitie = db.Table<SqlCompetitie>().ToList().OrderBy(c => c.CompetitieNaam).ToList();
            Competities.AddRange(competitie);
            db.Close();
        }

        /// <summary>
        /// Between awaits this runs on the calling UI thread, so log writes and property changes
        /// stay there while the blocking network work goes to Task.Run.
        /// </summary>
        private async void SendListExc()
        {
            // An empty selection returns before any state changes, so the button stays enabled and
            // the log stays hidden.
            if (SelectedCompetities.Count() == 0)
            {
                MessageBoxHelper.ShowInfo("Selecteer minimal 1 competitie", "Info");
                return;
            }

            DownloadLogVisible = true;
            SendBtnEnabled = false;
            var succes = false;
            // Clearing here means a retry after a failed run does not carry over players from the
            // earlier attempt.
            Players.Clear();

            foreach (var item in SelectedCompetities)
            {
                var col = new SolidColorBrush(Colors.DarkBlue);
                WriteVoortgangLogOutput(">>" + item.CompetitieNaam + " - Teams downloaden", col, FontWeights.Bold);
                // StandDownloaden blocks on .Result, so it runs on a pool thread. It returns null
                // when the page could not be fetched or parsed, and an empty list when no team
                // rows were found.
                var Teams = await Task.Run(() => StandDownloaden(item.URL));
                if (Teams != null)
                {
                    // This starts false, so a competition whose standings give zero teams counts
                    // as failed and ends the run.
                    var teamsSucces = false;
                    foreach (var t in Teams)
                    {
                        col = new SolidColorBrush(Colors.DeepSkyBlue);
                        WriteVoortgangLogOutput(t.TeamNaam + " spelers downloaden", col, FontWeights.Regular);
                        // The competition is passed along so that each player's game type and
                        // caramboles follow that competition's type and defaults.
                        var spelers = await Task.Run(() => TeamDownloaden(t.TeamHref, item));
                        if (spelers != null)
                        {
                            foreach (var p in spelers)
                            {
                                // Land is taken from the country selected at the time of the send,
                                // not from the page.
                                var s = new Spelers
                                {
                                    Id = p.Bondsnummer,
                                    Naam = p.Naam,
                                    Caramboles = p.Caramboles,
                                    Spelsoort = p.Spelsoort,
                                    Land = SelectedCountry.Iso2,
                                };

                                // Players who appear in several teams or competitions are added
                                // again here; duplicates are removed only after all downloads
                                // finish.
                                Players.Add(s);
                            }

                            teamsSucces = true;
                        }
                        else
                        {
                            // A failed team fails the competition; a later team's success must
                            // not overwrite it.
                            teamsSucces = false;
                            break;
                        }
                    }

                    if (teamsSucces)
                    {
                        col = new SolidColorBrush(Colors.Green);
                        WriteVoortgangLogOutput(">>Downloaden " + item.CompetitieNaam + " gelukt", col, FontWeights.Bold);
                        // This is set per competition, but any failure breaks out of the loop, so
                        // it is still true after the loop only if every competition succeeded.
                        succes = true;
                    }
                    else
                    {
                        succes = false;
                        // Stops at the first competition with a failed team, and no list is
                        // returned at all.
                        break;
                    }
                }
                else
                {
                    col = new SolidColorBrush(Colors.Red);
                    WriteVoortgangLogOutput("Download mislukt", col, FontWeights.Bold);
                    succes = false;
                    // A standings page that failed ends the whole run; the competitions after it
                    // are not tried.
                    break;
                }
            }

            // Add the players to the list
            if (succes)
            {
                var col = new SolidColorBrush(Colors.Blue);
                WriteVoortgangLogOutput(">>Spelerlijst maken", col, FontWeights.Bold);
                var p = new List<string>();
                // Filter double entry
                var nonDuplicate = Players.GroupBy(x => x.Id).Select(d => d.First()).ToList();
                Players.Clear();
                // The order is by Naam, and both the string array and the list passed out use this
                // order.
                Players.AddRange(nonDuplicate.OrderBy(user => user.Naam).ToList());

                foreach (var s in Players)
                    p.Add(s.Id + "-" + s.Naam + "-" + s.Caramboles + "-" + s.Spelsoort + "-" + SelectedCountry.Iso2);
                string[] str = p.ToArray();
                // The caller gets both forms: the dash-joined strings under "spelerslijst" and the
                // Spelers objects under "list".
                var parameters = new DialogParameters
                {
                    {"spelerslijst", str },
                    {"list",Players }
                };
                // The dialog waits three seconds so the last log lines stay readable before it
                // closes; the send button stays disabled during the wait.
                await Task.Delay(3000);
                RaiseRequestClose(ButtonResult.OK, parameters);
            }
            else
            {
                MessageBoxHelper.ShowError("Er is iets fout gegaan met de download, controleer de competitie URL!", "Error");
                // The user may correct the competition and try again.
                SendBtnEnabled = true;
            }
        }

        public IEnumerable<SqlCompetitie> SelectedCompetities
        {
            // This is re-evaluated on every access; SendListExc reads it twice, once for Count and
            // once for foreach, and each read filters Competities again.
            get { return Competities.Where(o => o.IsSelected); }
        }

        private void WriteVoortgangLogOutput(string message, SolidColorBrush col, FontWeight weight)
        {
            // The timestamp uses 24-hour time, with no date.
            var s = DateTime.Now.ToString("HH:mm:ss");
            var t = new TextLine { TheText = s + " - " + message, TheColour = col, TheWeight = weight };
            VoortgangLog.Add(t);
        }

        private void SelectAllOrNot()
        {
            if (SelectAll)
            {
                // Een voor een aanpassen...
                foreach (var t in Competities)
                    t.IsSelected = true;
            }
            else
            {
                // Een voor een aanpassen...
                foreach (var t in Competities)
                    t.IsSelected = false;
            }

            // The same items are copied, cleared and re-added, so the collection's own change
            // events make any bound list redraw them with the new IsSelected values.
            var c = new ObservableCollection<SqlCompetitie>();
            c.AddRange(Competities);
            Competities.Clear();
            Competities.AddRange(c);
        }

        /// <summary>
        /// The page is fetched synchronously and only the second table in document order is
        /// scanned. Any exception, from the network or from parsing, returns null, which the caller
        /// treats as a failed download.
        /// </summary>
        private List<BiljartPointStand> StandDownloaden(string Url)
        {
            var BiljartTeams = new List<BiljartPointStand>();

            try
            {
                var doc = new HtmlDocument();
                using (var httpClient = new HttpClient())
                using (HttpResponseMessage response = httpClient.GetAsync(Url).Result)
                using (HttpContent content = response.Content)
                {
                    doc.LoadHtml(content.ReadAsStringAsync().Result);
                }
                var body = doc.DocumentNode;
                var tableNodes = body.Descendants("table");
                // This stays -1 until a header cell reads "team". Cell indexes start at 0, so
                // without that header no cell matches and each data row gives an empty team.
                var colNr = -1;

                var nr = 0;
                foreach (var tbNode in tableNodes)
                {
                    nr++;
                    // Tables are counted from 1, so only the second table is read; any others are
                    // skipped.
                    if (nr == 2)
                    {
                        var trNodes = tbNode.Descendants("tr");
                        foreach (var trNode in trNodes)
                        {
                            var col = 0;

                            // De eerste regels zijn met de eerste header cellen:
                            var th = trNode.Descendants("th");
                            // Header rows only record which column holds the team and count their
                            // th cells in col.
                            foreach (var c in th)
                            {
                                if (c.InnerText.Trim() == "team")
                                    colNr = col;

                                col++;
                            }

                            // A col of 0 means the row had no th cells, so it is a data row; col
                            // is then reused as the td index, starting at 0.
                            if (col == 0)
                            {
                                string teamname = "", HrefTeam = "";
                                // De rest met de overblijvende (tussenresultaat)
                                var td = trNode.Descendants("td");
                                foreach (var c in td)
                                {
                                    if (col == colNr)
                                    {
                                        teamname = c.InnerText.Trim('*');

                                        // The href of the cell's first child node is used. If
                                        // there is no href, "Unknown" is appended to the base
                                        // address; if the cell has no children, First() throws and
                                        // the whole method returns null.
                                        var h = c.ChildNodes.First().GetAttributeValue("href", "Unknown");
                                        HrefTeam = "http://www.biljartpoint.nl/" + h;
                                    }
                                    col++;
                                }

                                // The numeric HTML entity for an apostrophe is left raw in
                                // InnerText, so it is turned back into a plain apostrophe here.
                                if (teamname.Contains("&#039;"))
                                    teamname = teamname.Replace("&#039;", "'");

                                // Every data row adds an entry, even one where no team cell was
                                // found, and that entry has an empty name and href.
                                var t = new BiljartPointStand
                                {
                                    TeamNaam = teamname,
                                    TeamHref = HrefTeam
                                };
                                BiljartTeams.Add(t);
                            }
                        }
                    }
                }

                return BiljartTeams;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Downloaden van de lijst met alle speelsters/spelers van het team
        /// </summary>
        /// <param name="Url">Adres van de teampagina</param>
        /// <returns>Het resultaat (een list met de gedownloade team speelsters/spelers)</returns>
        public List<BiljartPointTeams> TeamDownloaden(string Url, SqlCompetitie comp)
        {
            // Holds one record per data row of the second table on the team page.
            var BiljartTeams = new List<BiljartPointTeams>();
            string sSoort;
            // A competition default of "Geen" becomes an empty string, so sSoort is never "Geen"
            // after this.
            if (comp.StandaardSpelsoort == "Geen")
                sSoort = "";
            else
                sSoort = comp.StandaardSpelsoort;

            try
            {
                var doc = new HtmlDocument();
                using (var httpClient = new HttpClient())
                using (HttpResponseMessage response = httpClient.GetAsync(Url).Result)
                using (HttpContent content = response.Content)
                {
                    doc.LoadHtml(content.ReadAsStringAsync().Result);
                }
                var body = doc.DocumentNode;
                var tableNodes = body.Descendants("table");

                // Each index stays -1 until its header is seen, so a missing header leaves that
                // field empty for every row.
                var colNrBondsnr = -1;
                var colNrSpeler = -1;
                var colNrCar = -1;
                var colNrSpelsoort = -1;
                var nr = 0;
                foreach (var tbNode in tableNodes)
                {
                    nr++;
                    if (nr == 2)
                    {
                        var trNodes = tbNode.Descendants("tr");
                        foreach (var trNode in trNodes)
                        {
                            var col = 0;

                            // De eerste regels zijn met de eerste header cellen:
                            var th = trNode.Descendants("th");
                            foreach (var c in th)
                            {
                                if (c.InnerText.Trim() == "bondsnr")
                                    colNrBondsnr = col;
                                if (c.InnerText.Trim().ToLower() == "speler")
                                    colNrSpeler = col;
                                // The single | evaluates both sides; either a "car" or a "tecar"
                                // header marks the caramboles column.
                                if (c.InnerText.Trim().ToLower() == "car" | c.InnerText.Trim().ToLower() == "tecar")
                                    colNrCar = col;
                                // The game type is read from the cell right after the "huidig moy"
                                // header; for example, that header at index 4 sets the column to
                                // 5.
                                if (c.InnerText.Trim().ToLower() == "huidig moy")
                                    colNrSpelsoort = col + 1;
                                col++;
                            }

                            // Only rows without th cells become players; header rows only set the
                            // column indexes above.
                            if (col == 0)
                            {
                                string bondsnr = "", teamSpeler = "", car = "", spelsoort = "";
                                // De rest met de overblijvende (tussenresultaat)
                                var td = trNode.Descendants("td");
                                foreach (var c in td)
                                {
                                    if (col == colNrBondsnr)
                                        bondsnr = c.InnerText.Trim();
                                    if (col == colNrSpeler)
                                        teamSpeler = c.InnerText.Trim('*');
                                    if (col == colNrCar)
                                        car = c.InnerText.Trim();
                                    if (col == colNrSpelsoort)
                                        spelsoort = c.InnerText.Trim();
                                    col++;
                                }

                                // This drops everything up to and including the first space, so "X
                                // 1234" becomes "1234". With no space, IndexOf gives -1, plus 1 is
                                // 0, and nothing is removed.
                                bondsnr = bondsnr.Remove(0, bondsnr.IndexOf(' ') + 1);
                                // Runs of two or more spaces inside the name collapse to one.
                                teamSpeler = Regex.Replace(teamSpeler, " {2,}", " ");
                                // Spelsoort starts unset; it is filled only by the matching
                                // competition-type branch below.
                                var t = new BiljartPointTeams
                                {
                                    Bondsnummer = bondsnr,
                                    Naam = teamSpeler,
                                    Caramboles = car

                                };

                                // For this type the game is fixed and the page's caramboles are
                                // replaced by the competition default, where "0" gives an empty
                                // value.
                                if (comp.Type == Constants.ComKNBBDivisie)
                                {
                                    t.Spelsoort = "Driebanden";
                                    if (comp.StandaardCar == "0")
                                        t.Caramboles = "";
                                    else
                                        t.Caramboles = comp.StandaardCar;
                                }
                                // These checks run in order and the first match wins. A non-empty
                                // text that matches none of them leaves Spelsoort unset.
                                if (comp.Type == Constants.ComKNBBDistrictLibre)
                                {
                                    if (string.IsNullOrEmpty(spelsoort))
                                        t.Spelsoort = "Libre";
                                    else if (spelsoort.Contains("LGH"))
                                        t.Spelsoort = "Libre GH";
                                    else if (spelsoort.Contains("38"))
                                        t.Spelsoort = "Kader 38/2";
                                    else if (spelsoort.Contains("57"))
                                        t.Spelsoort = "Kader 57/2";
                                    else if (spelsoort.Contains("Band"))
                                        t.Spelsoort = "Bandstoten";

                                }
                                if (comp.Type == Constants.ComKNBBDistrictDriebanden)
                                {
                                    t.Spelsoort = "Driebanden";
                                }
                                if (comp.Type == Constants.ComKNBBKader)
                                {
                                    // This check is separate from the chain below, so if the text
                                    // also contains "Neo", "38", "57/2" or "Band", the chain
                                    // overrides "Kader 57/1".
                                    if (spelsoort.Contains("57/1"))
                                        t.Spelsoort = "Kader 57/1";

                                    if (spelsoort.Contains("Neo"))
                                        t.Spelsoort = "Neo kader 57/2";
                                    else if (spelsoort.Contains("38"))
                                        t.Spelsoort = "Kader 38/2";
                                    else if (spelsoort.Contains("57/2"))
                                        t.Spelsoort = "Kader 57/2";
                                    else if (spelsoort.Contains("Band"))
                                        t.Spelsoort = "Bandstoten";

                                }
                                if (comp.Type == Constants.ComOverige)
                                {
                                    // As with the Kader type, a "57/1" match can be overridden by
                                    // the else-if chain that follows.
                                    if (spelsoort.Contains("57/1"))
                                        t.Spelsoort = "Kader 57/1";

                                    if (spelsoort.Contains("Neo"))
                                        t.Spelsoort = "Neo kader 57/2";
                                    else if (spelsoort.Contains("38"))
                                        t.Spelsoort = "Kader 38/2";
                                    else if (spelsoort.Contains("57/2"))
                                        t.Spelsoort = "Kader 57/2";
                                    else if (spelsoort.Contains("Band"))
                                        t.Spelsoort = "Bandstoten";
                                    else
                                    {
                                        // The competition default applies only when the page gives
                                        // no game type at all; non-empty text that matches nothing
                                        // leaves Spelsoort unset.
                                        if (string.IsNullOrEmpty(spelsoort))
                                        {
                                            if (sSoort == "Geen")
                                                t.Spelsoort = "";
                                            else
                                                t.Spelsoort = sSoort;
                                        }
                                    }

                                    // A default of "0" leaves the empty caramboles from the page
                                    // as they are.
                                    if (string.IsNullOrEmpty(car))
                                    {
                                        if (comp.StandaardCar != "0")
                                            t.Caramboles = comp.StandaardCar;
                                    }
                                }

                                BiljartTeams.Add(t);
                            }
                        }
                    }
                }

                return BiljartTeams;
            }
            catch
            {
                // Any failure returns null instead of a partial list, so the caller ends the run
                // without using the players read so far.
                return null;
            }
        }
    }
}
