using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using DradeRio.ViewModels;

namespace DradeRio.Views;
/// <summary>
/// Interaction logic for MainWindow.xaml
/// </summary>
public partial class MainWindow : Window
{
    private bool AutoScrollServer = true;
	public MainWindow()
    {
        InitializeComponent();
    }

    protected override void OnInitialized(EventArgs e)
    {
        base.OnInitialized(e);

        // When the entry assembly or its version cannot be read, 1.0 is used; Build is then -1 and
        // the title shows it.
        Version? version = Assembly.GetEntryAssembly()?.GetName().Version ?? new(1, 0);
        this.Title = $"DradeRio {version.Major}.{version.Minor}.{version.Build} - Maak spelerslijsten voor het biljartscorebord systeem";
    }

    private void Window_Loaded(object sender, RoutedEventArgs e) => ((MainWindowViewModel)DataContext).LoadedCmd.Execute(e);

    private void ServerLogScroller_ScrollChanged(object sender, ScrollChangedEventArgs e)
    {
        // An unchanged extent height means the user scrolled. Scrolling back to the bottom turns
        // auto scroll on again, and any other position turns it off.
        if (e.ExtentHeightChange == 0)
        {   // Content unchanged : user scroll event
            if (ServerLogScroller.VerticalOffset == ServerLogScroller.ScrollableHeight)
            {   // Scroll bar is in bottom
                // Set auto scroll mode
                AutoScrollServer = true;
            }
            else
            {   // Scroll bar isn't in bottom
                // Unset auto scroll mode 
                AutoScrollServer = false;
            }
        }

        // Content scroll event : auto scroll eventh
        if (AutoScrollServer && e.ExtentHeightChange != 0)
        {   // Content changed and auto scroll mode set
            // Autoscroll
            ServerLogScroller.ScrollToVerticalOffset(ServerLogScroller.ExtentHeight);
        }
    }

    private void SpelersLijstNaam_TextChanged(object sender, TextChangedEventArgs e)
    {
        var invalidChars = Path.GetInvalidFileNameChars();
        var fromEnd = this.SpelerslijstNaam.Text.Length - this.SpelerslijstNaam.SelectionStart - this.SpelerslijstNaam.SelectionLength;
        // Splitting on the invalid filename characters and joining the pieces removes every such
        // character, so the name can be used as a file name.
        this.SpelerslijstNaam.Text = string.Join("", this.SpelerslijstNaam.Text.Split(invalidChars));
        // Setting the text moves the caret, so it is put back as far from the end as the end of the
        // typed or pasted text was; a character removed before it moves it back by one.
        this.SpelerslijstNaam.SelectionStart = this.SpelerslijstNaam.Text.Length - fromEnd;
    }

    private void HelpBtn_Click(object sender, RoutedEventArgs e)
    {
        string url = "https://help.example/?top-category=draderio";

        ProcessStartInfo psi = new ProcessStartInfo(url)
        {
            UseShellExecute = true
        };

        // UseShellExecute is required on .NET 6 to open a URL in the default browser; without it
        // Process.Start tries to run the URL as an executable.
        Process.Start(psi);
    }
}
