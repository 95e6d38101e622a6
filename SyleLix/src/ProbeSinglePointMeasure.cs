/*
 * Runs the single-point probe tab: it keeps a selected probe index, keeps the page controls in
 * step with that probe's settings, and draws every probe onto the vision image. Turning Activate
 * on resets the selection, starts the capture loop through MyWindow.StartAll with _StartProbeTest,
 * loads parameters and hooks the handlers; turning it off unhooks them. Each frame goes through
 * _GetFrames and GetDataSingleProbe to the vision director, then the result is shown and _ShowDraw
 * overlays the probes and fills the result labels. The probe list lives in the vision director,
 * and this class adds, removes and edits its entries by IndexProbe, where -1 means none is
 * selected.
 */
using NorreVo;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Emgu.CV;
using Emgu.CV.Structure;
using System.Drawing;
using ImageDraw;
using System.Collections.Generic;
using System.Windows.Input;

namespace SyleLix
{
	public class ProbeSinglePointMeasure : BaseTab
	{
		#region VARIABLE
		private SliderSetting _SliderPressure;
		private SliderSetting _SliderPixelNoise;
		private SliderSetting _SliderGray;
		private StandardButtons _BtnDef;
		private ComboCount _ComboCount;
		private readonly MainWindow MyWindow;
		private Mat _FrameCapture;
		private bool _Activate;
		/// <summary>
		/// Starts at 0, but the constructor sets IndexProbe to -1, so the page opens with no probe
		/// selected.
		/// </summary>
		private int _IndexProbe;
		/// <summary>
		/// Last clicked image point, stored by _GetClickIdx and hit-tested against probe handles in
		/// _ShowDraw.
		/// </summary>
		private int _MouseClickX;
		private int _MouseClickY;
		/// <summary>
		/// Copy of the last processed frame, redrawn on when capture is stopped in multi-frame
		/// mode; while it is null, _ShowDraw draws nothing in that mode.
		/// </summary>
		private Image<Bgr, byte> _OffImage = null;
		#endregion

		#region PROPERTY
		internal List<PxProbeSinglePointSet> GetProbeSet { get { return MyWindow.MyVisionDirector.MyProbeSinglePoint.GetProbeSetted; } }

		private int IndexProbe
		{
			get { return _IndexProbe; }
			set
			{
				// -1 hides the settings grid and disables the per-probe buttons; this branch runs
				// even when -1 is already set, unlike the early return below.
				if (value == -1)
				{
					MyPage.GridSetProbe.Visibility = Visibility.Hidden;
					MyPage.BtnRemove.IsEnabled = false;
					MyPage.LblIdxProbeSingle.Content = "**";
					MyPage.BtnGetByMouse.IsEnabled = false;
				}
				else
				{
					if (value == _IndexProbe) return;
					MyPage.GridSetProbe.Visibility = Visibility.Visible;
					// Remove and By Mouse are enabled only while capture is stopped, matching
					// MyWindow_CaptureStartStop.
					if (!MyWindow.CaptureIsStart)
					{
						MyPage.BtnRemove.IsEnabled = true;
						MyPage.BtnGetByMouse.IsEnabled = true;
					}
					// The label is 1-based, so index 0 shows "1".
					MyPage.LblIdxProbeSingle.Content = (value + 1).ToString();
				}
				_IndexProbe = value;
				_ShowData();
			}
		}
		internal bool Activate
		{
			get { return _Activate; }
			set
			{
				base.Activate = value;
				if (!value) _DisableEvents();
				else
				{
					// Clearing the selection first hides the grid until a probe is picked again
					// below.
					IndexProbe = -1;
					MyWindow.StartAll(_StartProbeTest, MyWindow.ProbeSinglePointTab);
					_SetParamatersValues();
					MyWindow.AllFilters = true;
					// With at least one probe, the first one is selected and its data is shown
					// through _IndexChanged.
					if (MyWindow.MyVisionDirector.MyProbeSinglePoint.ProbleSinglePointNumber > 0)
					{
						_ComboCount.SelectedIndex = 0;
						_IndexChanged(0);
					}
					_ShowDraw(false);
					// Hands Redraw to ElementManipulation so it can refresh the overlay from
					// outside this class.
					ElementManipulation.Redraw = Redraw;
					MyWindow.DisableAllRegion();

				}
				_Activate = value;
			}
		}
		private ProbeSinglePointPage MyPage { get { return MyWindow.MyProbeSinglePointPage; } }

		#endregion

		#region CONSTRUCTOR
		public ProbeSinglePointMeasure(MainWindow _MyWindow) : base(_MyWindow)
		{
			MyWindow = _MyWindow;
			_FrameCapture = new Mat();
			_Translate();
			IndexProbe = -1;
			_SetCombo();
			_SetSlider();
			_SetDefaultBtn();
			MyWindow.MenuClose += MyWindow_MenuClose;
		}

		private void MyWindow_MenuClose(object sender, EventArgs e)
		{
			if (Activate) Activate = false;
		}
		#endregion
		#region EVENTS
		private void BtnSetAngle_Click(object sender, RoutedEventArgs e)
		{
			_SetPositionByAngle();
		}

		private void BtnMove_Click(object sender, RoutedEventArgs e)
		{
			ElementManipulation.SetMoveObj(
				GetProbeSet.Count,
				_GetMouseDown,
				MyPage.BtnMove,
				null);
			_ShowDraw(false);
		}

		private void BtnResetData_Click(object sender, RoutedEventArgs e)
		{
			// Uses the list indexer, so with no probe selected (-1) this throws
			// ArgumentOutOfRangeException.
			GetProbeSet[IndexProbe].ResetData();
			Utility.ResetInternalData();
		}

		private void BtnSetPosition_Click(object sender, RoutedEventArgs e)
		{
			_SetProbePosition();
		}
		private void BtnGetByMouse_Click(object sender, RoutedEventArgs e)
		{
			_GetByMouse();
		}

		private void BtnAdd_Click(object sender, RoutedEventArgs e)
		{
			_AddProbe();
		}
		private void CheckBlack_Click(object sender, RoutedEventArgs e)
		{
			_WriteDark();
		}

		private void MyWindow_CaptureStartStop(object sender, bool e)
		{
			MyPage.BtnAdd.IsEnabled = !e;
			MyPage.BtnRemove.IsEnabled = !e;
			MyPage.BtnGetByMouse.IsEnabled = !e;
			// When capture starts (e is true), adding, removing and mouse picking are locked and
			// move mode is cancelled.
			if (e) ElementManipulation.NoMoveObj(MyPage.BtnMove);
		}
		private void MyWindow_CaptureIsFinished(object sender, bool e)
		{
			_ShowDraw(false);
		}
		private void BtnRemove_Click(object sender, RoutedEventArgs e)
		{
			_RemoveProbe();
		}
		#endregion

		// Only Def and Exit
		private void _Exit()
		{
			Activate = false;
		}
		private void _Default()
		{
			SetDefaultProbe();
		}
		private void _SetDefaultBtn()
		{
			// SET DEFAULT BUTTON
			_BtnDef = new StandardButtons(MyWindow, MyPage.BtnDefGrid, _Exit, _Default);
		}
		private void _SetSlider()
		{
			// Set sliders
			_SliderPixelNoise = new SliderSetting(MyWindow, null, MyPage.GridPixelNoise, null,
				"Pixel Noise", 1, 100, 1);
			_SliderPressure = new SliderSetting(MyWindow, null, MyPage.GridPixelPressure, null,
			   "Pressure", 1, 100, 1);
			_SliderGray = new SliderSetting(MyWindow, null, MyPage.GridGray, null,
				"Gray Value", 0, 255, 2);
			// The diagonal black-to-white gradient behind the gray slider shows the range of gray
			// levels.
			LinearGradientBrush MyBrush;
			MyBrush = new LinearGradientBrush(System.Windows.Media.Color.FromRgb(0, 0, 0), System.Windows.Media.Color.FromRgb(255, 255, 255), new System.Windows.Point(0, 0), new System.Windows.Point(1, 1));
			_SliderGray.SliderValue.Background = MyBrush;
		}

		internal void Redraw()
		{
			_ShowDraw(false);
			_ShowData();
		}

		private void _SetPositionByAngle()
		{
			try
			{
				// Parsed with the window's number format; bad text, or no probe selected, throws,
				// and the catch then leaves the probe unchanged.
				double _Angle = double.Parse(MyPage.TxtBaseAngle.Text, MyWindow.NewProvider);
				GetProbeSet[IndexProbe].SetPositionByAngle(_Angle, true);
				_ShowDraw(false);
				_ShowData();
			}
			catch
			{ }
		}

		private void _GetMouseDown(System.Drawing.Point _P)
		{
			// Converts the click into image coordinates before storing it and redrawing with
			// hit-testing on.
			MouseFunctions.ConvertPoint(_P, out int x, out int y);
			_GetClickIdx(x, y);
		}
		private void _GetClickIdx(int _X, int _Y)
		{
			_MouseClickX = _X;
			_MouseClickY = _Y;
			_ShowDraw(true);
		}

		#region BUTTONS
		private void _WriteDark()
		{
			// IsChecked is bool?, so an indeterminate (null) state counts as not dark.
			if (MyPage.CheckBlack.IsChecked == true)
				GetProbeSet[IndexProbe].ProbePar.Dark = true;
			else
				GetProbeSet[IndexProbe].ProbePar.Dark = false;
			_ShowDraw(false);
		}
		private void _SetProbePosition()
		{
			Utility.SetObjectPosition(MyPage.TxtStartX, MyPage.TxtStartY, MyPage.TxtEndX, MyPage.TxtEndY,
				GetProbeSet[IndexProbe]);
			_ShowDraw(false);
		}
		private void _AddProbe()
		{
			// Probes cannot be added while capture runs.
			if (MyWindow.CaptureIsStart) return;
			PxProbeSinglePointSet _P = new PxProbeSinglePointSet();
			MyWindow.MyVisionDirector.MyProbeSinglePoint.GetProbeSetted.Add(_P);
			_ShowDraw(false);
			_ComboCount.SetComboValues(MyWindow.MyVisionDirector.MyProbeSinglePoint.ProbleSinglePointNumber);
			// Selects the new last entry, e.g. with 3 probes index 2, which the label shows as
			// "3".
			_ComboCount.SelectedIndex = MyWindow.MyVisionDirector.MyProbeSinglePoint.ProbleSinglePointNumber - 1;

		}

		#endregion


		private void _GetByMouse()
		{
			ElementManipulation.NoMoveObj(MyPage.BtnMove);
			// Move mode is stopped first so a drag is read as a new line and not as a handle move.
			Utility.GetByMouse(MyPage.BtnGetByMouse, _GetLine, 3);
		}

		private bool _GetLine(int _X, int _Y, int _X1, int _Y1)
		{
			// The second pair arrives as an offset from the start: start (10,20) with (30,5) gives
			// end (40,25).
			_X1 = _X + _X1;
			_Y1 = _Y + _Y1;
			MyPage.BtnGetByMouse.Content = "By Mouse";
			GetProbeSet[IndexProbe].StartX = _X;
			GetProbeSet[IndexProbe].StartY = _Y;
			GetProbeSet[IndexProbe].EndX = _X1;
			GetProbeSet[IndexProbe].EndY = _Y1;
			_ShowDraw(false);
			_ShowData();
			return false;
		}
		/// <summary>
		/// Asks for confirmation, removes the entry, clears the selection, rebuilds the combo and
		/// then selects the first remaining probe, if any.
		/// </summary>
		private void _RemoveProbe()
		{
			if (IndexProbe == -1) return;
			string _Message = "Remove the Probe [" + (IndexProbe + 1).ToString() + "] ?";
			MessageBoxResult _Result =
				MessageBox.Show(_Message, "SYLELIX", MessageBoxButton.YesNo, MessageBoxImage.Question,
				MessageBoxResult.Yes, MessageBoxOptions.ServiceNotification);
			if (_Result == MessageBoxResult.Yes)
			{
				GetProbeSet.RemoveAt(IndexProbe);
				IndexProbe = -1;
				_ComboCount.SetComboValues(MyWindow.MyVisionDirector.MyProbeSinglePoint.ProbleSinglePointNumber);
				if (MyWindow.MyVisionDirector.MyProbeSinglePoint.ProbleSinglePointNumber > 0)_ComboCount.SelectedIndex = 0;
				_ShowDraw(false);
			}
		}

		#region UTILITY
		// Display data
		private void _ShowData()
		{
			// Nothing to show without a selected probe.
			if (IndexProbe == -1) return;
			PxProbeSinglePointSet P = MyWindow.MyVisionDirector.MyProbeSinglePoint.ReadProbeSinglePointSetting(IndexProbe);
			MyPage.TxtStartX.Text = P.StartX.ToString();
			MyPage.TxtStartY.Text = P.StartY.ToString();
			MyPage.TxtEndX.Text = P.EndX.ToString();
			MyPage.TxtEndY.Text = P.EndY.ToString();
			// The start-to-end angle is rounded to one decimal, e.g. 45.27 gives "45.3".
			MyPage.TxtBaseAngle.Text =
			Math.Round(P.GetAngleStartToEnd(true), 1).ToString(MyWindow.NewProvider);
			if (P.ProbePar.Dark) MyPage.CheckBlack.IsChecked = true;
			else MyPage.CheckBlack.IsChecked = false;
			// Each slider is bound to the selected probe's parameter object by member name and
			// given its current value.
			_SliderPixelNoise.SetTarget(GetProbeSet[IndexProbe].ProbePar, "PixelNoise", GetProbeSet[IndexProbe].ProbePar.PixelNoise);
			_SliderPressure.SetTarget(GetProbeSet[IndexProbe].ProbePar, "PixelPressure", GetProbeSet[IndexProbe].ProbePar.PixelPressure);
			_SliderGray.SetTarget(GetProbeSet[IndexProbe].ProbePar, "GrayValue", GetProbeSet[IndexProbe].ProbePar.GrayValue);
		}

		// Draw on image
		private void _ShowDraw(bool _IsGetClick)
		{
			// With no probes there is nothing to draw, so the vision image is left as it is.
			if (MyWindow.MyVisionDirector.MyProbeSinglePoint.ProbleSinglePointNumber == 0) return;
			Image<Bgr, byte> DrawImage;
			// Live capture or single-frame mode draws on the image the window currently shows; in
			// multi-frame mode with capture stopped it draws on a copy of the last processed
			// frame.
			if (MyWindow.CaptureIsStart || (!Utility.MultiFrame))
				DrawImage = (Image<Bgr, byte>)MyWindow.PxVisionImage.Image;
			else
			{
				if (_OffImage != null) DrawImage = _OffImage.Clone();
				else return;
			}

			if (DrawImage == null) return;
			for (int i = 0; i < MyWindow.MyVisionDirector.MyProbeSinglePoint.ProbleSinglePointNumber; i++)
			{
				PxProbeSinglePointSet _P = MyWindow.MyVisionDirector.MyProbeSinglePoint.ReadProbeSinglePointSetting(i);
				MeasureDraw.DrawProbeSinglePoint(DrawImage, _P, i,
					MyWindow.CaptureIsStart || (!Utility.MultiFrame), ElementManipulation.MoveObject);
				// Hit-testing stops at the first probe whose handle is within 6 of the click, so
				// only that probe takes it.
				if (_IsGetClick)
				{
					if (ElementManipulation.GetHandleClick(_MouseClickX, _MouseClickY, i, 6))
						_IsGetClick = false;
				}
				// The cross at the found point is drawn only when the probe succeeded and the
				// image is live or single-frame.
				if (_P.GetOk && (MyWindow.CaptureIsStart || !Utility.MultiFrame))
				{
					GenericDraw.DrawCross(ref DrawImage, (float)_P.ProbeAcqPointX, (float)_P.ProbeAcqPointY, 30, 30,
						new Bgr(0, 0, 255), 2);
					// The labels are filled only for the selected probe, and only when both
					// coordinates differ from double.MinValue.
					if (i == IndexProbe && (_P.ProbeAcqPointX != double.MinValue) && (_P.ProbeAcqPointY != double.MinValue))
					{
						string _Time;
						string _FpsS;
						// Convert.ToInt32 rounds to nearest, ties to even, so 12.5 shows as 12 and
						// 13.5 as 14.
						int _ValPixelX = Convert.ToInt32(_P.ProbeAcqPointX);
						int _ValPixelY = Convert.ToInt32(_P.ProbeAcqPointY);

						// Pixels to millimetres, rounded to 3 decimals: 120.4 px with a factor of
						// 0.05 gives 6.02.
						double _ValDmX = Math.Round(_P.ProbeAcqPointX * MyWindow.MyVisionDirector.MyPxCamera.ConversionFactorMM, 3);
						double _ValDmY = Math.Round(_P.ProbeAcqPointY * MyWindow.MyVisionDirector.MyPxCamera.ConversionFactorMM, 3);
						int _AcqOk = _P.TotalAcqOk;
						int _AcqErr = _P.TotalAcqErr;
						double _DevX = GetProbeSet[i].GetDeviationX();
						double _DevY = GetProbeSet[i].GetDeviationY();
						double _DevMMX = Math.Round(_DevX * MyWindow.MyVisionDirector.MyPxCamera.ConversionFactorMM, 3);
						double _DevMMY = Math.Round(_DevY * MyWindow.MyVisionDirector.MyPxCamera.ConversionFactorMM, 3);
						// The cast truncates toward zero, so deviations of 2.7 and -2.7 show as 2
						// and -2.
						int _DevPixelIX = (int)_DevX;
						int _DevPixelIY = (int)_DevY;
						Utility.GetTimes(_AcqOk, out _Time, out _FpsS);
						// Values are copied into locals declared in this block before the lambda
						// runs, so the queued update shows this pass's numbers, applied at
						// Background priority.
						MyPage.LblPixelProbeSingle.Dispatcher.BeginInvoke(new Action(() =>
							{
								string _StrPixel = "X: " + _ValPixelX.ToString(MyWindow.NewProvider);
								_StrPixel += " Y: " + _ValPixelY.ToString(MyWindow.NewProvider);
								_StrPixel += " (Dx: " + _DevPixelIX.ToString() + " Dy: " + _DevPixelIY.ToString() + ")";
								MyPage.LblPixelProbeSingle.Content = _StrPixel;
								_StrPixel = "X: " + _ValDmX.ToString(MyWindow.NewProvider);
								_StrPixel += " Y: " + _ValDmY.ToString(MyWindow.NewProvider);
								_StrPixel += " (Dx :" + _DevMMX.ToString(MyWindow.NewProvider);
								_StrPixel += " (Dy :" + _DevMMY.ToString(MyWindow.NewProvider) + ")";
								MyPage.LblMMProbeSingle.Content = _StrPixel;
								MyPage.LblOkProbeSingle.Content = _AcqOk.ToString() + "    " + _Time + " " + _FpsS;
								MyPage.LblErrProbeSingle.Content = _AcqErr.ToString();
							}), DispatcherPriority.Background);
					}

				}
				else
				{
					// A selected probe without a valid result shows placeholders but still shows
					// its success and error counts.
					if (i == IndexProbe)
					{
						int _AcqOk = _P.TotalAcqOk;
						int _AcqErr = _P.TotalAcqErr;
						MyPage.LblPixelProbeSingle.Dispatcher.BeginInvoke(new Action(() =>
						{
							MyPage.LblPixelProbeSingle.Content = "***";
							MyPage.LblMMProbeSingle.Content = "***";
							MyPage.LblOkProbeSingle.Content = _AcqOk.ToString();
							MyPage.LblErrProbeSingle.Content = _AcqErr.ToString();
						}), DispatcherPriority.Background);
					}

				}
			}
			// The overlaid image becomes the displayed one; in the multi-frame offline case it
			// replaces the display with the annotated copy.
			MyWindow.PxVisionImage.Image = DrawImage;
		}

		// Activate page management
		private void _SetCombo()
		{
			_ComboCount = new ComboCount(MyWindow, MyPage.GridCombo, "Probe Index Selected",
				_IndexChanged);
			// The combo is filled with as many entries as there are probes when the page is built.
			_ComboCount.SetComboValues(MyWindow.MyVisionDirector.MyProbeSinglePoint.ProbleSinglePointNumber);
		}
		// State of IndexProbe ComboBox
		private void _IndexChanged(int _Index)
		{
			IndexProbe = _Index;
		}
		// Restore default
		internal void SetDefaultProbe()
		{
			// Handlers are detached while defaults are written and filter parameters are applied
			// again, then attached again.
			_DisableEvents();
			MyWindow.MyVisionDirector.MyPxCore.MyProbeSinglePoint.SetDefault();
			MyWindow.SetFilterPar();
			_EnableEvents();
		}
		// Start Video 
		private void _StartProbeTest()
		{
			Utility.StartTest(_GetFrames);

		}

		// Get Video Frames
		private void _GetFrames()
		{
			try
			{
				PxCore.PxVisionError Result;
				PxProbeSinglePointSet[] v;
				Image<Bgr, byte> OutImage;
				// Multi-frame mode processes the window's captured frame; otherwise null is passed
				// and the probe call works without an input image.
				if (Utility.MultiFrame)
				{
					_FrameCapture = MyWindow.FrameCapture;
					Result = GetDataSingleProbe(_FrameCapture, out v, out OutImage);
				}
				else
					Result = GetDataSingleProbe(null, out v, out OutImage);
				// The output is stored before the result is checked, so a failed frame still
				// updates the offline image.
				_OffImage = OutImage.Clone();
				// Any nonzero result skips showing the frame and the overlay.
				if (Result != 0) return;
				MyWindow.PutImageInVision(OutImage);
				_ShowDraw(false);
			}
			catch { }
		}

		// Call function GetProbeSinglePoint
		private PxCore.PxVisionError GetDataSingleProbe(Mat InputImage, out PxProbeSinglePointSet[] Probe, out Image<Bgr, byte> ImageOut)
		{
			Mat _InternalOutput;
			PxCore.PxVisionError Result = MyWindow.MyVisionDirector.MyProbeSinglePoint.GetProbeSinglePoint(InputImage,
																				 out Probe,
																				 out _InternalOutput);
			// The output Mat becomes a BGR image, and a separate clone is stored in the window so
			// drawing on ImageOut does not change that copy.
			ImageOut = _InternalOutput.ToImage<Bgr, byte>();
			MyWindow.SaveOriginalImageOut = ImageOut.Clone();
			return Result;
		}

		// Load Combo values
		private void _SetParamatersValues()
		{
			MyWindow.SetFilterPar();
			// Attaches the handlers that _DisableEvents detaches.
			_EnableEvents();
		}

		// Disable events
		private void _DisableEvents()
		{
			MyWindow.DisableEvents();
			MyPage.BtnRemove.Click -= BtnRemove_Click;
			MyPage.BtnAdd.Click -= BtnAdd_Click;
			MyPage.CheckBlack.Click -= CheckBlack_Click;
			MyPage.BtnGetByMouse.Click -= BtnGetByMouse_Click;
			MyPage.BtnSetPosition.Click -= BtnSetPosition_Click;
			MyPage.BtnResetData.Click -= BtnResetData_Click;
			MyPage.BtnMove.Click -= BtnMove_Click;
			MyPage.BtnSetAngle.Click -= BtnSetAngle_Click;
			MyWindow.CaptureIsFinished -= MyWindow_CaptureIsFinished;
			MyWindow.CaptureStartStop -= MyWindow_CaptureStartStop;
		}
		// Enable events
		private void _EnableEvents()
		{
			MyWindow.EnableEvents();
			MyPage.BtnRemove.Click += BtnRemove_Click;
			MyPage.BtnAdd.Click += BtnAdd_Click;
			MyPage.CheckBlack.Click += CheckBlack_Click;
			MyPage.BtnGetByMouse.Click += BtnGetByMouse_Click;
			MyPage.BtnSetPosition.Click += BtnSetPosition_Click;
			MyPage.BtnResetData.Click += BtnResetData_Click;
			MyPage.BtnMove.Click += BtnMove_Click;
			MyPage.BtnSetAngle.Click += BtnSetAngle_Click;
			MyWindow.CaptureIsFinished += MyWindow_CaptureIsFinished;
			MyWindow.CaptureStartStop += MyWindow_CaptureStartStop;
		}
		#endregion
		#region MISCEALLANEOUS
		private void _Translate()
		{
		}

		#endregion
	}
}
