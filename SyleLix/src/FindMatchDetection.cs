/*
 * Runs the template-matching tab: it lets the user drag a rectangle over the last saved camera
 * frame, crop it into a model image, and save that image as a JPEG. It then shows each match
 * result on the image and in the page labels. Setting Activate to true wires the page events and
 * window callbacks and registers StartFindMatchTest as the test routine. After that, each call to
 * _GetFrames reads a detection result, draws markers and the camera region, and queues the label
 * updates. The crop rectangle _AcqReg and the handle index _IdxMove are shared state between the
 * mouse handlers and the drawing code. Setting Activate to false removes the event handlers that
 * activation added.
 */
using Emgu.CV.Structure;
using NorreVo;
using PxVisionDirector;
using PxVisionUtility;
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace SyleLix
{
    public class FindMatchDetection : BaseTab
    {
        /// <summary>
        /// Backing value for the Activate property below; it is stored only after all activation or
        /// deactivation steps have run.
        /// </summary>
        private bool _Activate = false;


        //Mouse
        private int _IdxMove = -1;
        /// <summary>
        /// Crop rectangle in the pixel coordinates of MyWindow.SaveOriginalImageOut, because
        /// _DrawAcqReg draws and crops it against that image.
        /// </summary>
        private System.Drawing.Rectangle _AcqReg = new();

        // Global Objects
        private readonly MainWindow MyWindow;
        private Emgu.CV.Mat _FrameCapture;
        /// <summary>
        /// Stays null until _DrawAcqReg first runs, and _SetImage refuses to save while it is null.
        /// </summary>
        private Emgu.CV.Mat _Crop = null;

        // Sliders
        private SliderSetting _SliderScoreOk;
        private SliderSetting _SliderTypeSearch;
        private SliderSetting _SliderMultiObjT;
        private SliderSetting _SliderDetectAngle;
        private SliderSetting _SliderStepAngle;
        private SliderSetting _SliderLaplacian;
        

        // Default Buttons
        private StandardButtons _BtnDef;

        #region MouseMove
        /// <summary>
        /// Labels shown for the three positions (0, 1, 2) of the Type Search slider.
        /// </summary>
        private string[] _TypeSearchValues;
        private int _MouseClickX;
        private int _MouseClickY;
        #endregion


        //Model Image
        private bool _MultiObjects = false;
        private System.Windows.Media.Imaging.BitmapImage _ImageCropped;
        /// <summary>
        /// Frame counter used only by the multi-object path; _ResetData sets it back to zero.
        /// </summary>
        private int _IncAcq = 0;
        #region Init
        /// <summary>
        /// Setup order matters: MyWindow must be assigned first because MyPage and
        /// MyPxFindMatchDetection are read through it by the slider and button setup. The crop
        /// rectangle starts at (10,10) with a size of 100x50.
        /// </summary>
        public FindMatchDetection(MainWindow _MyWindow) : base(_MyWindow)
        {
            MyWindow = _MyWindow;
            _FrameCapture = new Emgu.CV.Mat();
            _Translate();
            _SetSlider();
            _SetDefaultBtn();
            MyWindow.MenuClose += MyWindow_MenuClose;
            _AcqReg.X = 10;
            _AcqReg.Y = 10;
            _AcqReg.Width = 100;
            _AcqReg.Height = 50;
        }
        #endregion

        #region Events
        private void BtnResetData_Click(object sender, RoutedEventArgs e)
        {
            _ResetData();
        }
        private void MultiObjects_Click(object sender, RoutedEventArgs e)
        {
            // Only records the check state; _GetFrames reads it on each cycle to choose the
            // single-object or array path.
            _MultiObjects = MyPage.MultiObjects.IsChecked.Value;
        }
        private void BtnGetByMouse_Click(object sender, RoutedEventArgs e)
        {
            // A non-null ExternalMouseUp means crop mode is already on, so this button toggles:
            // the first click enters crop mode and draws the rectangle, and the second click
            // leaves it and disables both Set buttons.
            if (MouseFunctions.ExternalMouseUp != null)
            {
                _DisableCrop();
                MyPage.BtnSet.IsEnabled = MyPage.BtnSetNew.IsEnabled = false;
            }
            else
            {
                ElementManipulation.SetMoveObj(1, _GetMouseDown, MyPage.BtnGetByMouse, _MouseMove);
                MouseFunctions.ExternalMouseUp = _MouseUp;
                MyPage.BtnSet.IsEnabled = MyPage.BtnSetNew.IsEnabled = true;
                _DrawAcqReg();
            }
           
        }
        private void MyWindow_CaptureStartStop(object sender, bool e)
        {
            // When capture stops, the view falls back to the saved frame with only the camera
            // region drawn.
            if (e == false) _DrawDefault();

        }
        private void BtnSet_Click(object sender, RoutedEventArgs e)
        {
            _SetImage();
            MyPage.BtnSet.IsEnabled = MyPage.BtnSetNew.IsEnabled = false;
        }
        private void BtnSetNew_Click(object sender, RoutedEventArgs e)
        {
            // The Set buttons are disabled only when _SetNewImage reports true; an invalid file
            // name leaves them enabled so the user can retry.
            if (_SetNewImage()) MyPage.BtnSet.IsEnabled = MyPage.BtnSetNew.IsEnabled = false;
        }
        private void MyWindow_MenuClose(object sender, EventArgs e)
        {
            // The check stops the deactivation steps from running again when the tab is already
            // inactive.
            if (Activate) Activate = false;
        }
        #endregion

        #region Window
        /// <summary>
        /// Both properties read through MyWindow on every access instead of caching, so they always
        /// reflect the window's current page and detector objects.
        /// </summary>
        private FindMatchPage MyPage { get => MyWindow.MyFindMatchPage; }
        private PxFindMatchDetection MyPxFindMatchDetection { get => MyWindow.MyVisionDirector.MyPxCore.MyPxFindMatchDetection;}
        internal bool Activate
        {
            get => _Activate;
            // The base class is updated first. Deactivating unsubscribes every handler that
            // _EnableEvents added. Activating registers the test routine, writes the current
            // parameters into the page (which also subscribes the events), and installs this tab's
            // camera-region draw and set callbacks on the window.
            set
            {
                base.Activate = value;
                if (!value) _DisableEvents();
                else
                {
                    MyWindow.StartAll(StartFindMatchTest, MyWindow.FindMatchTab);
                    _SetParamatersValues();
                    MyWindow.AllFilters = true;
                    MyWindow.MyBorderManager.BorderEnable = false;
                    MyWindow.MyDrawCameraRegion = DrawCameraRegion;
                    MyWindow.SetCameraRegion = SetCameraRegion;
                    // Points the shared reset hook at the find-match data frame, so a generic
                    // reset clears this detector's counters.
                    Utility.ResetDataFrame = MyWindow.MyVisionDirector.MyFindMatch.DataFrame.ResetData;
                }
                _Activate = value;
            }
        }
        #endregion

        #region Model Image
        private void _DisableCrop()
        {
            // Clearing ExternalMouseUp is also the flag that BtnGetByMouse_Click checks to know
            // crop mode is off.
            MouseFunctions.ExternalMouseUp = null;
            ElementManipulation.SetMoveObj(0, _GetMouseDown, MyPage.BtnGetByMouse, null);
        }
        private void _DrawAcqReg()
        {
            // Drawing goes onto a clone so the stored frame stays clean. The crop below is taken
            // from the original, so the red rectangle and handles never end up in the model image.
            Emgu.CV.Image<Bgr, byte> _Image = MyWindow.SaveOriginalImageOut.Clone();
            _Image.Draw(_AcqReg, new Bgr(0, 0, 255), 2);
            // Each handle is drawn as a filled circle of radius 5 (thickness -1 means filled).
            System.Drawing.Point[] p = _GetHandle();
            for (int i = 0; i < p.Length; i++)
            {
                Emgu.CV.Structure.CircleF _Cr = new();
                _Cr.Center = new System.Drawing.PointF(p[i].X, p[i].Y);
                _Cr.Radius = 5;
                _Image.Draw(_Cr, new Bgr(0, 0, 255), -1);
            }
            _Crop = new Emgu.CV.Mat(MyWindow.SaveOriginalImageOut.Mat, _AcqReg);
            // The crop is encoded as BMP into a memory stream for a WPF BitmapImage. Because no
            // CacheOption is set, the stream is left open so the image can read from it.
            MemoryStream ms = new();
            _Crop.Bitmap.Save(ms, ImageFormat.Bmp);
            _ImageCropped = new System.Windows.Media.Imaging.BitmapImage();
            _ImageCropped.BeginInit();
            ms.Seek(0, System.IO.SeekOrigin.Begin);
            _ImageCropped.StreamSource = ms;
            _ImageCropped.EndInit();
            MyPage.PictureModelImageCrop.Source = _ImageCropped;
            MyWindow.PutImageInVision(_Image);
        }
        private bool _SetNewImage()
        {
            string _Name = MyPage.NewName.Text.Trim();
            if (!PxGeneral.GetValidFileName(_Name))
            {
                MessageBox.Show("Invalid File Name", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            // Any extension the user typed is replaced: "part.png" becomes "part.jpg", and "part"
            // becomes "part.jpg".
            _Name = Path.GetFileNameWithoutExtension(_Name);
            _Name += ".jpg";
            string NewFileName = PxGeneral.ModelImagesPath + "\\" + _Name;
            if (File.Exists(NewFileName))
            {
                MessageBoxResult r = MessageBox.Show("Over Write the current image: " + _Name, "SYLELIX",
                MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes, MessageBoxOptions.ServiceNotification);
                // Declining the overwrite still returns true, so the caller disables the Set
                // buttons without saving anything.
                if (r == MessageBoxResult.No) return true;
            }

            // Clearing the current model name sends _SetImage into its first-save branch. It then
            // writes under _Name directly instead of asking to overwrite the existing model.
            MyWindow.MyVisionDirector.MyPxCore.MyPxFindMatchDetection.ModelImage = "";
            _SetImage(_Name);
            return true;
        }
        private void _SetImage(string _NewFileName = "")
        {
            if (_Crop == null)
            {
                MessageBox.Show("No Image Cropped", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }


            string _FileName = Path.GetFileName(MyWindow.MyVisionDirector.MyPxCore.MyPxFindMatchDetection.ModelImage);
            // No model yet: the file is saved under the given name, or under "New.jpg" when none
            // is given. Only the bare file name is stored in ModelImage. The crop preview then
            // moves into the main model picture and crop mode ends.
            if (_FileName == "")
            {
                if (_NewFileName == "") _FileName = "New.jpg";
                else _FileName = _NewFileName;

                string NewFileName = PxGeneral.ModelImagesPath + "\\" + _FileName;
                Utility.SaveJpgImage(_Crop, NewFileName);
                MyWindow.MyVisionDirector.MyPxCore.MyPxFindMatchDetection.ModelImage = _FileName;
                MyPage.PictureModelImage.Source = _ImageCropped;
                MyPage.PictureModelImageCrop.Source = null;
                _DisableCrop();
                MyPage.LblNameModelImage.Content = _FileName;
                return;
            }
            // A model already exists, so the user must confirm before it is replaced; answering No
            // keeps everything, including crop mode.
            MessageBoxResult r = MessageBox.Show("Over Write the current image: " + _FileName, "SYLELIX",
               MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes, MessageBoxOptions.ServiceNotification);
            if (r == MessageBoxResult.No) return;



            try
            {
                Utility.SaveJpgImage(_Crop, MyWindow.MyVisionDirector.MyPxCore.MyPxFindMatchDetection.ModelImage);
                MyWindow.MyVisionDirector.MyPxCore.MyPxFindMatchDetection.ModelImage = _FileName;
                MyPage.PictureModelImage.Source = _ImageCropped;
                MyPage.PictureModelImageCrop.Source = null;
                _DisableCrop();
            }
            catch
            {
                MessageBox.Show("Set Image Error", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            
        }
        #endregion

        #region Mouse
        private void _MouseUp(System.Drawing.Point _P)
        {
            // Releasing the mouse ends the drag; the rectangle keeps its last size and position.
            _IdxMove = -1;
        }
        private void _MouseMove(int X, int Y)
        {
            if (_IdxMove == -1) return;

            switch (_IdxMove)
            {
                // Top handle: the bottom edge stays fixed. From Y=10, H=50, dragging to Y=5 gives
                // H=55 and Y=5. Dragging to Y=55 gives H=5, which is raised to 10 while Y stays at
                // 10.
                case 0:
                    _AcqReg.Height = _AcqReg.Height + (_AcqReg.Y - Y);
                    if (_AcqReg.Height < 10) _AcqReg.Height = 10;
                    else _AcqReg.Y = Y;
                    break;
                // Right handle: the left edge stays fixed. With X=10 and the mouse at 200, Width
                // becomes 190; on a 150-pixel-wide image it is cut to 140 so the rectangle stays
                // inside the frame.
                case 1:
                    _AcqReg.Width = X - _AcqReg.X;
                    if (_AcqReg.Width < 10) _AcqReg.Width = 10;
                    if (_AcqReg.Width + _AcqReg.X > MyWindow.SaveOriginalImageOut.Width)
                        _AcqReg.Width = MyWindow.SaveOriginalImageOut.Width - _AcqReg.X;
                    break;
                // Bottom handle: the same as the right handle, but vertical, with a minimum height
                // of 10 and clipping to the image height.
                case 2:
                    _AcqReg.Height = Y - _AcqReg.Y;
                    if (_AcqReg.Height < 10) _AcqReg.Height = 10;
                    if (_AcqReg.Height + _AcqReg.Y > MyWindow.SaveOriginalImageOut.Height)
                        _AcqReg.Height = MyWindow.SaveOriginalImageOut.Height - _AcqReg.Y;
                    break;
                // Left handle: the right edge stays fixed, and the minimum width of 10 leaves X
                // unchanged once reached.
                case 3:
                    _AcqReg.Width = _AcqReg.Width + (_AcqReg.X - X);
                    if (_AcqReg.Width < 10) _AcqReg.Width = 10;
                    else _AcqReg.X = X;
                    break;
                // Centre handle: moves the whole rectangle so the mouse is at its centre, then
                // clamps it into [0, image size - rectangle size] on each axis without resizing
                // it.
                case 4:
                    _AcqReg.X = X - _AcqReg.Width / 2;
                    _AcqReg.Y = Y - _AcqReg.Height / 2;
                    if (_AcqReg.X < 0) _AcqReg.X = 0;
                    if (_AcqReg.X + _AcqReg.Width > MyWindow.SaveOriginalImageOut.Width)
                        _AcqReg.X = MyWindow.SaveOriginalImageOut.Width - _AcqReg.Width;

                    if (_AcqReg.Y < 0) _AcqReg.Y = 0;
                    if (_AcqReg.Y + _AcqReg.Height > MyWindow.SaveOriginalImageOut.Height)
                        _AcqReg.Y = MyWindow.SaveOriginalImageOut.Height - _AcqReg.Height;
                    break;


            }
           
            // Redrawing after every move keeps the on-screen rectangle and the crop preview in
            // step with _AcqReg.
            _DrawAcqReg();
        }
        private void _GetMouseDown(System.Drawing.Point _P)
        {
            // The raw mouse point is converted to image coordinates before hit-testing, so it is
            // in the same space as _AcqReg.
            MouseFunctions.ConvertPoint(_P, out int X, out int Y);
            _GetClickIdx(X, Y);
        }
        private void _GetClickIdx(int _X, int _Y)
        {
            _MouseClickX = _X;
            _MouseClickY = _Y;
            _ShowDraw();
        }
        private void _ShowDraw()
        {

            // Resets first, so a click that misses every handle leaves nothing grabbed.
            _IdxMove = -1;
            System.Drawing.Point[] p = _GetHandle();
            for (int i = 0; i < p.Length; i++)
            {
                // Each handle gets a square hit box of ±HandleRadius. Handles are tested in order
                // 0 to 4 and the first hit wins, so an edge handle takes priority over the centre
                // when they overlap on a small rectangle.
                int X = p[i].X - ImageDraw.GenericDraw.HandleRadius;
                int X1 = p[i].X + ImageDraw.GenericDraw.HandleRadius;
                int Y = p[i].Y - ImageDraw.GenericDraw.HandleRadius;
                int Y1 = p[i].Y + ImageDraw.GenericDraw.HandleRadius;

                if (_MouseClickX < X || _MouseClickX > X1) continue;
                if (_MouseClickY < Y || _MouseClickY > Y1) continue;
                _IdxMove = i;
                return;
            }
        }
        /// <summary>
        /// Handle positions are the edge midpoints and the centre, in the order _MouseMove expects.
        /// For the default rectangle (10,10,100,50) they are (60,10), (110,35), (60,60), (10,35)
        /// and (60,35).
        /// </summary>
        private System.Drawing.Point[] _GetHandle()
        {
            System.Drawing.Point[] _P = new System.Drawing.Point[5];
            _P[0] = new System.Drawing.Point(_AcqReg.X + _AcqReg.Width / 2, _AcqReg.Y);
            _P[1] = new System.Drawing.Point(_AcqReg.X + _AcqReg.Width, _AcqReg.Y + _AcqReg.Height / 2);
            _P[2] = new System.Drawing.Point(_AcqReg.X + _AcqReg.Width / 2, _AcqReg.Y + _AcqReg.Height);
            _P[3] = new System.Drawing.Point(_AcqReg.X, _AcqReg.Y + _AcqReg.Height / 2);
            _P[4] = new System.Drawing.Point(_AcqReg.X + _AcqReg.Width / 2, _AcqReg.Y + _AcqReg.Height / 2);
            return _P;
        }
        #endregion

        #region DefaultBtn
        private void _Exit()
        {
            Activate = false;
        }
        private void _Default()
        {
            SetDefaultFindMatch();
        }
        private void _SetDefaultBtn()
        {
            // The standard button bar calls _Exit to deactivate the tab and _Default to restore
            // the detector defaults.
            _BtnDef = new StandardButtons(MyWindow, MyPage.BtnDefGrid, _Exit, _Default);
        }
        #endregion

        #region Sliders
        private void _SetSlider()
        {
            _TypeSearchValues = new string[3];
            _TypeSearchValues[0] = "Sqdiff";
            _TypeSearchValues[1] = "Ccoeff";
            _TypeSearchValues[2] = "Ccorr";

            // Each slider is bound to the detector property named by nameof, so moving it writes
            // that property. Its range comes from the numeric arguments, for example 0–1000 for
            // the score threshold and 0.1–10 for the angle step.
            _SliderScoreOk = new(MyWindow, MyPxFindMatchDetection, MyPage.GridScoreOk,
                nameof(MyPxFindMatchDetection.ScoreOk), "Score Ok", 0, 1000, 1, 0);
            _SliderTypeSearch = new(MyWindow, MyPxFindMatchDetection, MyPage.GridTypeSearch,
                nameof(MyPxFindMatchDetection.TypeSearch), "Type Search", 0, 2, 1, 0, "-1", _TypeSearchValues);
            // A step of 1 makes each arrow press move Type Search exactly one option among its
            // three labels.
            _SliderTypeSearch.SliderValue.SmallChange = 1;
            _SliderMultiObjT = new(MyWindow, MyPxFindMatchDetection, MyPage.GridMultiObjT,
                nameof(MyPxFindMatchDetection.MultiObjectsDistanceTolerance), "Multi Obj %", 1, 100, 1, 0);
            _SliderDetectAngle = new(MyWindow, MyPxFindMatchDetection, MyPage.GridDeltaAngle,
                nameof(MyPxFindMatchDetection.DetectAngleValue), "Detect Angle", 0, 35, 1, 0, "0");
            _SliderStepAngle = new(MyWindow, MyPxFindMatchDetection, MyPage.GridStepAngle,
                nameof(MyPxFindMatchDetection.StepAngle), "Step Angle", 0.1, 10, 0, 1);
            _SliderLaplacian = new(MyWindow, MyPxFindMatchDetection, MyPage.GridLaplacian,
                nameof(MyPxFindMatchDetection.ValLaplacianFilter), "Filter Angle", 0, 16, 1, 0, "0");
        }
        #endregion

        #region FindMatch Test

        internal void StartFindMatchTest()
        {
            // The test routine calls _GetFrames on each cycle.
            Utility.StartTest(_GetFrames);
        }

        private void _GetFramesArray()
        {
            PxDataFrame[] Frame;
            try
            {
                Emgu.CV.Mat _Mat = new();
                NorreVo.PxCore.PxVisionError Ret;
                // In multi-frame mode the window's captured frame is passed to the detector;
                // otherwise the detector acquires its own frame. Either way, _Mat returns the
                // image to draw on.
                if (Utility.MultiFrame == true)
                {
                    _FrameCapture = MyWindow.FrameCapture;
                    _Mat = _FrameCapture;
                    Ret = MyWindow.MyVisionDirector.MyFindMatch.GetFindMatchArray(_Mat, out Frame, out _Mat);
                }
                else Ret = MyWindow.MyVisionDirector.MyFindMatch.GetFindMatchArray(out Frame, out _Mat);
                MyWindow.GetDataFrame(_Mat, out Emgu.CV.Image<Bgr, byte> ImageOut);
                // If capture stopped during detection, nothing is drawn or shown for this cycle.
                if (MyWindow.CaptureIsStart == false) return;

                MyWindow.MyRegionManager.DrawCameraRegionInImage(ref ImageOut, MyPxFindMatchDetection.CameraRegion);


                // The counter is passed before it is incremented, so the first cycle uses 0.
                Utility.GetTimes(_IncAcq++, out string _Time, out string _FpsS);

                string _TWH = "";
                string _TCxCy = "";
                string _Sangle = "";
                // The deviation label shows only a placeholder in multi-object mode.
                string _TDCxDCy = "*****";
                string _TScore = "";
                string _NrObj = "Nr. Obj: " + Frame.Length.ToString();
                
                // The grid centre is set for each object in turn, so it ends at the last object.
                // Width and height keep only the last object's values. Position, angle and score
                // accumulate as "(0)… (1)…", each tagged by its index.
                for (int i = 0; i<Frame.Length; i++)
                {

                    MyWindow.MyPxGrid.CenterX = Frame[i].XpixelDistance;
                    MyWindow.MyPxGrid.CenterY = Frame[i].YpixelDistance;
                    ImageDraw.MarkerDraw.DrawFindMatch(ref ImageOut, Frame[i].XpixelDistance, Frame[i].YpixelDistance, Frame[i].Angle,
                        MyWindow.MyVisionDirector.MyFindMatch.MyFindMatchStruArray[i].RegionOk);

                    _GetFrameData(Frame[i],out string _TmpWH, out string _TmpCxCy, out string _TmpDCxDCy, out string _TmpAcqOk,
                        out string _TmpAcqErr, out string _TmpAngle);

                    _TWH = _TmpWH;
                    _TCxCy = _TCxCy + "(" + i.ToString() + ")" + _TmpCxCy + " ";
                   _Sangle = _Sangle + "(" + i.ToString() + ")" + _TmpAngle + " ";
                    _TScore = _TScore + "(" + i.ToString() + ")" + MyWindow.MyVisionDirector.MyFindMatch.MyFindMatchStruArray[i].Score + " ";

                }

                    // The label updates are queued to the dispatcher that owns the controls,
                    // whichever thread runs this method. The delegate reads the _IncAcq field when
                    // it runs, so it may show a later count than this cycle's.
                    MyPage.LblAcqOk.Dispatcher.BeginInvoke((Action)(() =>
                {

                    MyPage.LblAngle.Content = _Sangle;
                    MyPage.LblWH.Content = _TWH;
                    MyPage.LblCxCy.Content = _TCxCy;
                    MyPage.LblDCxDCy.Content = _TDCxDCy;
                    MyPage.LblScore.Content = _TScore;
                    MyPage.LblAcqOk.Content = _IncAcq.ToString();
                    MyPage.LblAcqErr.Content = "****";
                    MyPage.LblSec.Content = _Time;
                    MyPage.LblFps.Content = _FpsS;
                    MyPage.LblNrObj.Content = _NrObj;

                }), System.Windows.Threading.DispatcherPriority.Background);

                MyWindow.PutImageInVision(ImageOut);
                MyWindow.PutImageInVision(ImageOut);
            }
            catch
            {

            }
        }

        private void _GetFrames()
        {
            // The multi-objects checkbox selects the array path, which has its own counters and
            // labels.
            if (_MultiObjects)
            {
                _GetFramesArray();
                return;
            }

            PxDataFrame Frame;
            try
            {
                Emgu.CV.Mat _Mat = new();
                NorreVo.PxCore.PxVisionError Ret;
                if (Utility.MultiFrame == true)
                {
                    _FrameCapture = MyWindow.FrameCapture;
                    _Mat = _FrameCapture;
                    Ret = MyWindow.MyVisionDirector.MyFindMatch.GetFindMatch(_Mat, out Frame, out _Mat);
                }
                else Ret = MyWindow.MyVisionDirector.MyFindMatch.GetFindMatch(out Frame, out _Mat);
                MyWindow.GetDataFrame(_Mat, out Emgu.CV.Image<Bgr, byte> ImageOut);
                if (MyWindow.CaptureIsStart == false) return;
                // A detection error, or a successful call that returns no frame, draws only the
                // camera region. Markers and the grid centre are drawn only for a returned frame.
                if (Ret != PxCore.PxVisionError.VisionNoError) _DrawElements(ref ImageOut, Frame, true);
                else
                {
                    if (Frame != null) _DrawElements(ref ImageOut, Frame, false);
                    else _DrawElements(ref ImageOut, Frame, true);
                }
                // Timing uses the detector's running count of good acquisitions instead of
                // _IncAcq.
                Utility.GetTimes(Frame.TotalAcqOk, out string _Time, out string _FpsS);
                _GetFrameData(Frame, out string _WH, out string _CxCy, out string _DCxDCy,
                    out string _AcqOk, out string _ACqErr, out string _Angle);
                MyPage.LblAcqOk.Dispatcher.BeginInvoke((Action)(() =>
                {
                    MyPage.LblAngle.Content = _Angle;
                    MyPage.LblWH.Content = _WH;
                    MyPage.LblCxCy.Content = _CxCy;
                    MyPage.LblDCxDCy.Content = _DCxDCy;
                    // The score is read when the queued delegate runs, not when this cycle
                    // finishes.
                    MyPage.LblScore.Content = MyWindow.MyVisionDirector.MyFindMatch.Score.ToString();
                    MyPage.LblAcqOk.Content = _AcqOk;
                    MyPage.LblAcqErr.Content = _ACqErr;
                    MyPage.LblSec.Content = _Time;
                    MyPage.LblFps.Content = _FpsS;
                    MyPage.LblNrObj.Content = "Nr. Obj: 1";

                }), System.Windows.Threading.DispatcherPriority.Background);

                MyWindow.PutImageInVision(ImageOut);
            }
            catch
            {

            }
        }
        private void _ResetData()
        {
            // Clears the detector's frame statistics, the shared timing data and the multi-object
            // counter, so both display paths start counting again from zero.
            MyWindow.MyVisionDirector.MyFindMatch.DataFrame.ResetData();
            Utility.ResetInternalData();
            _IncAcq = 0;
        }
        private void _GetFrameData(PxDataFrame _Frame, out string _WH, out string _CxCy, out string _DCxDCy,
            out string _AcqOk, out string _AcqErr, out string _Angle)
        {
            // Details are formatted only for a good acquisition; otherwise those four labels get
            // placeholders. The totals are always filled.
            if (_Frame.AcqOk)
            {
                // double.MinValue marks a frame with no angle. Otherwise the angle is rounded to
                // one decimal, so 12.345 shows as "A12.3" in the window's number format.
                if (_Frame.Angle == double.MinValue) _Angle = "*****";
                else _Angle = "A" + Math.Round(_Frame.Angle, 1).ToString(MyWindow.NewProvider);
                _WH = "W" + _Frame.Width.ToString() + " H" + _Frame.Height.ToString();
                _CxCy = "X" + _Frame.XpixelDistance.ToString() + " Y" + _Frame.YpixelDistance.ToString();
                // Deviations are cast to int, which truncates toward zero: 3.8 shows as 3 and -3.8
                // shows as -3.
                _DCxDCy = "DX" + ((int)_Frame.GetXpixelDistanceDeviation()).ToString() +
                " DY" + ((int)_Frame.GetYpixelDistanceDeviation()).ToString();
            }
            else
            {
                _Angle = "*****";
                _WH = "*****";
                _CxCy = "*****";
                _DCxDCy = "*****";
            }
            _AcqOk = _Frame.TotalAcqOk.ToString();
            _AcqErr = _Frame.TotalAcqErr.ToString();
        }
        private void _DrawDefault()
        {
            // With no saved frame yet, there is nothing to redraw.
            if (MyWindow.SaveOriginalImageOut == null) return;

            Emgu.CV.Image<Bgr, byte> _ImageOut = MyWindow.SaveOriginalImageOut.Clone();
            MyWindow.MyRegionManager.DrawCameraRegionInImage(ref _ImageOut, MyPxFindMatchDetection.CameraRegion);
            MyWindow.PutImageInVision(_ImageOut);
        }
        #endregion
      
        #region FindMatch
        internal void SetDefaultFindMatch()
        {
            // Handlers are removed while defaults are written into the page, so updating the
            // controls does not trigger this tab's handlers. They are added back once afterwards.
            _DisableEvents();
            MyPxFindMatchDetection.SetDefault();
            _SetFindMatchParametersValues();
            _EnableEvents();
        }
        internal void DrawCameraRegion()
        {
            // Installed as the window's camera-region draw callback; it shows the saved frame with
            // only the region outline.
            Emgu.CV.Image<Bgr, byte> _ImageOut = MyWindow.SaveOriginalImageOut.Clone();
            _DrawElements(ref _ImageOut, null, true);
            MyWindow.PutImageInVision(_ImageOut);
        }
        /// <summary>
        /// Frame may be null only when _OnlyCameraRegion is true, because the marker and
        /// grid-centre code dereferences it.
        /// </summary>
        private void _DrawElements(ref Emgu.CV.Image<Bgr, byte> _ImageOut, PxDataFrame Frame, bool _OnlyCameraRegion)
        {
            MyWindow.MyRegionManager.DrawCameraRegionInImage(ref _ImageOut, MyPxFindMatchDetection.CameraRegion);
            if (_OnlyCameraRegion) return;

            ImageDraw.MarkerDraw.DrawFindMatch(ref _ImageOut, Frame.XpixelDistance, Frame.YpixelDistance, Frame.Angle,
                MyWindow.MyVisionDirector.MyFindMatch.MyFindMatchStru.RegionOk);
            
            MyWindow.MyPxGrid.CenterX = Frame.XpixelDistance;
            MyWindow.MyPxGrid.CenterY = Frame.YpixelDistance;
        }
        #endregion

        #region Parameters
        private void _SetParamatersValues()
        {
            _SetFindMatchParametersValues();
            _EnableEvents();
        }
        private void _SetFindMatchParametersValues()
        {
            // Loads the detector's camera region into the region editor, then refreshes the model
            // picture and its name.
            MyWindow.MyRegionManager.WriteParRegion(MyPxFindMatchDetection.CameraRegion);
            SetModelImage();
        }
        #endregion

        #region ModelImage
        internal void SetModelImage()
        {
            // An empty name or a file that fails to load both end in the "***" placeholder, so a
            // missing model file does not break activation.
            if (MyPxFindMatchDetection.ModelImage == "") NullImage();
            else
            {
                try
                {
                    // The source is cleared first so that a failed load below leaves no stale
                    // picture.
                    MyPage.PictureModelImage.Source = null;
                    MyPage.PictureModelImage.Source = _Image(MyPxFindMatchDetection.ModelImage);
                    MyPage.LblNameModelImage.Content = Path.GetFileName(MyPxFindMatchDetection.ModelImage);
                }
                catch
                {
                    NullImage();
                }
            }
        }
        private System.Windows.Media.ImageSource _Image(string FileName)
        {
            System.Windows.Media.Imaging.BitmapImage _Image = new();
            using (FileStream stream = new(FileName, FileMode.Open, FileAccess.Read))
            {
                _Image.BeginInit();
                // OnLoad reads all pixels during EndInit, so the image stays usable after the
                // using block closes the file.
                _Image.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                _Image.StreamSource = stream;
                _Image.EndInit();
            }
            return _Image;
        }
        internal void NullImage()
        {
            MyPage.PictureModelImage.Source = null;
            MyPage.LblNameModelImage.Content = "***";
        }
        #endregion

        #region CameraRegion
        internal bool SetCameraRegion()
        {
            // Installed as the window's set-region callback. When the region manager returns
            // false, the detector's region is left unchanged and false is returned.
            bool Ret = MyWindow.MyRegionManager.PutRegion(out System.Drawing.Rectangle _NewReg);
            if (Ret == false) return false;
            MyPxFindMatchDetection.CameraRegion = _NewReg;
            return true;
        }
        #endregion
        private void _Translate()
        {
           
        }

        #region Eventos
        /// <summary>
        /// Must stay the exact inverse of _EnableEvents. Each activation adds each handler once,
        /// and a handler added twice would fire twice per click. Removing a handler that was never
        /// added has no effect.
        /// </summary>
        private void _DisableEvents()
        {
            MyWindow.DisableEvents();
            MyPage.BtnGetByMouse.Click -= BtnGetByMouse_Click;
            MyPage.BtnSet.Click -= BtnSet_Click;
            MyWindow.CaptureStartStop -= MyWindow_CaptureStartStop;
            MyPage.MultiObjects.Click -= MultiObjects_Click;
            MyPage.BtnResetData.Click -= BtnResetData_Click;
            MyPage.BtnSetNew.Click -= BtnSetNew_Click;
        }
        private void _EnableEvents()
        {
            MyWindow.EnableEvents();
            MyPage.BtnGetByMouse.Click += BtnGetByMouse_Click;
            MyPage.BtnSet.Click += BtnSet_Click;
            MyWindow.CaptureStartStop += MyWindow_CaptureStartStop;
            MyPage.MultiObjects.Click += MultiObjects_Click;
            MyPage.BtnResetData.Click += BtnResetData_Click;
            MyPage.BtnSetNew.Click += BtnSetNew_Click;
        }
        #endregion
    }
}
