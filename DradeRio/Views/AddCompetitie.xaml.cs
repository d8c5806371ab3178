/*
 * Code-behind for the competition dialog. It fills the game-type list and selects the first entry,
 * shows a help message for the URL field, and blocks typed non-digit text in the standard
 * caramboles box.
 */
using DradeRio.core.Utils;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DradeRio.Views;
/// <summary>
/// Interaction logic for AddCompetitie.xaml
/// </summary>
public partial class AddCompetitie : UserControl
{
    public AddCompetitie()
    {
        InitializeComponent();
        Spelsoorten.ItemsSource = Constants.Spelsoorten;
        Spelsoorten.SelectedIndex = 0;
    }

    private void UrlInfoBtn_Click(object sender, RoutedEventArgs e)
    {
        MessageBoxHelper.ShowInfo("Ga op Biljartpoint naar de pagina waar de stand van de competitie op staat. Kopieer dan de volledige URL incl. http://", "Info");
    }

    private void StandaardCaramboles_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        // Input containing any non-digit, such as "a" or "-", is marked handled and never reaches
        // the box.
        Regex regex = new Regex("[^0-9]+");
        e.Handled = regex.IsMatch(e.Text);
    }
}
