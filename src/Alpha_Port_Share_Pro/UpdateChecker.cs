/*
 * Fetches a JSON update manifest over HTTP, checks its success flag, product name and fields, then
 * compares the offered version with the running entry assembly's version. When the offer is newer,
 * it shows an UpdateWindow as a modal dialog owned by the caller's window and reads back whether
 * the user opened the download. Failures are reported only through the optional log callback, and
 * the check then ends without any dialog. If the update is mandatory and the dialog closes without
 * the download being started, the application is shut down.
 */
using System;
using System.Net.Http;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;


namespace AlphaPortSharePro
{
    public static class UpdateChecker
    {
        /// <summary>
        /// When the environment variable is set, it replaces the built-in endpoint. The value is
        /// read once, when the class is first initialized.
        /// </summary>
        private static readonly string UpdateApiUrl =
            Environment.GetEnvironmentVariable("ALPHAPORTSHAREPRO_UPDATE_URL") ??
            "https://updates.example/license/update.php";

        private const string ProductName = "AlphaPortSharePro";

        public static async Task CheckAsync(Window owner, Action<string>? log = null)
        {
            try
            {
                using var http = new HttpClient();
                // When this timeout expires, the request surfaces as a TaskCanceledException,
                // which is caught below with its own log message.
                http.Timeout = TimeSpan.FromSeconds(8);
                http.DefaultRequestHeaders.UserAgent.ParseAdd(
                    "AlphaPortSharePro/UpdateChecker");

                string json = await http.GetStringAsync(UpdateApiUrl);

                using var doc = JsonDocument.Parse(json);
                var root = doc.RootElement;

                // A missing or false "success" ends the check without a log line. A non-boolean
                // value throws and lands in the general catch.
                if (!root.TryGetProperty("success", out var successValue) ||
                    !successValue.GetBoolean())
                    return;

                // The product name is compared case-insensitively, so "alphaportsharepro" also
                // passes.
                if (!root.TryGetProperty("product", out var productValue) ||
                    !string.Equals(
                        productValue.GetString(),
                        ProductName,
                        StringComparison.OrdinalIgnoreCase))
                    return;

                string? latestVersion =
                    root.TryGetProperty("version", out var v)
                        ? v.GetString() : null;

                string? downloadUrl =
                    root.TryGetProperty("download_url", out var d)
                        ? d.GetString() : null;

                // GetString returns null for a JSON null, which is why the constructor call below
                // still applies ?? "".
                string? releaseNotes =
                    root.TryGetProperty("release_notes", out var n)
                        ? n.GetString() : "";

                bool mandatory =
                    root.TryGetProperty("mandatory", out var m) &&
                    m.GetBoolean();

                if (string.IsNullOrWhiteSpace(latestVersion) ||
                    string.IsNullOrWhiteSpace(downloadUrl))
                    return;

                // Only absolute https URLs pass. An http link or a relative path is rejected and
                // logged.
                if (!Uri.TryCreate(downloadUrl, UriKind.Absolute,
                    out var uri) || uri.Scheme != Uri.UriSchemeHttps)
                {
                    log?.Invoke("[UPDATE] Invalid update URL.");
                    return;
                }

                // This fallback is used when there is no entry assembly or it carries no version.
                Version current =
                    Assembly.GetEntryAssembly()?.GetName().Version ??
                    new Version(1, 8, 0, 0);

                // For example, " v2.1.0 " normalizes to "2.1.0" and parses.
                if (!Version.TryParse(
                        NormalizeVersion(latestVersion),
                        out Version? latest))
                {
                    log?.Invoke(
                        "[UPDATE] Invalid version returned by server.");
                    return;
                }

                if (latest <= current)
                {
                    log?.Invoke(
                        "[UPDATE] You are using the latest version " +
                        $"({current}).");
                    return;
                }

                log?.Invoke("[UPDATE] New version available: " + latestVersion);

                var win = new UpdateWindow(
                    current.ToString(),
                    latestVersion,
                    releaseNotes ?? "",
                    downloadUrl,
                    mandatory)
                {
                    Owner = owner
                };

                // The call blocks until the window closes, so UpdateStarted is read only after the
                // user's choice.
                win.ShowDialog();

                if (win.UpdateStarted)
                    log?.Invoke("[UPDATE] Update download page opened.");

                // The mandatory case can still reach here without a download, for example when the
                // window is closed from its title bar.
                if (mandatory && !win.UpdateStarted)
                    Application.Current.Shutdown();
            }
            catch (HttpRequestException ex)
            {
                log?.Invoke("[UPDATE] Update server unavailable: " + ex.Message);
            }
            catch (TaskCanceledException)
            {
                log?.Invoke("[UPDATE] Update check timed out.");
            }
            catch (Exception ex)
            {
                log?.Invoke("[UPDATE] Check failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Trims whitespace and strips a single leading v or V. Any other prefix is left for
        /// Version.TryParse to reject.
        /// </summary>
        private static string NormalizeVersion(string value)
        {
            value = value.Trim();

            if (value.StartsWith("v",
                    StringComparison.OrdinalIgnoreCase))
                value = value.Substring(1);

            return value;
        }
    }
}
