// Stand-in for Syncfusion.Licensing, which NuGet does not serve here: registering a key unlocks nothing.
namespace Syncfusion.Licensing;

public static class SyncfusionLicenseProvider
{
    public static void RegisterLicense(string licenseKey)
    {
    }
}
