// Stand-in for NetSparkleUpdater.SparkleUpdater and NetSparkleUpdater.UI.WPF, which NuGet does not
// serve here: it reads the appcast (an RSS feed whose enclosures carry sparkle:version), shows the
// updates found in a plain message box that offers the newest, and opens its download in the browser.
using System.Diagnostics;
using System.Drawing;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using NetSparkleUpdater.Enums;
using NetSparkleUpdater.SignatureVerifiers;
using NetSparkleUpdater.UI.WPF;

namespace NetSparkleUpdater.Enums
{
    public enum UpdateStatus
    {
        UpdateAvailable,
        UpdateNotAvailable,
        UserSkipped,
        CouldNotDetermine
    }

    public enum SecurityMode
    {
        OnlyVerifySoftwareDownloads
    }
}

namespace NetSparkleUpdater.Interfaces
{
    public interface IUpdateAvailable
    {
    }
}

namespace NetSparkleUpdater.SignatureVerifiers
{
    /// <summary>Only holds its settings: the stand-in checks no signature.</summary>
    public record Ed25519Checker(SecurityMode Mode, string PublicKey, string PublicKeyFile);
}

namespace NetSparkleUpdater
{
    public record AppCastItem(string Title, Version Version, string DownloadLink);

    public record UpdateInfo(UpdateStatus Status, List<AppCastItem> Updates);

    public class SparkleUpdater
    {
        private static readonly XNamespace Sparkle = "http://www.andymatuschak.org/xml-namespaces/sparkle";
        private readonly string _appcastUrl;
        private List<AppCastItem> _updates = new();

        /// <summary>
        /// The signature verifier is dropped, so neither the appcast nor a download is checked,
        /// unlike NetSparkle, which verifies their signatures under its security mode.
        /// </summary>
        public SparkleUpdater(string appcastUrl, Ed25519Checker signatureVerifier) => _appcastUrl = appcastUrl;

        /// <summary>
        /// Stored but never read in this stub; in NetSparkle this factory builds the update and
        /// download windows.
        /// </summary>
        public UIFactory? UIFactory { get; set; }
        public SecurityProtocolType SecurityProtocolType { get; set; }

        /// <summary>The appcast's items newer than the running program, newest first.</summary>
        public async Task<UpdateInfo> CheckForUpdatesQuietly()
        {
            try
            {
                using var client = new HttpClient();
                var appcast = XDocument.Parse(await client.GetStringAsync(_appcastUrl));
                var running = Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(0, 0);
                _updates = appcast.Descendants("item")
                    .Select(item => (Title: (string?)item.Element("title") ?? "", Enclosure: item.Element("enclosure")!))
                    .Select(i => new AppCastItem(i.Title, Version.Parse((string)i.Enclosure.Attribute(Sparkle + "version")!),
                        (string)i.Enclosure.Attribute("url")!))
                    .Where(update => update.Version > running)
                    .OrderByDescending(update => update.Version)
                    .ToList();
                return new UpdateInfo(_updates.Count > 0 ? UpdateStatus.UpdateAvailable : UpdateStatus.UpdateNotAvailable, _updates);
            }
            catch (Exception)
            {
                return new UpdateInfo(UpdateStatus.CouldNotDetermine, new());
            }
        }

        /// <summary>Lists the updates found by the last check and offers to download the newest.</summary>
        public void ShowUpdateNeededUI()
        {
            var list = string.Join(Environment.NewLine, _updates.Select(update => $"{update.Title} ({update.Version})"));
            if (_updates.Count > 0 && MessageBox.Show(list + Environment.NewLine + Environment.NewLine + "Nieuwste update downloaden?",
                    "Updates", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
                InitAndBeginDownload(_updates[0]);
        }

        public void InitAndBeginDownload(AppCastItem item) =>
            Process.Start(new ProcessStartInfo(item.DownloadLink) { UseShellExecute = true });
    }
}

namespace NetSparkleUpdater.UI.WPF
{
    public class UIFactory
    {
        public UIFactory(ImageSource applicationIcon) => ApplicationIcon = applicationIcon;

        public ImageSource ApplicationIcon { get; }
        public bool HideSkipButton { get; set; }
    }

    public static class IconUtilities
    {
        public static ImageSource ToImageSource(Icon icon) =>
            Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
    }
}
