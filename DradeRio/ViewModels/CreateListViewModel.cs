/*
 * Backs a dialog in which a list of players is typed in, edited, searched and stored as XML.
 * Player records live in a backing collection, SpelersLijstData. SpelersLijst is a name-sorted
 * copy that the view shows and that a search narrows, and each change to the backing list is
 * followed by LoadAndSortList to rebuild that copy. The text fields feed AddUser and EditUser, and
 * selecting a player fills them back in. FilePath and FileSaved track where the list was last
 * opened or saved and whether edits happened since, which SaveList and OnClosing consult.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using System.Xml.Serialization;
using DradeRio.core;
using DradeRio.core.Mvvm;
using DradeRio.core.Utils;
using DradeRio.Country;
using Microsoft.Win32;
using NLog;
using Prism.Commands;
using Prism.Services.Dialogs;

namespace DradeRio.ViewModels
{
    public class CreateListViewModel : DialogViewModelBase
    {
        /// <summary>
        /// Holds every player whatever the search shows; adding, editing, deleting, saving and the
        /// result of MakeList all work on this collection.
        /// </summary>
        private ObservableCollection<Spelers> SpelersLijstData;
        private Spelers _selectedSpeler;
        private string _idTxt;
        private string _nameTxt;
        private string _carTxt;
        private string _selectedSpelsoort;
        private CountryData _selectedCountry;

        /// <summary>
        /// The players shown in the dialog, sorted by name; LoadAndSortList rebuilds it from
        /// scratch and during a search it holds only the matches.
        /// </summary>
        public ObservableCollection<Spelers> SpelersLijst { get; private set; }

        public override string Title { get; set; } = "Handmatig spelerslijst maken";


        /// <summary>
        /// Set to false by each add, edit and delete, and back to true after SaveList writes a
        /// file; OnClosing reads it to decide whether to rewrite a known file.
        /// </summary>
        private bool FileSaved = true;
        /// <summary>
        /// Empty until a list is opened or saved through a file dialog; once set, SaveList writes
        /// straight to this path without asking.
        /// </summary>
        private string FilePath = "";

        /// <summary>
        /// Both collections start empty and the country defaults to the entry whose Iso2 is "NL";
        /// if no entry matches, SelectedCountry stays null.
        /// </summary>
        public CreateListViewModel(ILogger logger) : base(logger)
        {
            SpelersLijst = new ObservableCollection<Spelers>();
            SpelersLijstData = new ObservableCollection<Spelers>();

            foreach (var i in CountryData.AllCountries)
            {
                if (i.Iso2 == "NL")
                    SelectedCountry = i;
            }

        }
        #region "Knopjes" 
        ICommand _clearFieldsCmd;
        public ICommand ClearFieldsCmd => _clearFieldsCmd ??= new DelegateCommand(ClearFields);

        ICommand _addUserCmd;
        public ICommand AddUserCmd => _addUserCmd ??= new DelegateCommand(AddUser);

        ICommand _deleteUserCmd;
        public ICommand DeleteUserCmd => _deleteUserCmd ??= new DelegateCommand(DeleteUser);

        ICommand _editUserCmd;
        public ICommand EditUserCmd => _editUserCmd ??= new DelegateCommand(EditUser);

        ICommand _openListCmd;
        public ICommand OpenListCmd => _openListCmd ??= new DelegateCommand(OpenList);

        ICommand _saveListCmd;
        public ICommand SaveListCmd => _saveListCmd ??= new DelegateCommand(SaveList);

        ICommand _makeListCmd;
        public ICommand MakeListCmd => _makeListCmd ??= new DelegateCommand(MakeList);

        #endregion
        #region "Getters en Setters"
        public string IdTxt { get => _idTxt; set => SetProperty(ref _idTxt, value); }

        public string NameTxt { get => _nameTxt; set => SetProperty(ref _nameTxt, value); }

        public string CarTxt { get => _carTxt; set => SetProperty(ref _carTxt, value); }

        public string SelectedSpelsoort { get => _selectedSpelsoort; set => SetProperty(ref _selectedSpelsoort, value); }

        /// <summary>
        /// Choosing a different player copies its values into the input fields via LoadSpeler;
        /// choosing the same one again does nothing, because SetProperty reports no change.
        /// </summary>
        public Spelers SelectedSpeler
        {
            get => _selectedSpeler;
            set
            {
                if (SetProperty(ref _selectedSpeler, value))
                    LoadSpeler();
            }
        }

        public CountryData SelectedCountry
        {
            get => _selectedCountry;
            set => SetProperty(ref _selectedCountry, value);
        }

        private string _searchPlayer;

        private string _spelersTotaalTxt;
        public string SpelersTotaalTxt
        {
            get => _spelersTotaalTxt;
            set => SetProperty(ref _spelersTotaalTxt, value);
        }
        #endregion

        #region "Fuctioneren na het laten zien"

        /// <summary>
        /// Players passed in under the key "list" are appended to the backing list, so the dialog
        /// can continue an existing list; without that parameter it starts empty.
        /// </summary>
        public override void OnDialogOpened(IDialogParameters parameters)
        {
            var players = parameters.GetValue<List<Spelers>>("list");
            if (players != null)
                SpelersLijstData.AddRange(players);
            SpelersTotaalTxt = SpelersLijstData.Count().ToString();

            LoadAndSortList(SpelersLijstData);
            base.OnDialogOpened(null);
        }
        #endregion

        #region "functies"

        private void LoadSpeler()
        {
            if (SelectedSpeler != null)
            {
                // Clearing first resets the country to NL; the player's own Land then replaces it
                // when the country list holds it.
                ClearFields();
                IdTxt = SelectedSpeler.Id;
                NameTxt = SelectedSpeler.Naam;
                CarTxt = SelectedSpeler.Caramboles;
                SelectedSpelsoort = SelectedSpeler.Spelsoort;
                SelectedCountry = CountryData.AllCountries.FirstOrDefault(c => c.Iso2 == SelectedSpeler.Land) ?? SelectedCountry;
            }
        }

        /// <summary>
        /// Sorts by Naam ascending and replaces the shown list with the result. The total comes
        /// from the backing list, not from the argument, so during a search it still counts all
        /// players: 12 players with 3 matches show 12.
        /// </summary>
        private void LoadAndSortList(ObservableCollection<Spelers> players)
        {
            var sortedPlayers = players.OrderBy(user => user.Naam).ToList();
            SpelersLijst.Clear();
            SpelersLijst.AddRange(sortedPlayers);
            SpelersTotaalTxt = SpelersLijstData.Count().ToString();
        }

        /// <summary>
        /// Spelsoort is not cleared, so the next entry keeps the last chosen game type, while the
        /// country returns to NL.
        /// </summary>
        private void ClearFields()
        {
            IdTxt = string.Empty;
            NameTxt = string.Empty;
            CarTxt = string.Empty;
            foreach (var i in CountryData.AllCountries)
            {
                if (i.Iso2 == "NL")
                    SelectedCountry = i;
            }
        }
        /// <summary>
        /// Checks run in order: empty Id, empty name, then an Id already in the backing list; each
        /// shows a message and adds nothing. Caramboles may be empty. Land is read from
        /// SelectedCountry.Iso2, so a country must be selected.
        /// </summary>
        private void AddUser()
        {
            if (string.IsNullOrEmpty(IdTxt)) 
                MessageBoxHelper.ShowInfo("Voer een Id in", "Info");
            else if (string.IsNullOrEmpty(NameTxt))
                MessageBoxHelper.ShowInfo("Voer een naam in", "Info");
            else if (SpelersLijstData.Any(p => p.Id == IdTxt))
                MessageBoxHelper.ShowInfo("Id is al in gebruik", "Info");
            else
            {
                var newPlayer = new Spelers
                {
                    Id = IdTxt,
                    Naam = NameTxt,
                    Caramboles = CarTxt,
                    Spelsoort = SelectedSpelsoort,
                    Land = SelectedCountry.Iso2
                };
                SpelersLijstData.Add(newPlayer);
                ClearFields();
                LoadAndSortList(SpelersLijstData);
                FileSaved = false;
            }
        }

        /// <summary>
        /// After a yes to the confirmation, the selected object itself is removed from the backing
        /// list and the shown list is rebuilt.
        /// </summary>
        private void DeleteUser()
        {
            if (SelectedSpeler != null)
            {
                var confirmation = MessageBoxHelper.AskQuestion("weet u zeker dat u deze speler wilt verwijderen?", "Speler verwijderen");
                if (confirmation)
                {
                    SpelersLijstData.Remove(SelectedSpeler);
                    ClearFields();
                    LoadAndSortList(SpelersLijstData);
                    MessageBoxHelper.ShowInfo("Speler verwijderd","Info");
                    FileSaved = false;
                }
            }
            else
                MessageBoxHelper.ShowInfo("Selecteer een speler a.u.b.", "Info");
        }
        /// <summary>
        /// Uses the same checks as AddUser, except that a player may keep its own Id. The stored
        /// object is changed in place rather than replaced.
        /// </summary>
        private void EditUser()
        {
            if (SelectedSpeler != null)
            {
                if (string.IsNullOrEmpty(IdTxt))
                    MessageBoxHelper.ShowInfo("Voer een Id in", "Info");
                else if (string.IsNullOrEmpty(NameTxt))
                    MessageBoxHelper.ShowInfo("Voer een naam in", "Info");
                else if (IdTxt != SelectedSpeler.Id && SpelersLijstData.Any(p => p.Id == IdTxt))
                    MessageBoxHelper.ShowInfo("Id is al in gebruik", "Info");
                else
                {
                    // Looks the player up by its old Id before overwriting it; as in AddUser, a new Id
                    // is checked above against the other players, so the Ids stay unique.
                    var currentPlayer = SpelersLijstData.Single(x => x.Id == SelectedSpeler.Id);

                    currentPlayer.Id = IdTxt;
                    currentPlayer.Naam = NameTxt;
                    currentPlayer.Caramboles = CarTxt;
                    currentPlayer.Spelsoort = SelectedSpelsoort;
                    currentPlayer.Land = SelectedCountry.Iso2;

                    // Clearing the search runs its setter, which reloads the full list when a
                    // search was active; the LoadAndSortList call below covers the case where the
                    // search was already empty.
                    SearchPlayer = "";
                    ClearFields();
                    LoadAndSortList(SpelersLijstData);

                    MessageBoxHelper.ShowInfo("Speler aangepast", "Info");
                    FileSaved = false;
                }
            }
            else
                MessageBoxHelper.ShowInfo("Selecteer een speler a.u.b.", "Info");
        }
        /// <summary>
        /// A new value filters the backing list by a case-insensitive substring match on Naam; for
        /// example "an" matches both "Jan" and "ANNA". An empty value brings back the full list.
        /// </summary>
        public string SearchPlayer
        {
            get => _searchPlayer;
            set
            {
                if (SetProperty(ref _searchPlayer, value))
                {
                    if (string.IsNullOrEmpty(SearchPlayer))
                    {
                        LoadAndSortList(SpelersLijstData);
                    }
                    else
                    {
                        var tempResults = new ObservableCollection<Spelers>();
                        foreach (var player in SpelersLijstData)
                        {

                            if (player.Naam.ToLower().Contains(SearchPlayer.ToLower()))
                                tempResults.Add(player);
                            LoadAndSortList(tempResults);
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Clears the input fields, asks for an XML file and replaces the whole backing list with
        /// its contents. A read or format error shows an error message instead, and FilePath is
        /// only set once the list has loaded.
        /// </summary>
        private void OpenList()
        {
            ClearFields();

            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.DefaultExt = ".xml";
            openFileDialog.Filter = "XML bestanden (.xml)|*.xml";
            bool? result = openFileDialog.ShowDialog();

            if (result == true)
            {
                try
                {
                    // Uses the same collection type that SaveList and OnClosing write, so files
                    // saved by this dialog can be read back.
                    XmlSerializer serializer = new XmlSerializer(typeof(ObservableCollection<Spelers>));
                    using (StreamReader reader = new StreamReader(openFileDialog.FileName))
                    {
                        var users = serializer.Deserialize(reader) as ObservableCollection<Spelers>;
                        SpelersLijstData.Clear();
                        SpelersLijstData.AddRange(users);
                        LoadAndSortList(users);
                        FilePath = openFileDialog.FileName;
                    }
                }
                catch
                {
                    MessageBoxHelper.ShowError("Ongeldig spelerslijst bestand", "Error");
                }

            }
        }
        /// <summary>
        /// With a known FilePath the list is written there directly. Otherwise a save dialog
        /// suggests "Naamloos", and the chosen file becomes the new FilePath. Cancelling that
        /// dialog writes nothing and leaves FileSaved as it was.
        /// </summary>
        private void SaveList()
        {
            // The check uses the backing list, so a search that matches nobody does not refuse the
            // save.
            if (SpelersLijstData.Count > 0)
            {
                // Resetting the search puts the full list back in the view before writing.
                SearchPlayer = "";

                if (!string.IsNullOrEmpty(FilePath))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(ObservableCollection<Spelers>));
                    using (StreamWriter writer = new StreamWriter(FilePath))
                    {
                        serializer.Serialize(writer, SpelersLijstData);
                        FileSaved = true;
                        MessageBoxHelper.ShowInfo("Lijst Opgeslagen", "Info");
                    }
                }
                else
                {
                    SaveFileDialog saveFileDialog = new SaveFileDialog();
                    saveFileDialog.FileName = "Naamloos";
                    saveFileDialog.DefaultExt = ".xml";
                    saveFileDialog.Filter = "XML bestanden (.xml)|*.xml";

                    bool? result = saveFileDialog.ShowDialog();

                    if (result == true)
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(ObservableCollection<Spelers>));
                        using (StreamWriter writer = new StreamWriter(saveFileDialog.FileName))
                        {
                            serializer.Serialize(writer, SpelersLijstData);
                            FileSaved = true;
                            FilePath = saveFileDialog.FileName;
                        }
                    }
                    // Runs whether or not the dialog was confirmed, so the shown list is rebuilt
                    // either way; only the confirmation message depends on the result.
                    LoadAndSortList(SpelersLijstData);
                    if (result == true)
                        MessageBoxHelper.ShowInfo("Lijst Opgeslagen", "Info");
                }
            }
            else
                MessageBoxHelper.ShowInfo("Geen spelers aanwezig", "Info");
        }

        /// <summary>
        /// Turns each player into one string joined by "-" in the order Id, Naam, Caramboles,
        /// Spelsoort, Land. For example, Id "7", Naam "Jan", Caramboles "30", Spelsoort "Libre" and
        /// Land "NL" give "7-Jan-30-Libre-NL".
        /// </summary>
        private void MakeList()
        {
            // Closing with OK only happens when the list is not empty; otherwise the command does
            // nothing.
            if (SpelersLijstData.Count > 0)
            {
                List<string> players = new List<string>();

                foreach (var player in SpelersLijstData)
                {
                    players.Add(player.Id + "-" + player.Naam + "-" + player.Caramboles + "-" + player.Spelsoort + "-" + player.Land);
                }

                string[] spelerslijst = players.ToArray();

                // The caller gets the strings under "spelerslijst" and the backing collection
                // itself under "list", the same key that OnDialogOpened reads.
                var Parameters = new DialogParameters
                {
                    { "spelerslijst", spelerslijst },
                    { "list", SpelersLijstData }
                };
                RaiseRequestClose(ButtonResult.OK, Parameters);
            }
        }
        /// <summary>
        /// With no FilePath, the user is asked whether to save, and a yes leads to SaveList and its
        /// file dialog. With a FilePath and edits since the last save, the list is written to that
        /// path without asking.
        /// </summary>
        public void OnClosing()
        {
            // Unsaved changes are only handled when the list has players, whatever the search
            // shows; an emptied list is closed without saving.
            if (SpelersLijstData.Count > 0)
            {
                if (string.IsNullOrEmpty(FilePath))
                {
                    if (MessageBoxHelper.AskQuestion("U hebt deze lijst nog niet opgeslagen, wilt u deze eerst opslaan?",
                            "SpelersLijst niet opgeslagen"))
                        SaveList();
                }
                else
                {
                    if (!FileSaved)
                    {
                        {
                            XmlSerializer serializer = new XmlSerializer(typeof(ObservableCollection<Spelers>));
                            using (StreamWriter writer = new StreamWriter(FilePath))
                            {
                                serializer.Serialize(writer, SpelersLijstData);
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
}
