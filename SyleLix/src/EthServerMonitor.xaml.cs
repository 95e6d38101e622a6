/*
 * Window that can reset the server's enable setting to 0 and save the configuration. Closing it
 * closes the whole application once the main window accepts.
 */
using System.ComponentModel;
using System.Windows;

namespace SyleLix
{
    /// <summary>
    /// Logica di interazione per EthServerMonitor.xaml
    /// </summary>
    public partial class EthServerMonitor : Window
    {
        private readonly MainWindow MyWindow;

        public EthServerMonitor(MainWindow _MyWindow)
        {
            MyWindow = _MyWindow;
            InitializeComponent();
        }

        private void BtnResetServer_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult YesNo = MessageBox.Show("RESET SERVER PARAMETER ENABLE MODE?", "SYLELIX",
                                                MessageBoxButton.YesNo, MessageBoxImage.Question,
                                                MessageBoxResult.Yes, MessageBoxOptions.ServiceNotification);

            if (YesNo == MessageBoxResult.No) return;

            // Writes 0 to the server's Enable value and saves the configuration immediately.
            MyWindow.MyVisionDirector.MyPxEthServer.Enable = 0;
            MyWindow.MyVisionDirector.SavePxVisionCfg();
        }

        private void BtnExit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Eth_Closing(object sender, CancelEventArgs e)
        {
            // If the main window refuses, this window stays open. Otherwise ForceClosing is set,
            // all connections are dropped and the main window is closed.
            if (!MyWindow.AcceptClosing())
            {
                e.Cancel = true;
                return;
            }
            else
            {
                MyWindow.ForceClosing = true;
                MyWindow.MyVisionDirector.DisconnectAll();
                MyWindow.Close();
                return;
            }
        }
    }
}
