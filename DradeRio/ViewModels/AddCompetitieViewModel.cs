/*
 * Backs a dialog that either creates a new competition row or edits an existing one. The mode
 * depends on whether a "competitie" parameter arrives in OnDialogOpened. The single command checks
 * the name and then the URL, and then either inserts a new SqlCompetitie or updates the passed one
 * in the SQLite database. On success the dialog closes with OK. Choosing the "Overige" type shows
 * the standard-car field.
 */
using DradeRio.core.Mvvm;
using DradeRio.core.SqlLite;
using DradeRio.core.Utils;
using NLog;
using Prism.Commands;
using Prism.Services.Dialogs;
using SQLite;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace DradeRio.ViewModels;
public class AddCompetitieViewModel : DialogViewModelBase
{
    public override string Title { get; set; } = "Competitie aanmaken";

    private SqlCompetitie? _selectedCompetitie;
    private ObservableCollection<string> _competitieTypes;
    private string _naam;
	private string _competitieURL;
    private string _selectedCompetitieType;
    private bool _standardVisible;
    private string _standardCar;
    private string _selectedSpelsoort;
    private string _okButtonContent;

    private ICommand? _competitieAddCommand;

    public AddCompetitieViewModel(ILogger logger) : base(logger)
    {
        CompetitieTypes.Add(Constants.ComKNBBDivisie);
        CompetitieTypes.Add(Constants.ComKNBBDistrictLibre);
        CompetitieTypes.Add(Constants.ComKNBBDistrictDriebanden);
        CompetitieTypes.Add(Constants.ComKNBBKader);
        CompetitieTypes.Add(Constants.ComOverige);

        // The setter calls CompetitieTypeChanged, so StandardVisible starts out matching the first
        // type.
        SelectedCompetitieType = CompetitieTypes[0];
    }

    public ICommand CompetitieAddCommand => _competitieAddCommand ??= new DelegateCommand(CompetitieAddExecute);

    public ObservableCollection<string> CompetitieTypes => _competitieTypes ??= new ObservableCollection<string>();
    public SqlCompetitie? SelectedCompetitie { get => _selectedCompetitie; set => SetProperty(ref _selectedCompetitie, value); }
    public string Naam { get => _naam; set => SetProperty(ref _naam, value); }
	public string CompetitieUrl { get => _competitieURL; set => SetProperty(ref _competitieURL, value); }
    /// <summary>
    /// CompetitieTypeChanged runs only when the value actually changes.
    /// </summary>
    public string SelectedCompetitieType { get => _selectedCompetitieType; set { if(SetProperty(ref _selectedCompetitieType, value)) CompetitieTypeChanged(); } }
    public string StandardCar { get => _standardCar; set => SetProperty(ref _standardCar, value); }
    public string SelectedSpelsoort { get => _selectedSpelsoort; set => SetProperty(ref _selectedSpelsoort, value); }
    public string OkButtonContent { get => _okButtonContent; set => SetProperty(ref _okButtonContent, value); }
    public bool StandardVisible { get => _standardVisible; set => SetProperty(ref _standardVisible, value); }

    public override void OnDialogOpened(IDialogParameters? parameters)
    {
        SelectedCompetitie = parameters.GetValue<SqlCompetitie>("competitie");

        // If the parameter is present, the dialog switches to edit mode and copies the record's
        // values into the bound fields.
        if(SelectedCompetitie != null)
        {
            Title = "Competitie aanpassen";
            OkButtonContent = "Aanpassen";
            Naam = SelectedCompetitie.CompetitieNaam;
            CompetitieUrl = SelectedCompetitie.URL;
            // Assigning the type here also updates StandardVisible for the stored type.
            SelectedCompetitieType = SelectedCompetitie.Type;
            StandardCar = SelectedCompetitie.StandaardCar;
            SelectedSpelsoort = SelectedCompetitie.StandaardSpelsoort;
        }
        else
            OkButtonContent = "Aanmaken";
        base.OnDialogOpened(null);
    }

    private void CompetitieTypeChanged()
    {
        if(SelectedCompetitieType == Constants.ComOverige)
            StandardVisible = true;
        else
            StandardVisible = false;
    }

    private bool IsValidCompetitieUrl() =>
        Uri.TryCreate(CompetitieUrl, UriKind.Absolute, out Uri? testUri) && (testUri.Scheme == Uri.UriSchemeHttp || testUri.Scheme == Uri.UriSchemeHttps);
    
    /// <summary>
    /// Each check that fails shows a message and leaves the dialog open, so the user can correct
    /// the input and press the button again.
    /// </summary>
    private void CompetitieAddExecute()
    {
        if(SelectedCompetitie != null)
            CompetitieEditExecute();
        else
        {
            if(string.IsNullOrEmpty(Naam))
            {
                MessageBoxHelper.ShowInfo("Voer een competitie naam in a.u.b.", "Info");
            }
			else
			{
                bool isValidURL = IsValidCompetitieUrl();
				if(!isValidURL)
				{
					MessageBoxHelper.ShowInfo("Voer een geldige competitie URL in a.u.b.", "Info");
				}
				else
				{
					// In create mode an empty car count becomes "0". Edit mode rejects an empty
					// value instead.
					if(string.IsNullOrEmpty(StandardCar))
					{
						StandardCar = "0";
					}

					SqlCompetitie competitie = new()
					{
						CompetitieNaam = Naam,
						URL = CompetitieUrl,
						Type = SelectedCompetitieType,
						StandaardCar = StandardCar,
						StandaardSpelsoort = SelectedSpelsoort
					};

					// A new connection is opened for each save and closed before the dialog
					// closes.
					SQLiteConnection databaseConnection = new SQLiteConnection(SqlParameters.DatabasePath);
					// The table is created if it does not yet exist, so the first insert also
					// works on a fresh database.
					databaseConnection.CreateTable<SqlCompetitie>();
					databaseConnection.Insert(competitie);
					databaseConnection.Close();
					base.RaiseRequestClose(ButtonResult.OK);
				}
            }
        }
    }

    private void CompetitieEditExecute()
    {
        if (string.IsNullOrEmpty(Naam))
        {
            MessageBoxHelper.ShowInfo("Voer een toernooinaam in a.u.b.", "Info");
        }
        else
        {
            // As in create, only absolute http or https addresses are accepted.
            if(!IsValidCompetitieUrl())
            {
                MessageBoxHelper.ShowInfo("Voer een geldige Competitie URL in a.u.b.", "Info");
            }
            else
            {
                if(string.IsNullOrEmpty(StandardCar))
                {
                    MessageBoxHelper.ShowInfo("Voer een standaard aantal car in a.u.b. (mag ook 0 zijn)", "Info");
                }
                else
                {
                    // The passed-in object is changed in place, so the caller's instance reflects
                    // the edits.
                    SelectedCompetitie.CompetitieNaam = Naam;
                    SelectedCompetitie.URL = CompetitieUrl;
                    SelectedCompetitie.Type = SelectedCompetitieType;
                    SelectedCompetitie.StandaardCar = StandardCar;
                    SelectedCompetitie.StandaardSpelsoort = SelectedSpelsoort;
                    SQLiteConnection databaseConnection = new SQLiteConnection(SqlParameters.DatabasePath);
                    // Update writes the existing row that matches the object's primary key.
                    databaseConnection.Update(SelectedCompetitie);
                    databaseConnection.Close();
                    base.RaiseRequestClose(ButtonResult.OK);
                }
            }
        }
    }
}
