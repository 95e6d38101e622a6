using System;
using System.Drawing;
using System.Windows.Media;
using Emgu.CV;
using Emgu.CV.Structure;

namespace SyleLix
{
    /// <summary>
    /// Histogram tab: on each test frame counts the pixel values of the frame, or of the camera
    /// region when one is set, and draws the blue, green, red and gray curves on the page.
    /// </summary>
    public class HistoGram : BaseTab
    {
        private readonly MainWindow MyWindow;
        private StandardButtons _BtnDef;
        private bool _Activate = false;
        /// <summary>
        /// Width -1 is no region, as the region manager writes it.
        /// </summary>
        private Rectangle _CameraRegion = new Rectangle(0, 0, -1, 0);
        private readonly System.Windows.Shapes.Polyline[] _Curves = new System.Windows.Shapes.Polyline[4];

        public HistoGram(MainWindow _MyWindow) : base(_MyWindow)
        {
            MyWindow = _MyWindow;
            // One curve per channel of HistoGramCounts: blue, green, red, gray.
            System.Windows.Media.Brush[] _Colors = { System.Windows.Media.Brushes.Blue, System.Windows.Media.Brushes.Green, System.Windows.Media.Brushes.Red, System.Windows.Media.Brushes.Black };
            for (int c = 0; c < _Curves.Length; c++)
            {
                _Curves[c] = new System.Windows.Shapes.Polyline { Stroke = _Colors[c], StrokeThickness = 1 };
                MyPage.CanvasHistoGram.Children.Add(_Curves[c]);
            }
            _BtnDef = new StandardButtons(MyWindow, MyPage.BtnDefGrid, _Exit, _Default);
            MyWindow.MenuClose += MyWindow_MenuClose;
        }

        private void MyWindow_MenuClose(object sender, EventArgs e)
        {
            if (Activate) Activate = false;
        }

        private HistoGramPage MyPage => MyWindow.MyHistoGramPage;

        internal new bool Activate
        {
            get => _Activate;
            set
            {
                base.Activate = value;
                if (value)
                {
                    MyWindow.StartAll(StartHistoGramTest, MyWindow.HistoGramTab);
                    // The histogram is of the unfiltered frame, so only the region is editable.
                    MyWindow.MyRegionManager.CameraRegionEnable = true;
                    MyWindow.MyRegionManager.WriteParRegion(_CameraRegion);
                    MyWindow.MyDrawCameraRegion = DrawCameraRegion;
                    MyWindow.SetCameraRegion = SetCameraRegion;
                    MyWindow.SetBorder = null;
                }
                _Activate = value;
            }
        }

        private void _Exit()
        {
            Activate = false;
        }

        /// <summary>
        /// Default is the whole frame.
        /// </summary>
        private void _Default()
        {
            _CameraRegion = new Rectangle(0, 0, -1, 0);
            MyWindow.MyRegionManager.WriteParRegion(_CameraRegion);
        }

        internal bool SetCameraRegion()
        {
            Rectangle _Rect;
            if (!MyWindow.MyRegionManager.PutRegion(out _Rect)) return false;
            _CameraRegion = _Rect;
            return true;
        }

        internal void DrawCameraRegion()
        {
            MyWindow.MyRegionManager.DrawCameraRegion(_CameraRegion);
        }

        internal void StartHistoGramTest()
        {
            Utility.StartTest(_GetFrames);
        }

        /// <summary>
        /// In multi-frame mode the window's captured frame is counted; otherwise the camera grabs
        /// one. An exception only drops that frame.
        /// </summary>
        private void _GetFrames()
        {
            try
            {
                if (!Utility.MultiFrame)
                    MyWindow.MyVisionDirector.MyPxCamera.GetFrames(out MyWindow.FrameCapture);
                MyWindow.GetDataFrame(MyWindow.FrameCapture, out Image<Bgr, byte> _Image);
                int[][] _Counts = HistoGramCounts.GetCounts(_Image, _CameraRegion);
                MyWindow.MyRegionManager.DrawCameraRegionInImage(ref _Image, _CameraRegion);
                MyWindow.PutImageInVision(_Image);
                MyPage.CanvasHistoGram.Dispatcher.BeginInvoke(new Action(() => _ShowHistoGram(_Counts)),
                    System.Windows.Threading.DispatcherPriority.Background);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Scales the curves to the canvas: bin v at x = v * width / 256, the highest count of
        /// any channel at the top. The labels give the gray statistics.
        /// </summary>
        private void _ShowHistoGram(int[][] _Counts)
        {
            double _W = MyPage.CanvasHistoGram.ActualWidth;
            double _H = MyPage.CanvasHistoGram.ActualHeight;
            int _Max = 1;
            foreach (int[] _Channel in _Counts)
                foreach (int _Count in _Channel)
                    if (_Count > _Max) _Max = _Count;
            for (int c = 0; c < _Curves.Length; c++)
            {
                PointCollection _Points = new PointCollection(256);
                for (int v = 0; v < 256; v++)
                    _Points.Add(new System.Windows.Point(v * _W / 256, _H - _Counts[c][v] * _H / _Max));
                _Curves[c].Points = _Points;
            }
            HistoGramCounts.GetStats(_Counts[3], out int _Total, out double _Mean, out int _Min, out int _MaxValue);
            MyPage.LblPixelsValue.Content = _Total.ToString();
            MyPage.LblMeanValue.Content = Math.Round(_Mean, 2).ToString(MyWindow.NewProvider);
            MyPage.LblMinValue.Content = _Min.ToString();
            MyPage.LblMaxValue.Content = _MaxValue.ToString();
        }
    }
}
