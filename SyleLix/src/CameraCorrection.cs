using System;
using System.Windows;
using System.Windows.Controls;
using Emgu.CV;
using Emgu.CV.Structure;

namespace SyleLix
{
    /// <summary>
    /// Camera correction tab: one SliderCorrection per entry of PxCamera.MatrixPar (fx, fy, skew,
    /// cx, cy, k1, k2, p1, p2, k3) and the EnableCameraCorrection switch. The camera undistorts
    /// every retrieved frame itself, so the live view shows each change on the next frame.
    /// </summary>
    public class CameraCorrection : BaseTab
    {
        private readonly MainWindow MyWindow;
        private SliderCorrection[] _SliderCorrection;
        private StandardButtons _BtnDef;
        private bool _Activate = false;

        public CameraCorrection(MainWindow _MyWindow) : base(_MyWindow)
        {
            MyWindow = _MyWindow;
            _SetSliders();
            _SetDefaultBtn();
            MyWindow.MenuClose += MyWindow_MenuClose;
        }

        private void MyWindow_MenuClose(object sender, EventArgs e)
        {
            if (Activate) Activate = false;
        }

        private CameraCorrectionPage MyPage => MyWindow.MyCameraCorrectionPage;

        private PxCameraManager.PxCamera MyPxCamera => MyWindow.MyVisionDirector.MyPxCamera;

        internal new bool Activate
        {
            get => _Activate;
            set
            {
                base.Activate = value;
                if (!value) _DisableEvents();
                else
                {
                    MyWindow.StartAll(StartCorrectionTest, MyWindow.CameraCorrectionTab);
                    // Written before the handlers are attached, so showing the state does not set
                    // it again.
                    MyPage.CheckEnableCorrection.IsChecked = MyPxCamera.EnableCameraCorrection;
                    _EnableEvents();
                }
                _Activate = value;
            }
        }

        private void CheckEnableCorrection_Checked(object sender, RoutedEventArgs e)
        {
            MyPxCamera.EnableCameraCorrection = true;
        }

        private void CheckEnableCorrection_Unchecked(object sender, RoutedEventArgs e)
        {
            MyPxCamera.EnableCameraCorrection = false;
        }

        private void _Exit()
        {
            Activate = false;
        }

        private void _Default()
        {
            SetDefault();
        }

        private void _SetDefaultBtn()
        {
            _BtnDef = new StandardButtons(MyWindow, MyPage.BtnDefGrid, _Exit, _Default);
        }

        /// <summary>
        /// Indexes follow MatrixPar: 0 fx, 1 fy, 2 skew, 3 cx, 4 cy, 5 k1, 6 k2, 7 p1, 8 p2, 9 k3.
        /// Focal lengths and the principal point are in pixels; the distortion terms are small
        /// factors, so they get fine steps and six decimals.
        /// </summary>
        private void _SetSliders()
        {
            Grid[] _Grids = { MyPage.GridFx, MyPage.GridFy, MyPage.GridSkew, MyPage.GridCx, MyPage.GridCy,
                MyPage.GridK1, MyPage.GridK2, MyPage.GridP1, MyPage.GridP2, MyPage.GridK3 };
            double[] _Min = { 0, 0, -1000, 0, 0, -10, -10, -1, -1, -10 };
            double[] _Max = { 10000, 10000, 1000, 10000, 10000, 10, 10, 1, 1, 10 };
            double[] _Inc = { 10, 10, 0.1, 1, 1, 0.001, 0.001, 0.0001, 0.0001, 0.001 };
            int[] _Round = { 2, 2, 3, 2, 2, 6, 6, 6, 6, 6 };
            _SliderCorrection = new SliderCorrection[_Grids.Length];
            for (int i = 0; i < _Grids.Length; i++)
                _SliderCorrection[i] = new SliderCorrection(MyWindow, _Grids[i], i, _Min[i], _Max[i], _Inc[i], _Round[i]);
        }

        /// <summary>
        /// Default is no correction: every distortion term and the skew at 0, the focal lengths at
        /// the frame width and the principal point at the frame centre. Each value goes through
        /// its row, which writes MatrixPar.
        /// </summary>
        internal void SetDefault()
        {
            double _W = MyPxCamera.CurrentFrameWidth;
            double _H = MyPxCamera.CurrentFrameHeight;
            double[] _Values = { _W, _W, 0, _W / 2, _H / 2, 0, 0, 0, 0, 0 };
            for (int i = 0; i < _Values.Length; i++)
            {
                _SliderCorrection[i].TxtVal.Text = _Values[i].ToString(MyWindow.NewProvider);
                _SliderCorrection[i].SetSliderByText();
            }
            MyPxCamera.EnableCameraCorrection = false;
            MyPage.CheckEnableCorrection.IsChecked = false;
        }

        internal void StartCorrectionTest()
        {
            Utility.StartTest(_GetFrames);
        }

        /// <summary>
        /// Shows the frame as the camera delivers it, already corrected when the correction is
        /// enabled; in multi-frame mode the window's captured frame is used.
        /// </summary>
        private void _GetFrames()
        {
            if (!Utility.MultiFrame)
                MyPxCamera.GetFrames(out MyWindow.FrameCapture);
            Image<Bgr, byte> _Image = MyWindow.FrameCapture.ToImage<Bgr, byte>();
            MyWindow.SaveOriginalImageOut = _Image.Clone();
            MyWindow.PutImageInVision(_Image);
        }

        private void _EnableEvents()
        {
            MyPage.CheckEnableCorrection.Checked += CheckEnableCorrection_Checked;
            MyPage.CheckEnableCorrection.Unchecked += CheckEnableCorrection_Unchecked;
        }

        private void _DisableEvents()
        {
            MyPage.CheckEnableCorrection.Checked -= CheckEnableCorrection_Checked;
            MyPage.CheckEnableCorrection.Unchecked -= CheckEnableCorrection_Unchecked;
        }
    }
}
