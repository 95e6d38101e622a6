/*
 * Runs the barcode-reading tab. Activating it stops other work, starts a capture loop that calls
 * _GetFrames for each frame, and registers this tab's region and border handlers on the main
 * window. Each frame goes to the reader, and the decoded result is shown both on the page labels
 * and on the image in the vision view. The reader's settings are copied into the page controls
 * before the handlers are attached, and the handlers are detached again on deactivation, so the
 * page and the reader stay in step only while the tab is active.
 */
using System;
using System.Drawing;
using System.Windows;
using Emgu.CV;
using Emgu.CV.Structure;
using System.Windows.Threading;


namespace SyleLix
{
    public class BarCodeReader: BaseTab
    {
        private readonly MainWindow MyWindow;
        /// <summary>
        /// Owns the Exit and Default buttons in the page's button grid; built in the constructor,
        /// so MyWindow.MyBarCodeReaderPage must already exist when this class is created.
        /// </summary>
        StandardButtons _BtnDef;
        private Mat _FrameCapture;
        private bool _Activate;
        /// <summary>
        /// Latest decode result, written by _GetFrames and read by _DrawCode; null means nothing
        /// was decoded.
        /// </summary>
        private NorreVo.PxBarCodeResult _Result;
        public BarCodeReader(MainWindow _MyWindow):base(_MyWindow)
        {
            MyWindow = _MyWindow;
            _FrameCapture = new Mat();
            _SetDefaultBtn();
            // Closing the window menu deactivates this tab, which releases the capture and the
            // handlers.
            MyWindow.MenuClose += MyWindow_MenuClose;

        }
        private void CheckAutoRotate_Click(object sender, RoutedEventArgs e)
        {
            MyPxBarCodeReader.AutoRotate = MyPage.CheckAutoRotate.IsChecked.Value;
        }

        private void MyWindow_MenuClose(object sender, EventArgs e)
        {
            if (Activate) Activate = false;
        }
        /// <summary>
        /// The setter calls base.Activate first. On true that stops any running capture and closes
        /// the menus before this tab starts its own work; on false it stops everything and clears
        /// the shared mouse and redraw callbacks.
        /// </summary>
        internal bool Activate
        {
            get => _Activate;
            set
            {
                base.Activate = value;
                if (!value) _DisableEvents();
                else
                {

                    // BarCodeReaderTest is handed over as the per-frame work for this tab.
                    MyWindow.StartAll(BarCodeReaderTest, MyWindow.BarCodeReaderTab);
                    _SetParamatersValues();
                    MyWindow.AllFilters = true;
                    // These delegates let the window's shared region and border controls act on
                    // this reader while the tab is active.
                    MyWindow.MyDrawCameraRegion = DrawCameraRegion;
                    MyWindow.SetCameraRegion = SetCameraRegion;
                    MyWindow.SetBorder = SetBorder;
                    _ResetTextData();
                }
                _Activate = value;
            }
        }

        private BarCodeReaderPage MyPage => MyWindow.MyBarCodeReaderPage;
        private NorreVo.PxBarCodeReader MyPxBarCodeReader => MyWindow.MyVisionDirector.MyPxCore.MyPxBarCodeReader;
        void _ResetTextData()
        {

            MyPage.LblCodeRead.Content = "****";
            MyPage.LblFormatValue.Content = "****";
            MyPage.LblTypes.Content = "";
            MyPage.LblValues.Content = "";
        }

        /// <summary>
        /// Reads the border from the window's text boxes, where BorderManager clamps it, and stores
        /// it on the reader; false leaves the reader's border unchanged.
        /// </summary>
        internal bool SetBorder()
        {
            if (!MyWindow.MyBorderManager.PutBorder(out NorreVo.PxBorder _Border)) return false;
            MyPxBarCodeReader.Border = _Border;
            return true;
        }
        /// <summary>
        /// The camera region is applied only if RegionManager accepts the typed values.
        /// </summary>
        internal bool SetCameraRegion()
        {
            bool _Ok = MyWindow.MyRegionManager.PutRegion(out Rectangle _CameraRegion);
            if (!_Ok) return false;
            MyPxBarCodeReader.CameraRegion = _CameraRegion;
            return true;

        }
        internal void DrawCameraRegion()
        {
            MyWindow.MyRegionManager.DrawCameraRegion(MyPxBarCodeReader.CameraRegion);
        }
        internal void BarCodeReaderTest()
        {
            Utility.StartTest(_GetFrames);
        }
        /// <summary>
        /// In multi-frame mode, the frame the window already captured is passed in for decoding.
        /// Otherwise the reader grabs its own frame. Either way, _Frame ends up holding the frame
        /// to display. Any exception drops that frame silently, so the loop carries on with the
        /// next one.
        /// </summary>
        void _GetFrames()
        {
            try
            {
                Mat _Frame = new Mat();
                if (Utility.MultiFrame)
                {
                    _FrameCapture = MyWindow.FrameCapture;
                    _Frame = _FrameCapture;
                    MyWindow.MyVisionDirector.MyBarCodeReader.GetBarCode(_Frame, out _Result, out _Frame);
                }
                else MyWindow.MyVisionDirector.MyBarCodeReader.GetBarCode(out _Result, out _Frame);
                // Converts the frame to a colour image, then overlays the decoded text and the
                // camera region before showing it.
                MyWindow.GetDataFrame(_Frame, out Image<Bgr, Byte> _ImgeOut);
                _DrawCode(ref _ImgeOut);
                MyWindow.MyRegionManager.DrawCameraRegionInImage(ref _ImgeOut, MyPxBarCodeReader.CameraRegion);
                MyWindow.PutImageInVision(_ImgeOut);
            }
            catch { }
        }
        void _DrawCode(ref Image<Bgr, Byte> _ImageOut)
        {
            // Placeholder texts shown when no barcode was decoded in this frame.
            string _TxtCode = "NO FOUND";
            string _FormatValue = "***";
            string _AddValues = "***";
            string _AddTypes = "***";
            if (_Result != null)
            {
                _TxtCode = _Result.ResultCode;
                _FormatValue = _Result.BarCodeFormat;
                _AddValues = "";
                _AddTypes = "";
                // Pairs TypesName[i] with TypesValues[i], one per line, so the two labels line up
                // row by row; TypesValues is read at every index of TypesName.
                for (int i = 0; i < _Result.TypesName.Length; i++)
                {
                    _AddTypes += _Result.TypesName[i] + "\n";
                    _AddValues += _Result.TypesValues[i] + "\n";
                }
                // A WPF Label treats a single underscore as an access-key marker, so each
                // underscore is doubled to show it literally; for example "EAN_13" becomes
                // "EAN__13".
                _AddTypes = _AddTypes.Replace("_", "__");
                _AddValues = _AddValues.Replace("_", "__");
                _TxtCode = _TxtCode.Replace("_", "__");
                _FormatValue = _FormatValue.Replace("_", "__");
            }
            // Posted at Background priority through the label's dispatcher so the update runs on
            // the UI thread, whatever thread produced the frame.
            MyPage.LblCodeRead.Dispatcher.BeginInvoke(new Action(() =>
            {
                MyPage.LblCodeRead.Content = _TxtCode;
                MyPage.LblFormatValue.Content = _FormatValue;
                MyPage.LblTypes.Content = _AddTypes;
                MyPage.LblValues.Content = _AddValues;
            }), DispatcherPriority.Background);
        }
        void _DisableEvents()
        {
            MyWindow.DisableEvents();
            MyPage.CheckAutoRotate.Click -= CheckAutoRotate_Click;
        }
        void _EnableEvents()
        {
            MyWindow.EnableEvents();
            MyPage.CheckAutoRotate.Click += CheckAutoRotate_Click;
        }
        /// <summary>
        /// Controls are filled from the reader before the handlers are attached, so a handler only
        /// ever sees values the reader already holds.
        /// </summary>
        void _SetParamatersValues()
        {
            _SetBarCodeParametersValues();
            _EnableEvents();
        }

        void _SetBarCodeParametersValues()
        {
            
            MyWindow.SetFilterPar();
            MyWindow.MyRegionManager.WriteParRegion(MyPxBarCodeReader.CameraRegion);
             MyWindow.MyBorderManager.WriteParBorder( MyPxBarCodeReader.Border);
            MyPage.CheckAutoRotate.IsChecked = MyPxBarCodeReader.AutoRotate;
        }

        #region Function to set Btn standard
        void _Exit()
        {
            Activate = false;
        }
        void _Default()
        {
            _SetDefaultBarCode();
        }

        void _SetDefaultBarCode()
        {
            // Handlers are detached while the reader is reset to its defaults and the controls are
            // rewritten, then attached again.
            _DisableEvents();
            MyPxBarCodeReader.SetDefault();
            _SetBarCodeParametersValues();
            _EnableEvents();
        }
        void _SetDefaultBtn()
        {
            _BtnDef = new StandardButtons(MyWindow, MyPage.BtnDefGrid,
            _Exit, _Default);

        }
        #endregion
    }
}
