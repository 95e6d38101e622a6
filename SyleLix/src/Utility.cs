using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Emgu.CV;
using Emgu.CV.Structure;
using NorreVo;
using PxVisionDirector;
using PxVisionUtility;

namespace SyleLix
{
    /// <summary>
    /// Helpers shared by the main window and every tool tab: the test loop, timing, mouse picks,
    /// numeric input, data display, zoom, LED and job files.
    /// </summary>
    internal static class Utility
    {
        internal delegate void ResetDataFrameD();

        internal static MainWindow MyWindow { get; set; }
        /// <summary>
        /// Reset hook of the active tool's data frame; AcqValuesPage's Reset calls it through
        /// ResetInternalData.
        /// </summary>
        internal static ResetDataFrameD ResetDataFrame = null;
        internal static bool ShowDeviation = false;
        /// <summary>
        /// False shows the data values in pixels, true in millimetres through the conversion factor.
        /// </summary>
        internal static bool PixelMm = false;

        private static readonly Stopwatch _Watch = new Stopwatch();
        private static int _StartCount = -1;
        private static string _SaveBtnContent = null;

        /// <summary>
        /// Multi-frame follows the main window checkbox: the camera streams and each frame goes
        /// through the tool; otherwise each test press runs the tool once on a frame it grabs itself.
        /// </summary>
        internal static bool MultiFrame => MyWindow.FlagMultiFrame;

        #region Test loop
        /// <summary>
        /// The start button toggles: a running capture is stopped, otherwise the tool's frame
        /// routine is installed and the capture started (multi-frame) or run once.
        /// </summary>
        internal static void StartTest(MainWindow.CaptureVideoFrameD _GetFrames)
        {
            if (MyWindow.CaptureIsStart)
            {
                MyWindow.StopCaptureFrames();
                return;
            }
            _RestartTimes();
            if (!MultiFrame)
            {
                _GetFrames();
                return;
            }
            MyWindow.CaptureVideoFrame = _GetFrames;
            MyWindow.StartCaptureFrame();
        }

        internal static void ResetInternalData()
        {
            ResetDataFrame?.Invoke();
            _RestartTimes();
        }

        private static void _RestartTimes()
        {
            _Watch.Restart();
            _StartCount = -1;
        }

        /// <summary>
        /// Seconds since the test (or the last reset) started and frames per second of the
        /// acquisitions counted since then; the first call after a restart takes AcqCount as base.
        /// </summary>
        internal static void GetTimes(int AcqCount, out string Time, out string Fps)
        {
            if (_StartCount < 0 || AcqCount < _StartCount) _StartCount = AcqCount;
            double _Sec = _Watch.Elapsed.TotalSeconds;
            double _Fps = _Sec > 0 ? (AcqCount - _StartCount) / _Sec : 0;
            Time = _Sec.ToString("0.0", MyWindow.NewProvider) + " s";
            Fps = _Fps.ToString("0.0", MyWindow.NewProvider) + " fps";
        }
        #endregion

        #region Mouse
        /// <summary>
        /// Mode is the mouse function: 2 rectangle, 3 line, 4 circle. A second press while that
        /// pick is armed cancels it and gives the button its caption back.
        /// </summary>
        internal static void GetByMouse(Button Btn, MouseFunctions.GetRectangleDMouseUp CallBack, int Mode)
        {
            if (MouseFunctions.MouseFunctionActivated == Mode + 100)
            {
                if (_SaveBtnContent != null) Btn.Content = _SaveBtnContent;
                _MouseFunction(Mode, null, null);
                return;
            }
            if (MouseFunctions.MouseFunctionActivated != MouseFunctions.None || MyWindow.CaptureIsStart) return;
            _SaveBtnContent = Btn.Content?.ToString();
            Btn.Content = "Get";
            switch (Mode)
            {
                case MouseFunctions.GETLINE: _MouseFunction(Mode, CallBack, MouseFunctions.GetLineMouseMove); break;
                case MouseFunctions.GETCIRCLE: _MouseFunction(Mode, CallBack, MouseFunctions.GetCircleMouseMove); break;
                default: _MouseFunction(Mode, CallBack, MouseFunctions.GetRectangleMouseMove); break;
            }
            // The pick is made on the unprocessed frame.
            MyWindow.RestoreOriginal();
        }

        private static void _MouseFunction(int Mode, MouseFunctions.GetRectangleDMouseUp CallBack, MouseFunctions.DMouseMove Move)
        {
            switch (Mode)
            {
                case MouseFunctions.GETLINE: MouseFunctions.LineFunction(CallBack, Move); break;
                case MouseFunctions.GETCIRCLE: MouseFunctions.CircleFunction(CallBack, Move); break;
                default: MouseFunctions.RectangleFunction(CallBack, Move); break;
            }
        }

        /// <summary>
        /// Mouse-up of the conversion line: asks the real length in mm of the drawn line and sets
        /// the factor to mm per pixel.
        /// </summary>
        internal static bool GetFactor(int _X, int _Y, int _W, int _H)
        {
            MyWindow.BtnGetConversionByMouse.Content = "By Mouse";
            int _Len = MouseFunctions.GetSquareLen(_W, _H);
            if (_Len == 0) return true;
            InputDialog _Dial = new InputDialog(MyWindow, "Line length [mm]  (" + _Len + " pixel)", "", false, true, false, null);
            if (_Dial.ShowDialog() != true) return true;
            try
            {
                double _Mm = double.Parse(_Dial.Value, MyWindow.NewProvider);
                MyWindow.TxtConversionFactor.Text = (_Mm / _Len).ToString(MyWindow.NewProvider);
                SetConversionFactor(MyWindow.TxtConversionFactor.Text);
            }
            catch
            {
                ErrMsg();
            }
            return true;
        }
        #endregion

        #region Controls
        /// <summary>
        /// The button named Prefix + Index inside the grid, e.g. "BtnI_2".
        /// </summary>
        internal static Button GetBtn(Grid MyGrid, int Index, string Prefix)
        {
            return (Button)LogicalTreeHelper.FindLogicalNode(MyGrid, Prefix + Index.ToString());
        }

        /// <summary>
        /// Shows the first Count of the Max buttons with the given background and hides the rest;
        /// Count -1 hides them all.
        /// </summary>
        internal static void InvisibleVisible(Grid MyGrid, int Count, int Max, Brush Color, string Prefix)
        {
            for (int i = 0; i < Max; i++)
            {
                Button _B = GetBtn(MyGrid, i, Prefix);
                if (_B == null) continue;
                _B.Visibility = i < Count ? Visibility.Visible : Visibility.Hidden;
                if (Color != null) _B.Background = Color;
            }
        }

        /// <summary>
        /// The integer in the text; empty or unreadable text gives 0.
        /// </summary>
        internal static int CheckTxt(string Text)
        {
            if (int.TryParse(Text?.Trim(), out int _Val)) return _Val;
            return 0;
        }

        internal static void ErrMsg()
        {
            MessageBox.Show(Locale.Instance["@_VALUE ERROR"], "SYLELIX", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// Keeps only digits, one '.' when DecimalPoint and a leading '-' when Negative.
        /// </summary>
        internal static void CheckIsNumeric(TextCompositionEventArgs e, string Text, bool DecimalPoint, bool Negative)
        {
            foreach (char _C in e.Text)
            {
                if (char.IsDigit(_C)) continue;
                if (_C == '.' && DecimalPoint && !Text.Contains(".")) continue;
                if (_C == '-' && Negative && !Text.Contains("-")) continue;
                e.Handled = true;
                return;
            }
        }

        /// <summary>
        /// Numeric filter for the parameter boxes of the tool pages: decimals and negatives allowed.
        /// </summary>
        internal static void TxtDataInput(object sender, TextCompositionEventArgs e)
        {
            CheckIsNumeric(e, ((TextBox)sender).Text, true, true);
        }

        /// <summary>
        /// Writes the four boxes into the start and end point of the element.
        /// </summary>
        internal static void SetObjectPosition(TextBox StartX, TextBox StartY, TextBox EndX, TextBox EndY, PxCore.PxSetI Set)
        {
            try
            {
                double _Sx = double.Parse(StartX.Text, MyWindow.NewProvider);
                double _Sy = double.Parse(StartY.Text, MyWindow.NewProvider);
                double _Ex = double.Parse(EndX.Text, MyWindow.NewProvider);
                double _Ey = double.Parse(EndY.Text, MyWindow.NewProvider);
                Set.StartX = _Sx;
                Set.StartY = _Sy;
                Set.EndX = _Ex;
                Set.EndY = _Ey;
            }
            catch
            {
                ErrMsg();
            }
        }

        internal static void SetBorderRgb(string R, string G, string B, Label Lbl)
        {
            byte _R = (byte)PxGeneral.LimitValue(CheckTxt(R), 0, 255);
            byte _G = (byte)PxGeneral.LimitValue(CheckTxt(G), 0, 255);
            byte _B = (byte)PxGeneral.LimitValue(CheckTxt(B), 0, 255);
            Lbl.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(_R, _G, _B));
        }
        #endregion

        #region Data
        /// <summary>
        /// Shows the frame values on the acquisition panel of the active tool, in pixels or mm
        /// (PixelMm), with the deviations (ShowDeviation) or the min/max ranges beside them.
        /// </summary>
        internal static void ShowDataValues(PxDataFrame Frame, ref Image<Bgr, byte> ImageOut)
        {
            if (Frame == null) return;
            AcqValuesPage _Page = MyWindow.MyAcqValuesPage[MyWindow.IndexAcqFrame];
            double _F = PixelMm ? MyWindow.MyVisionDirector.MyPxCamera.ConversionFactorMM : 1;
            string _U = PixelMm ? " mm" : " px";
            bool _Dev = ShowDeviation;
            Func<double, string> _S = (v) => (v == double.MinValue || v == double.MaxValue) ? "-" : Math.Round(v * _F, 3).ToString(MyWindow.NewProvider);
            Func<double, double, double, string> _D = (d, mi, ma) => _Dev ? "Dev " + _S(d) : _S(mi) + " / " + _S(ma);
            string[] _T =
            {
                "W " + _S(Frame.Width) + _U, "H " + _S(Frame.Height) + _U,
                "Cx " + _S(Frame.XpixelDistance) + _U, "Cy " + _S(Frame.YpixelDistance) + _U,
                "W " + _D(Frame.GetWidthDeviation(), Frame.Wmin, Frame.Wmax), "H " + _D(Frame.GetHeightDeviation(), Frame.Hmin, Frame.Hmax),
                "Cx " + _D(Frame.GetXpixelDistanceDeviation(), Frame.XpixelDistanceMin, Frame.XpixelDistanceMax),
                "Cy " + _D(Frame.GetYpixelDistanceDeviation(), Frame.YpixelDistanceMin, Frame.YpixelDistanceMax),
                "A " + (Frame.Angle == double.MinValue ? "-" : Math.Round(Frame.Angle, 2).ToString(MyWindow.NewProvider)),
                "A " + (_Dev ? "Dev " + Math.Round(Frame.GetAngleDeviation(), 2).ToString(MyWindow.NewProvider)
                             : Math.Round(Frame.AngleMin, 2).ToString(MyWindow.NewProvider) + " / " + Math.Round(Frame.AngleMax, 2).ToString(MyWindow.NewProvider)),
                "Ok " + Frame.TotalAcqOk, "Err " + Frame.TotalAcqErr
            };
            GetTimes(Frame.TotalAcqOk, out string _Time, out string _Fps);
            _Page.Dispatcher.BeginInvoke(new Action(() =>
            {
                Label[] _L = { _Page.LblWidth, _Page.LblHeight, _Page.LblCx, _Page.LblCy, _Page.LblDeltaW, _Page.LblDeltaH,
                               _Page.LblDeltaCx, _Page.LblDeltaCy, _Page.LblAngle, _Page.LblDeltaAngle, _Page.LblAcqOk, _Page.LblAcqErr };
                for (int i = 0; i < _L.Length; i++) _L[i].Content = _T[i];
                _Page.LblTotSec.Content = _Time;
                _Page.LblFps.Content = _Fps;
            }), DispatcherPriority.Background);
        }

        /// <summary>
        /// Saves the image as JPG; without a file name the user picks one.
        /// </summary>
        internal static void SaveJpgImage(Mat Image, string FileName)
        {
            if (Image == null) return;
            if (string.IsNullOrEmpty(FileName))
            {
                Microsoft.Win32.SaveFileDialog _Dial = new Microsoft.Win32.SaveFileDialog();
                _Dial.DefaultExt = "*.jpg";
                _Dial.Filter = "Image (*.jpg)|*.jpg";
                _Dial.Title = "Save Image";
                if (_Dial.ShowDialog() != true) return;
                FileName = _Dial.FileName;
            }
            CvInvoke.Imwrite(FileName, Image);
        }

        internal static void SetConversionFactor(string Text)
        {
            try
            {
                MyWindow.MyVisionDirector.MyPxCamera.ConversionFactorMM = double.Parse(Text, MyWindow.NewProvider);
            }
            catch
            {
                ErrMsg();
            }
            MyWindow.TxtConversionFactor.Text = MyWindow.MyVisionDirector.MyPxCamera.ConversionFactorMM.ToString(MyWindow.NewProvider);
        }

        /// <summary>
        /// Switches the LED bit (0x01 = L1 ... 0x80 = L8) and shows the new state on the buttons.
        /// </summary>
        internal static void SetLed(byte Led)
        {
            MyWindow.MyVisionDirector.MyPxCamera.LedOn ^= Led;
            MyWindow.SetLedStatus();
        }
        #endregion

        #region Zoom
        /// <summary>
        /// Fits the frame width into the image box.
        /// </summary>
        internal static void SetDefaultZoom()
        {
            double _W = MyWindow.MyVisionDirector.MyPxCamera.CurrentFrameWidth;
            if (_W <= 0) return;
            ArrangeZoom(MyWindow.PxVisionImage.Width / _W);
        }

        internal static void ArrangeZoom(double Zoom)
        {
            if (Zoom <= 0) return;
            // The zoom event raised by this change comes from code: OnZoomScaleChange only re-arms
            // IsWheel for it. An unchanged scale raises no event, so IsWheel stays armed.
            if (Zoom != MyWindow.PxVisionImage.ZoomScale) MyWindow.IsWheel = false;
            MyWindow.PxVisionImage.SetZoomScale(Zoom, System.Drawing.Point.Empty);
            PrintZoomPerc(Zoom);
        }

        internal static void PrintZoomPerc(double Zoom)
        {
            MyWindow.BtnZoom.Content = "Zoom " + Math.Round(Zoom * 100).ToString() + "%";
        }

        /// <summary>
        /// Sizes the image box to its host once the window is laid out.
        /// </summary>
        internal static void SetVideo()
        {
            if (MyWindow.FormHost.ActualWidth <= 0) return;
            MyWindow.PxVisionImage.Width = (int)MyWindow.FormHost.ActualWidth;
            MyWindow.PxVisionImage.Height = (int)MyWindow.FormHost.ActualHeight;
            if (MyWindow.MyVisionDirector != null && MyWindow.MyVisionDirector.PxVisionInit) SetDefaultZoom();
        }
        #endregion

        #region Jobs
        /// <summary>
        /// Loads a job chosen from the jobs folder and shows its filter settings.
        /// </summary>
        internal static void LoadJob()
        {
            if (MyWindow.CaptureIsStart) return;
            string[] _Jobs = MyWindow.MyVisionDirector.MyPxVisionJobs.GetJobs();
            if (_Jobs == null || _Jobs.Length == 0)
            {
                MessageBox.Show("No Job", "SYLELIX", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            InputDialog _Dial = new InputDialog(MyWindow, "Load Job", "", true, false, false, _Jobs);
            if (_Dial.ShowDialog() != true || _Dial.Value == "") return;
            PxCore.PxVisionError _E = MyWindow.MyVisionDirector.MyPxVisionJobs.OpenJob(_Dial.Value);
            if (_E != PxCore.PxVisionError.VisionNoError)
            {
                MessageBox.Show(Locale.Instance["@_PX VISION ERROR"] + "\n" + _E.ToString(), "SYLELIX", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            MyWindow.SetFilterPar();
        }

        internal static void SaveJob()
        {
            InputDialog _Dial = new InputDialog(MyWindow, "Save Job", "", true, false, false, null);
            if (_Dial.ShowDialog() != true || _Dial.Value == "") return;
            if (!PxGeneral.GetValidFileName(_Dial.Value))
            {
                ErrMsg();
                return;
            }
            if (MyWindow.MyVisionDirector.MyPxVisionJobs.Exists(_Dial.Value) &&
                MessageBox.Show("Overwrite " + _Dial.Value + " ?", "SYLELIX", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;
            MyWindow.MyVisionDirector.MyPxVisionJobs.SaveJob(_Dial.Value);
        }
        #endregion
    }
}
