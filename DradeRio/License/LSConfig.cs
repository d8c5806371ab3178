/*
 * Supplies the LicenseSpring client configuration: the API key, shared key and product code, in
 * that order.
 */
using LicenseSpring;

namespace DradeRio.License;

public static class LSConfig
{
    public static Configuration CreateConfiguration() =>
        new("YOUR-LICENSESPRING-API-KEY", "YOUR-LICENSESPRING-SHARED-KEY", "YOUR-LICENSESPRING-PRODUCT-CODE");
}
