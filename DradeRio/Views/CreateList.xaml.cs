using DradeRio.core.Utils;
using DradeRio.ViewModels;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DradeRio.Views;
/// <summary>
/// Interaction logic for CreateList.xaml
/// </summary>
public partial class CreateList : UserControl
{
    private CreateListViewModel vm;
    public CreateList()
    {
        InitializeComponent();
        
        foreach (string spelsoort in Constants.Spelsoorten)
        {
            // "Geen" is left out here, so index 0 is the first real game type and not the "none"
            // entry used elsewhere.
            if (spelsoort != "Geen")
                SpelsoortenCombo.Items.Add(spelsoort);
        }
        SpelsoortenCombo.SelectedIndex = 0;
    }

    private void CarTxt_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        Regex regex = new Regex("[^0-9]+");
        e.Handled = regex.IsMatch(e.Text);
    }

    private void IdTxt_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        Regex regex = new Regex("[^0-9]+");
        e.Handled = regex.IsMatch(e.Text);
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        // The DataContext is set by the time Loaded fires, so the view model is captured here and
        // not in the constructor.
        vm = (CreateListViewModel)DataContext;
        // The binding has copied the view model's null over the constructor's selection; select the
        // default again so the binding writes it to the view model.
        if (vm.SelectedSpelsoort == null) SpelsoortenCombo.SelectedIndex = 0;

        var window = Window.GetWindow(this);
        // Loaded can fire again; the handler is detached first so OnClosing runs once.
        window.Closing -= window_Closing;
        window.Closing += window_Closing;
    }

    private void window_Closing(object? sender, CancelEventArgs e)
    {
        // Lets the view model react when the host window closes, since the control gets no close
        // notification of its own.
        vm.OnClosing();
    }
}
