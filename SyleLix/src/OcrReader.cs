/*
 * Runs an OCR test tab. Turning Activate on starts a capture loop through MainWindow.StartAll with
 * OcrReaderTest. It then copies the reader's stored settings into the page, attaches the page and
 * window events only after that, and hands region and border callbacks to the window. Each frame
 * in _GetFrames is read through the vision director's OCR reader, converted, annotated and shown.
 * _DrawCode updates the counters and posts results to the labels. Turning Activate off, via the
 * exit delegate or the window's MenuClose, detaches the same events.
 */
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.OCR;
using Emgu.CV.Structure;
using NorreVo;
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace SyleLix {
    public class OcrReader : BaseTab {
        private readonly MainWindow MyWindow;
        private StandardButtons _BtnDef;
        private SliderSetting _SliderScore;
        private Mat _FrameCapture;
        /// <summary>
        /// Backs Activate and is written only at the end of the setter, so the getter reports the
        /// old state while the setter runs.
        /// </summary>
        private bool _Activate;
        private PxOcrResult _Result;
        /// <summary>
        /// _TotalAcq counts frames that got through _GetFrames; _AcqOk and _AcqErr count results
        /// with and without OCR text. All three return to zero in _ResetData when CaptureStartStop
        /// passes true.
        /// </summary>
        private int _TotalAcq;
        private int _AcqOk;
        private int _AcqErr;
        public OcrReader(MainWindow _MyWindow) : base(_MyWindow) {
            MyWindow = _MyWindow;
            _FrameCapture = new Mat();
            _SetDefaultBtn();
            _SetSlider();
            _SetCombo();
            MyWindow.MenuClose += MyWindow_MenuClose;
        }
        private void MyWindow_CaptureStartStop(object sender, bool e) {
            if (e)
                _ResetData();
        }

        /// <summary>
        /// The index is cast straight to OcrEngineMode, so the items added in _SetCombo must stay
        /// in the enum's numeric order, 0 to 3. Both combo handlers set InitOcr after changing a
        /// setting.
        /// </summary>
        private void CmbEngineMode_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            MyPxOcrReader.EngineMode = (OcrEngineMode)MyPage.CmbEngineMode.SelectedIndex;
            MyPxOcrReader.InitOcr = true;
        }

        /// <summary>
        /// With nothing selected SelectedItem is null, so the combo's typed Text is used instead.
        /// </summary>
        private void CmbLanguage_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            MyPxOcrReader.Language = MyPage.CmbLanguage.SelectedItem?.ToString() ?? MyPage.CmbLanguage.Text;
            MyPxOcrReader.InitOcr = true;
        }
        private void MyWindow_MenuClose(object sender, EventArgs e) {
            if (Activate)
                Activate = false;
        }
        internal bool Activate {
            get {
                return _Activate;
            }
            set {
                base.Activate = value;
                if (!value)
                    _DisableEvents();
                else {
                    // Settings are written to the controls before _SetParamatersValues attaches
                    // events, so those writes do not run the combo handlers.
                    MyWindow.StartAll(new MainWindow.StartTestD(OcrReaderTest), MyWindow.OcrReaderTab);
                    _SetParamatersValues();
                    MyWindow.AllFilters = true;
                    MyWindow.MyDrawCameraRegion = DrawCameraRegion;
                    MyWindow.SetCameraRegion = SetCameraRegion;
                    MyWindow.SetBorder = SetBorder;
                    _ResetTextData();
                }
                _Activate = value;
            }
        }
        private OcrReaderPage MyPage {
            get {
                return MyWindow.MyOcrReaderPage;
            }
        }
        private PxOcrReader MyPxOcrReader {
            get {
                return MyWindow.MyVisionDirector.MyPxCore.MyPxOcrReader;
            }
        }

        private void _SetSlider() {
            _SliderScore = new SliderSetting(MyWindow, MyPxOcrReader, MyPage.GridScore, nameof(MyPxOcrReader.ScoreOk), nameof(MyPxOcrReader.ScoreOk),
              0, 100.0, 1, 0);
        }
        private void _ResetData() {
            _TotalAcq = _AcqOk = _AcqErr = 0;
            Utility.ResetInternalData();
        }
        private void _SetCombo() {
            MyPage.CmbLanguage.Items.Add("ita");
            MyPage.CmbLanguage.Items.Add("eng");
            MyPage.CmbLanguage.Items.Add("deu");
            MyPage.CmbLanguage.Items.Add("deu_frak");
            MyPage.CmbLanguage.Items.Add("fra");
            MyPage.CmbEngineMode.Items.Add("TesseractOnly");
            MyPage.CmbEngineMode.Items.Add("LSTMOnly");
            MyPage.CmbEngineMode.Items.Add("TesseractLSTMCombined");
            MyPage.CmbEngineMode.Items.Add("Default");
        }


        private void _ResetTextData() {
            MyPage.LblResult.Text = "****";
        }


        /// <summary>
        /// The reader's Border is replaced only when PutBorder succeeds; on false the old border
        /// stays. SetCameraRegion follows the same pattern.
        /// </summary>
        internal bool SetBorder() {
            if (!MyWindow.MyBorderManager.PutBorder(out PxBorder _Border))
                return false;
            MyPxOcrReader.Border = _Border;
            return true;
        }
        internal bool SetCameraRegion() {
            var Ret = MyWindow.MyRegionManager.PutRegion(out Rectangle _Region);
            if (!Ret)
                return false;
            MyPxOcrReader.CameraRegion = _Region;
            return true;
        }
        internal void DrawCameraRegion() {
            MyWindow.MyRegionManager.DrawCameraRegion(MyPxOcrReader.CameraRegion);
        }
        internal void OcrReaderTest() {
            Utility.StartTest(_GetFrames);
        }
        /// <summary>
        /// With MultiFrame the window's latest frame is passed to GetOcr; otherwise the overload
        /// without an input image is used. Both paths set _Result and the image that is shown.
        /// </summary>
        private void _GetFrames() {
            try {
                Mat _ImageIn = new Mat();
                PxCore.PxVisionError Ok;
                if (Utility.MultiFrame) {
                    _FrameCapture = MyWindow.FrameCapture;
                    _ImageIn = _FrameCapture;
                    Ok = MyWindow.MyVisionDirector.MyOcrReader.GetOcr(_ImageIn, out _Result, out _ImageIn);
                } else
                    Ok = MyWindow.MyVisionDirector.MyOcrReader.GetOcr(out _Result, out _ImageIn);
                MyWindow.GetDataFrame(_ImageIn, out Image<Bgr, byte> _ImageOut);
                // _DrawCode runs before _TotalAcq++, so GetTimes sees the count of earlier frames,
                // for example 0 on the first frame. An exception anywhere in the try skips the
                // rest, and that frame is not counted.
                _DrawCode(ref _ImageOut);
                MyWindow.MyRegionManager.DrawCameraRegionInImage(ref _ImageOut, MyPxOcrReader.CameraRegion);
                MyWindow.PutImageInVision(_ImageOut);
                _TotalAcq++;
            } catch {

            }
        }
        private void _DrawCode(ref Image<Bgr, byte> _ImageOut) {
            Utility.GetTimes(_TotalAcq, out string _Time, out string _FpsS);
            string _TxtResult = "";
            string _Perc = "0";
            // A null result and a result with null text both count as errors; an empty string
            // still counts as ok, since only null is tested.
            if (_Result != null) {
                if (_Result.ResultOcr == null)
                    _AcqErr++;
                else {
                    _TxtResult = _Result.ResultOcr;
                    _AcqOk++;
                }
                _Perc = _Result.ScorePercentageResult.ToString(MyWindow.NewProvider);
                // A width of -1 means no box; otherwise it is drawn in red (BGR 0, 0, 255) with
                // thickness 2.
                if (_Result.BoundingBox.Width != -1)
                    _ImageOut.Draw(_Result.BoundingBox, new Bgr(0, 0, 255), 2, LineType.EightConnected);
            } else _AcqErr++;
            // Values are copied to locals before posting, so the queued lambda shows this frame's
            // numbers even if later frames change the fields first.
            string _TotAcqOk = _AcqOk.ToString();
            string _TotAcqErr = _AcqErr.ToString();
            MyPage.LblResult.Dispatcher.BeginInvoke((Action)(() => {
                MyPage.LblResult.Text = _TxtResult;
                MyPage.LblAcqOkValue.Content = _TotAcqOk;
                MyPage.LblAcqErrValue.Content = _TotAcqErr;
                MyPage.LblTimeValue.Content = _Time;
                MyPage.LblFpsValue.Content = _FpsS;
                MyPage.LblScoreValue.Content = _Perc;
            }), DispatcherPriority.Background);

        }

        /// <summary>
        /// Every += in _EnableEvents needs a matching -= here, since each extra enable adds another
        /// subscription.
        /// </summary>
        private void _DisableEvents() {
            MyWindow.DisableEvents();
            MyPage.CmbLanguage.SelectionChanged -= CmbLanguage_SelectionChanged;
            MyPage.CmbEngineMode.SelectionChanged -= CmbEngineMode_SelectionChanged;
            MyWindow.CaptureStartStop -= MyWindow_CaptureStartStop;
        }
        private void _EnableEvents() {
            MyWindow.EnableEvents();
            MyPage.CmbLanguage.SelectionChanged += CmbLanguage_SelectionChanged;
            MyPage.CmbEngineMode.SelectionChanged += CmbEngineMode_SelectionChanged;
            MyWindow.CaptureStartStop += MyWindow_CaptureStartStop;
        }
        private void _SetParamatersValues() {
            _SetOcrParametersValues();
            _EnableEvents();
        }

        private void _SetOcrParametersValues() {
            MyWindow.SetFilterPar();
            MyWindow.MyRegionManager.WriteParRegion(MyPxOcrReader.CameraRegion);
            MyWindow.MyBorderManager.WriteParBorder(MyPxOcrReader.Border);
            MyPage.CmbLanguage.Text = MyPxOcrReader.Language;
            MyPage.CmbEngineMode.SelectedIndex = (int)MyPxOcrReader.EngineMode;
        }
        private void _Exit() {
            Activate = false;
        }
        private void _Default() {
            _SetDefaultOcr();
        }
        /// <summary>
        /// Events stay detached while defaults are loaded and written to the controls, so setting
        /// the combo text and index does not run the handlers.
        /// </summary>
        private void _SetDefaultOcr() {
            _DisableEvents();
            MyPxOcrReader.SetDefault();
            _SetOcrParametersValues();
            _EnableEvents();
        }
        private void _SetDefaultBtn() {
            _BtnDef = new StandardButtons(MyWindow, MyPage.BtnDefGrid, new StandardButtons.ButtonExtiD(_Exit),
              new StandardButtons.ButtonDefaultD(_Default));
        }

    }
}
