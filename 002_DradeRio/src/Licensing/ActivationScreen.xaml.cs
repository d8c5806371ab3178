using System.Windows;
using DradeRio.core.Utils;
using LicenseSpring;

namespace DradeRio.Licensing;

/// <summary>
/// Activates a licence key. ShowDialog returns true only once a licence is activated; Annuleren
/// or closing the window returns false.
/// </summary>
public partial class ActivationScreen : Window
{
    public ActivationScreen()
    {
        InitializeComponent();
    }

    private void ActiverenBtn_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            LicenseManager.GetInstance().ActivateLicense(LicenseKeyTxt.Text);
            DialogResult = true;
        }
        catch (LicenseSpringException ex)
        {
            // The window stays open, so another key can be tried.
            MessageBoxHelper.ShowError(ex.Message, "Activatie error");
        }
    }
}
