/*
 * A small dialog that is owned by the window passed to its constructor. Clicking OK closes it.
 */
using System.Windows;

namespace VelviTecPro.Dialogs
{
    /// <summary>
    /// Interaction logic for AboutBox1.xaml
    /// </summary>
    public partial class AboutBox1 : Window
    {
        public AboutBox1(Window owner)
        {
            InitializeComponent();
            Owner = owner;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
