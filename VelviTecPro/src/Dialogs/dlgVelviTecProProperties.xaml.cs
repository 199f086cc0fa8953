/*
 * Copies the saved settings into the dialog's fields when it is built and writes them back only
 * when OK finds a valid idle time. Defaults changes only the three folder fields and the click
 * sound field; nothing is saved until OK. Closing any other way leaves the settings as they were,
 * because only OK_Click assigns them.
 */
using System;
using System.Windows;
using VelviTecPro.Properties;

namespace VelviTecPro.Dialogs
{
    /// <summary>
    /// Edits the program's settings; OK saves them.
    /// </summary>
    public partial class dlgVelviTecProProperties : Window
    {
        private readonly string _startupFolder;

        /// <summary>
        /// startupFolder is kept for Defaults_Click, which appends "\Media", "\Templates",
        /// "\Programs" and "\Sounds\Click.wav" to it as given.
        /// </summary>
        public dlgVelviTecProProperties(string startupFolder)
        {
            InitializeComponent();
            _startupFolder = startupFolder;

            Settings settings = Settings.Default;
            MediaFolder.Text = settings.MediaFolder;
            TemplatesFolder.Text = settings.TemplatesFolder;
            ProgramsFolder.Text = settings.ProgramsFolder;
            DefaultTemplate.Text = settings.DefaultTemplate;
            ClickSound.Text = settings.ClickSound;
            // The idle time is shown as text, so OK_Click has to parse it back before it can save
            // anything.
            IdleTime.Text = settings.IdleTime.ToString();
            LoggingMode.Text = settings.LoggingMode;
            ClickAnimation.IsChecked = settings.ClickAnimation;
            ClickEvents.IsChecked = settings.ClickEvents;
            TouchEvents.IsChecked = settings.TouchEvents;
            AllEvents.IsChecked = settings.AllEvents;
            AutoStartServer.IsChecked = settings.AutoStartServer;
        }

        /// <summary>
        /// The default folders next to the program, as it creates them at its first start.
        /// </summary>
        private void Defaults_Click(object sender, RoutedEventArgs e)
        {
            MediaFolder.Text = _startupFolder + @"\Media";
            TemplatesFolder.Text = _startupFolder + @"\Templates";
            ProgramsFolder.Text = _startupFolder + @"\Programs";
            ClickSound.Text = _startupFolder + @"\Sounds\Click.wav";
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            int idleTime;
            // For example, "30" saves 30. "-5", "2.5" or an empty field shows the message and
            // returns, so the dialog stays open and nothing is saved.
            if (!int.TryParse(IdleTime.Text, out idleTime) || idleTime < 0)
            {
                MessageBox.Show(this, "Idle Time must be a whole number of seconds.");
                return;
            }

            Settings settings = Settings.Default;
            settings.MediaFolder = MediaFolder.Text;
            settings.TemplatesFolder = TemplatesFolder.Text;
            settings.ProgramsFolder = ProgramsFolder.Text;
            settings.DefaultTemplate = DefaultTemplate.Text;
            settings.ClickSound = ClickSound.Text;
            settings.IdleTime = idleTime;
            // A null Text is stored as an empty string rather than null.
            settings.LoggingMode = LoggingMode.Text ?? "";
            // IsChecked is a nullable bool, so an indeterminate box saves as false.
            settings.ClickAnimation = ClickAnimation.IsChecked == true;
            settings.ClickEvents = ClickEvents.IsChecked == true;
            settings.TouchEvents = TouchEvents.IsChecked == true;
            settings.AllEvents = AllEvents.IsChecked == true;
            settings.AutoStartServer = AutoStartServer.IsChecked == true;
            settings.Save();
            // Setting DialogResult closes the dialog and makes ShowDialog return true; the
            // settings were already saved on the line before.
            DialogResult = true;
        }
    }
}
