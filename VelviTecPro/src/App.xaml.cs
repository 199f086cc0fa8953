using System.Windows;

namespace VelviTecPro
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The command-line arguments; null when there are none.
        /// </summary>
        public static string[] mArgs;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            if (e.Args != null && e.Args.Length > 0)
                mArgs = e.Args;
        }
    }
}
