/*
 * A camera setup dialog that lists DirectShow video input devices, offers one capture DLL and
 * prefills the IP address from the main window's camera object. Saving copies these choices onto
 * that camera object and asks the user to confirm. On confirmation it writes the configuration and
 * closes the main window.
 */
namespace SyleLix
{
	using DirectShowLib;
	using System.Windows;
	using System.Windows.Controls;

	public partial class NoCameraFound : Window
	{
		private readonly MainWindow MainWindow;

		public NoCameraFound(MainWindow _MainWindow)
		{
			// Assigned before the loaders run, since _LoadIp reads the camera through it.
			this.MainWindow = _MainWindow;
			this.InitializeComponent();
			this._LoadCameras();
			this._LoadDll();
			this._LoadIp();
		}

		private void BtnExitCameraSetting_Click(object sender, RoutedEventArgs e)
		{
			base.DialogResult = false;
			base.Close();
		}

		private void BtnSaveCameraSetting_Click(object sender, RoutedEventArgs e)
		{
			this._Save();
		}

		private void _LoadCameras()
		{
			this.ComboCameraFound.Items.Clear();
			// Only device names are stored, so two devices with the same name appear as identical
			// entries.
			foreach (DsDevice device in DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice))
			{
				this.ComboCameraFound.Items.Add(device.Name);
			}
			// With no devices nothing is selected, and Save then stores the combo's unselected
			// text as the camera name.
			if (this.ComboCameraFound.Items.Count > 0)
			{
				this.ComboCameraFound.SelectedIndex = 0;
			}
		}

		private void _LoadDll()
		{
			this.ComboDll.Items.Clear();
			this.ComboDll.Items.Add("PxPlusCamera.dll");
			this.ComboDll.SelectedIndex = 0;
		}

		private void _LoadIp()
		{
			this.TxtIpAddr.Text = this.MainWindow.MyVisionDirector.MyPxCamera.CameraIpAddress;
		}

		private void _Save()
		{
			this.MainWindow.MyVisionDirector.MyPxCamera.CameraName = this.ComboCameraFound.Text;
			this.MainWindow.MyVisionDirector.MyPxCamera.CameraIpAddress = this.TxtIpAddr.Text;
			this.MainWindow.MyVisionDirector.MyPxCamera.DllPath = this.ComboDll.Text;
			// For example, "PxPlusCamera.dll" becomes "PxPlusCamera", giving the namespace
			// "PxPlusCamera.PxVideoCapture".
			string str = System.IO.Path.GetFileNameWithoutExtension(this.ComboDll.Text);
			this.MainWindow.MyVisionDirector.MyPxCamera.DllNameSpace = str + ".PxVideoCapture";
			if (this.MainWindow.MyVisionDirector.MyPxCamera.DllPath == "PxPlusCamera.dll")
			{
				this.MainWindow.MyVisionDirector.MyPxCamera.SetIpAddr(this.MainWindow.MyVisionDirector.MyPxCamera.CameraIpAddress);
			}
			// The camera object already holds the new values here, so answering No leaves them
			// applied in memory without SavePxVisionCfg writing them.
			base.DialogResult = true;
			MessageBoxResult result = MessageBox.Show("For save the configuration, Application will be in Shut Down\nSave the new configuration?", "SYLELIX", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes, MessageBoxOptions.ServiceNotification);
			if (result == MessageBoxResult.Yes)
			{
				this.MainWindow.MyVisionDirector.SavePxVisionCfg();
				this.MainWindow.ForceClosing = true;
				this.MainWindow.Close();
			}
			base.Close();
		}
	}
}
