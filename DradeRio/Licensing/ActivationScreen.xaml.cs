using System.Windows;
using DradeRio.core.Utils;
using LicenseSpring;

namespace DradeRio.Licensing;

/// <summary>
/// Activates a licence key. ShowDialog returns true once a licence is activated, or when a valid
/// trial goes on as it is; Annuleren or closing the window returns false.
/// </summary>
public partial class ActivationScreen : Window
{
    public ActivationScreen()
    {
        InitializeComponent();
        var license = LicenseManager.GetInstance().CurrentLicense();
        if (license != null && license.IsTrial() && license.IsValid())
            ProefversieBtn.Visibility = Visibility.Visible;
    }

    private void ProefversieBtn_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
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
