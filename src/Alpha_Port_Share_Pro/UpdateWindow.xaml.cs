/*
 * Shows the current version, the offered version and the release notes, and opens the download URL
 * through the operating system's shell. UpdateStarted records whether opening the URL succeeded,
 * and the caller reads it once the dialog closes. In mandatory mode, the Later button is hidden
 * and its handler does nothing.
 */
using System;
using System.Windows;
using System.Diagnostics;

namespace AlphaPortSharePro
{
    public partial class UpdateWindow : Window
    {
        private readonly string _downloadUrl;
        private readonly bool _mandatory;

        public bool UpdateStarted { get; private set; } = false;

        public UpdateWindow(
            string currentVersion,
            string newVersion,
            string releaseNotes,
            string downloadUrl,
            bool mandatory)
        {
            InitializeComponent();

            _downloadUrl = downloadUrl;
            _mandatory = mandatory;

            CurrentVersionText.Text = currentVersion;
            NewVersionText.Text = newVersion;

            // Blank or whitespace-only notes are replaced with a generic line.
            ReleaseNotesText.Text =
                string.IsNullOrWhiteSpace(releaseNotes)
                ? "Performance improvements and bug fixes."
                : releaseNotes;

            if (_mandatory)
            {
                LaterButton.Visibility = Visibility.Collapsed;
                Title = "Alpha Port Share Pro — Update Required";
            }
        }

        private void UpdateButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With UseShellExecute, the URL is handed to its registered handler instead of
                // being run as an executable.
                Process.Start(new ProcessStartInfo
                {
                    FileName = _downloadUrl,
                    UseShellExecute = true
                });

                // This is set only when Start did not throw. On failure the flag stays false and
                // the window stays open, so the user can retry.
                UpdateStarted = true;

                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    this,
                    "Unable to open the update page.\n\n" + ex.Message,
                    "Update Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        private void LaterButton_Click(object sender, RoutedEventArgs e)
        {
            // Mandatory mode ignores this click, in line with the collapsed button.
            if (_mandatory)
                return;

            Close();
        }
    }
}
