using System.Windows;

namespace SyleLix
{
    /// <summary>
    /// Starts MainWindow, which reads the command line and opens the start dialog itself. The
    /// window may close itself in its constructor (start cancelled) or hide itself behind the
    /// server monitor (server modes 2 and 3), so the program ends when its last window closes.
    /// </summary>
    public partial class App : Application
    {
        private void App_Startup(object sender, StartupEventArgs e)
        {
            // ShutdownMode stays OnExplicitShutdown while the constructor opens and closes its
            // dialogs, so closing them does not end the program.
            SyleLix.MainWindow _Main = new SyleLix.MainWindow();
            bool _Open = false;
            foreach (Window _W in Windows) if (_W == _Main) _Open = true;
            if (!_Open)
            {
                Shutdown();
                return;
            }
            MainWindow = _Main;
            ShutdownMode = ShutdownMode.OnLastWindowClose;
            if (_Main.Visibility != Visibility.Hidden) _Main.Show();
        }
    }
}
