/*
 * Checks the player-list dialog view model, given two players under the "list" parameter. Choosing
 * a player fills the edit fields and the country. MakeListCmd closes with OK and hands on every
 * player as hyphen-joined lines under "spelerslijst", plus the original list under "list", even
 * while a search hides them all.
 */
using DradeRio.core;
using DradeRio.ViewModels;
using NLog;
using Prism.Services.Dialogs;
using Xunit;

namespace DradeRio.Tests;

public class CreateListViewModelTests
{
    private readonly List<Spelers> _players = new()
    {
        new Spelers { Id = "1", Naam = "Jan Jansen", Caramboles = "30", Spelsoort = "Libre", Land = "NL" },
        new Spelers { Id = "2", Naam = "Piet Peeters", Caramboles = "25", Spelsoort = "Driebanden", Land = "BE" }
    };

    private CreateListViewModel Open()
    {
        var vm = new CreateListViewModel(LogManager.CreateNullLogger());
        vm.OnDialogOpened(new DialogParameters { { "list", _players } });
        return vm;
    }

    [Fact]
    public void SelectingAPlayerLoadsItsCountry()
    {
        var vm = Open();

        vm.SelectedSpeler = vm.SpelersLijst.Single(p => p.Id == "2");

        Assert.Equal(("2", "Piet Peeters", "25", "Driebanden"), (vm.IdTxt, vm.NameTxt, vm.CarTxt, vm.SelectedSpelsoort));
        // The Land code "BE" must resolve to the CountryData entry whose Iso2 is BE.
        Assert.Equal("BE", vm.SelectedCountry.Iso2);
    }

    [Fact]
    public void MakeListHandsOnTheWholeListWhileASearchFiltersTheView()
    {
        var vm = Open();
        IDialogResult? result = null;
        vm.RequestClose += r => result = r;

        vm.SearchPlayer = "nobody";
        vm.MakeListCmd.Execute(null);

        // The search "nobody" matches no player, so the view is empty, yet both lines are still
        // returned.
        Assert.Empty(vm.SpelersLijst);
        Assert.Equal(ButtonResult.OK, result?.Result);
        Assert.Equal(new[] { "1-Jan Jansen-30-Libre-NL", "2-Piet Peeters-25-Driebanden-BE" },
            result!.Parameters.GetValue<string[]>("spelerslijst"));
        Assert.Equal(_players, result.Parameters.GetValue<IEnumerable<Spelers>>("list"));
    }
}
