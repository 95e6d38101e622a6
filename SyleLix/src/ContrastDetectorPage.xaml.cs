/*
 * WPF page code-behind that keeps the main window it was created with and routes text typed into
 * its fields to a common input helper.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Emgu.CV;
using PxCameraManager;
using NorreVo;
using PxVisionDirector;
using FlowDirection = System.Windows.FlowDirection;


namespace SyleLix
{
    /// <summary>
    /// Interaction logic for ContrastDetectorPage.xaml
    /// </summary>
    public partial class ContrastDetectorPage
    {
        readonly MainWindow MyWindow;

        public ContrastDetectorPage(MainWindow _MyWindow)
        {
            MyWindow = _MyWindow;
            InitializeComponent();
        }


        /// <summary>
        /// PreviewTextInput fires before typed text reaches the box, so the helper can examine or
        /// cancel each input.
        /// </summary>
        private void Txt_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Utility.TxtDataInput(sender, e);
        }
    }
}
