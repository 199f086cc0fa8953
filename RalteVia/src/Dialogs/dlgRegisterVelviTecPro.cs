using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace RalteVia.Dialogs
{
    /// <summary>
    /// The licence window. It shows this computer's serial number (to copy and send when buying a
    /// key) and takes a name and the product key. A key valid for PRO or LE is stored with the
    /// name under HKCU\Software\VelviTecPro\Registration, where QTPBorderFunctions reads them, and
    /// the window closes with true. Cancel leaves the program in demo mode.
    /// </summary>
    public class dlgRegisterVelviTecPro : Window
    {
        private const string RegistrationKey = "HKEY_CURRENT_USER\\Software\\VelviTecPro\\Registration";

        private TextBox tName;
        private TextBox tKey;

        public dlgRegisterVelviTecPro()
        {
            Title = "Register VelviTecPro";
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;

            StackPanel panel = new StackPanel();
            panel.Margin = new Thickness(12);

            TextBox tSerial = new TextBox();
            tSerial.Text = new QTPBorderFunctions().GetSerialNumber();
            tSerial.IsReadOnly = true;
            AddField(panel, "Serial Number", tSerial);

            tName = new TextBox();
            AddField(panel, "Registered To", tName);

            tKey = new TextBox();
            AddField(panel, "Product Key", tKey);

            StackPanel buttons = new StackPanel();
            buttons.Orientation = Orientation.Horizontal;
            buttons.HorizontalAlignment = HorizontalAlignment.Right;
            buttons.Margin = new Thickness(0, 12, 0, 0);

            Button bRegister = new Button();
            bRegister.Content = "Register";
            bRegister.IsDefault = true;
            bRegister.Width = 80;
            bRegister.Click += bRegister_Click;
            buttons.Children.Add(bRegister);

            // IsCancel closes the window with DialogResult false.
            Button bCancel = new Button();
            bCancel.Content = "Cancel";
            bCancel.IsCancel = true;
            bCancel.Width = 80;
            bCancel.Margin = new Thickness(8, 0, 0, 0);
            buttons.Children.Add(bCancel);

            panel.Children.Add(buttons);
            Content = panel;
            Loaded += (s, e) => tName.Focus();
        }

        private static void AddField(Panel panel, string label, TextBox box)
        {
            TextBlock caption = new TextBlock();
            caption.Text = label;
            caption.Margin = new Thickness(0, 6, 0, 2);
            box.Width = 300;
            panel.Children.Add(caption);
            panel.Children.Add(box);
        }

        /// <summary>
        /// Only the typed key is checked: isValid with an empty key would test the stored one.
        /// Dashes and case in the key do not matter.
        /// </summary>
        private void bRegister_Click(object sender, RoutedEventArgs e)
        {
            string key = tKey.Text.Trim();
            QTPBorderFunctions functions = new QTPBorderFunctions();

            if (key == "" || !(functions.isValid(key, LicenseType.PRO) || functions.isValid(key, LicenseType.LE)))
            {
                MessageBox.Show(this, "The product key is not valid for this computer.", Title,
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                tKey.Focus();
                return;
            }

            Registry.SetValue(RegistrationKey, "ProductKey", key);
            Registry.SetValue(RegistrationKey, "Registered To", tName.Text.Trim());
            DialogResult = true;
        }
    }
}
