/*
 * Once the window has loaded, it awaits UpdateChecker.CheckAsync and hands it the Log callback,
 * which adds each message as a new line of LogText.
 */
using System;
using System.Windows;

namespace AlphaPortSharePro
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            await UpdateChecker.CheckAsync(this, Log);
        }

        private void Log(string message)
        {
            LogText.AppendText(message + Environment.NewLine);
            // Scrolls so the newest message stays visible.
            LogText.ScrollToEnd();
        }
    }
}
