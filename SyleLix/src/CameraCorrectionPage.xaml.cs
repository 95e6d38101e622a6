using System.Windows.Controls;

namespace SyleLix
{
    /// <summary>
    /// CameraCorrectionPage: one row per camera correction term; CameraCorrection fills each row
    /// with a SliderCorrection (columns: Inc label, step, minus, slider, plus, value).
    /// </summary>
    public partial class CameraCorrectionPage : Page
    {
        private readonly MainWindow MyWindow;

        public CameraCorrectionPage(MainWindow _MyWindow)
        {
            MyWindow = _MyWindow;
            InitializeComponent();
        }
    }
}
