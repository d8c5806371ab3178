// Stand-in for the LicenseSpring client, which NuGet does not serve here. It stands for a licence
// server that always refuses: no licence is stored, and activating any key fails.
namespace LicenseSpring;

public record Configuration(string ApiKey, string SharedKey, string ProductCode);

public class LicenseSpringException : Exception
{
    public LicenseSpringException(string message) : base(message)
    {
    }
}

public interface ILicense
{
    bool IsTrial();
    bool IsValid();
    void LocalCheck();
    int DaysRemaining();
}

public interface ILicenseManager
{
    void Initialize(Configuration configuration);
    ILicense? CurrentLicense();
    ILicense ActivateLicense(string licenseKey);
}

public class LicenseManager : ILicenseManager
{
    private static readonly LicenseManager Instance = new();

    public static ILicenseManager GetInstance() => Instance;

    public void Initialize(Configuration configuration)
    {
    }

    public ILicense? CurrentLicense() => null;

    public ILicense ActivateLicense(string licenseKey) =>
        throw new LicenseSpringException("De licentieserver heeft deze licentiesleutel geweigerd.");
}
