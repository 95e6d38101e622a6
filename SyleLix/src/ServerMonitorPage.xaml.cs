/*
 * Shows, on this page, the Ethernet server's connection state and last received command, using the
 * server held by the main window's vision director. The handlers update the labels through the
 * dispatcher with BeginInvoke, so the caller is not blocked and the labels change on the UI
 * thread.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using PxVisionDirector;

namespace SyleLix
{
    /// <summary>
    /// Lógica de interacción para ServerMonitorPage.xaml
    /// </summary>
    public partial class ServerMonitorPage : Page
    {
        readonly MainWindow MyWindow;
        public ServerMonitorPage(MainWindow _MyWindow)
        {
            MyWindow = _MyWindow;
            InitializeComponent();
            MyWindow.MyVisionDirector.MyPxEthServer.ConnectionTo += MyPxEthServer_ConnectionTo;
            MyWindow.MyVisionDirector.MyPxEthServer.DisconnectTo += MyPxEthServer_DisconnectTo;
            // Plain assignment, so this page replaces any command handler set before it.
            MyWindow.MyVisionDirector.MyPxEthServer.CommandReceived = Command;
            // Must follow InitializeComponent, which creates LblConnection.
            _InitConnection();
        }

        private void Command(string _Cmd)
        {
            LblStatus.Dispatcher.BeginInvoke(new Action(() =>
            {
                LblStatus.Content = "Command: " + _Cmd;
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        private void MyPxEthServer_DisconnectTo(object sender, string e)
        {
            LblConnection.Dispatcher.BeginInvoke(new Action(() =>
            {
                LblConnection.Content = "Disconnect To: "+e;
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        private void MyPxEthServer_ConnectionTo(object sender, string e)
        {
            LblConnection.Dispatcher.BeginInvoke(new Action(() =>
            {
                LblConnection.Content = "Connect To: " + e;
            }), System.Windows.Threading.DispatcherPriority.Background);
        }
        private void _InitConnection()
        {
            LblConnection.Content = "Wait Connection";
        }
    }
}
