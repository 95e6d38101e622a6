/*
 * Runs the mouse tools on the main window's image box, such as measuring rectangles, lines and
 * circles, drawing polylines, cropping, sampling colour ranges and dragging measurement elements,
 * through one shared state value, MouseFunctionActivated. Arming a tool stores its code plus 100
 * and its callbacks. The next press drops the code back by 100 and snapshots the image into
 * _SaveImage. Each move then redraws a preview on a clone of that snapshot, or moves the chosen
 * element. The release dispatches on the code, may put the snapshot back, and resets everything
 * through DisableFunction. All of this runs through static fields, so only one tool can be in
 * progress at a time.
 */
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace SyleLix
{
    /// <summary>
    /// Values of MouseFunctionActivated: 0 is idle, a code above 100 is armed and waiting for a
    /// press, and a code from 1 to 18 is being dragged.
    /// </summary>
    public static class MouseFunctions
    {
        // ### Functions ###
        internal const int CROPIMAGE = 1;
        /// <summary>
        /// These tool codes double as the case labels in _PerformFunction and _TestFunction, so
        /// each one must stay distinct.
        /// </summary>
        internal const int GETRECTANGLE = 2;
        internal const int GETLINE = 3;
        internal const int GETCIRCLE = 4;
        internal const int MOVECALLIPER = 5;
        internal const int MOVEPROBE = 6;
        internal const int MOVECROSS = 7;
        internal const int MOVEPROBELINE = 8;
        internal const int MOVEFITLINE = 9;
        internal const int MOVEFITCIRCLE = 10;
        internal const int MOVEGAPCROSS = 11;
        internal const int MOVEGRAYDETECTOR = 12;
        internal const int POLYLINE = 13;
        internal const int MOVECONTRASTDETECTOR = 14;
        internal const int MOVEBRIGHTNESSDETECTOR = 15;
        internal const int MOVECROSSLINES = 16;
        internal const int GETHSV = 17;
        internal const int MOVEPROBEANGLE = 18;
        // Armed states (function + 100) the pages compare with MouseFunctionActivated.
        internal const int None = 0;
        /// <summary>
        /// Equals 104, the armed value for circle measuring.
        /// </summary>
        internal const int Circle = GETCIRCLE + 100;
        internal enum EMouseFunction
        {
            // The conversion factor is picked with the line function.
            MouseConversionFactor = GETLINE + 100
        }
        internal enum GenericMouseActivatedType
        {
            // No mouse function armed: move mode keeps the generic arrow cursor off the handles.
            KeepGeneric = None
        }
        // ### Delegates ###
        internal delegate void DGetHsv(int Hmin, int Hmax, int Smin, int Smax, int Vmin, int Vmax);
        /// <summary>
        /// GetMouseRight passes true on a right-click during a polyline. GetMouseDown passes false
        /// once the shape has been closed on its first point.
        /// </summary>
        internal delegate void DGetPoly(bool Cancel);
        internal delegate void DGetRgb(byte Rmin, byte Rmax, byte Gmin, byte Gmax, byte Bmin, byte Bmax);
        internal delegate void DImagePoly(Image<Bgr, Byte> Image);
        internal delegate void DMouseDown(System.Drawing.Point _P);
        /// <summary>
        /// Receives the press point in image pixels and the signed width and height from that point
        /// to the current position, so the last two are negative when dragging left or up.
        /// </summary>
        internal delegate bool DMouseMove(int _X, int _Y, int _W, int _H);
        internal delegate void DMouseRightDown(System.Drawing.Point _P);
        internal delegate void DexternalMouseMove(int X, int Y);
        internal delegate void DexternalMouseUp(System.Drawing.Point _P);
        /// <summary>
        /// Gets the same arguments as DMouseMove at release. _PerformFunction uses the returned
        /// value to decide whether the saved image is put back.
        /// </summary>
        internal delegate bool GetRectangleDMouseUp(int _X, int _Y, int _W, int _H);
        // ### Variables ###
        private static MainWindow _MyWindow = null;
        /// <summary>
        /// The setter calls DisableFunction, which reads the window's image box, so a window has to
        /// be assigned before any other member here is used.
        /// </summary>
        internal static MainWindow MyWindow
        {
            get { return _MyWindow; }
            set
            {
                _MyWindow = value;
                MouseFunctions.DisableFunction();
            }
        }
        /// <summary>
        /// Snapshot of the displayed image taken at the press. Previews are drawn on clones of it,
        /// and crop and colour sampling read from it.
        /// </summary>
        private static Image<Bgr, byte> _SaveImage;
        private static Button BtnGetHsvRgb = null;
        internal static DGetHsv GetHsv = null;
        internal static DGetRgb GetRgb = null;
        internal static DGetPoly GetPoly = null;
        internal static DImagePoly ImagePoly = null;
        /// <summary>
        /// Angle in degrees, counterclockwise from 3 o'clock, written by the line and polyline
        /// preview and shown in the length labels.
        /// </summary>
        internal static double LineAngle = 0;
        /// <summary>
        /// Press point in image coordinates. It is kept after release, so the next polyline press
        /// reads it as the previous vertex.
        /// </summary>
        internal static int[] _MouseDown = new int[2];
        private static readonly int[] _MouseUp = new int[2];
        /// <summary>
        /// Live-drag callback. GetMousePosition calls it only while a drag is in progress.
        /// </summary>
        private static DMouseMove MouseMove = null;
        internal static DMouseDown ExternalMouseDown = null;
        internal static DMouseRightDown ExternalMouseRightDown = null;
        internal static DexternalMouseMove ExternalMouseMove = null;
        internal static DexternalMouseUp ExternalMouseUp = null;
        /// <summary>
        /// Release callback for the rectangle, line and circle tools. PolyFunction and its siblings
        /// also treat a null value as the request to switch the tool off.
        /// </summary>
        private static GetRectangleDMouseUp GetRectangle = null;
        /// <summary>
        /// Index into the element set of the tool that MoveMeasure selected.
        /// </summary>
        private static int _MoveIndex;
        /// <summary>
        /// When true, _GetSnap rounds the line direction up to steps of 15 degrees. It is cleared
        /// on every press and at release for every tool except the line.
        /// </summary>
        internal static bool Shift = false;
        /// <summary>
        /// Segments of the polyline in progress. Entry 0 starts at the first vertex, which is the
        /// target for closing the shape.
        /// </summary>
        internal static List<LineSegment2D> PolyLineList;

        // ### functions ###
        /// <summary>
        /// Overall mouse function activation active for main window usage
        /// 0 = mouse function is not activated
        /// 1 = image cropping is activated
        /// 2 = measurement get rectangle is activated
        /// 3 = measurement get line is activated
        /// 4 = measurement get circle is activated
        /// 5 = ## user dependent ##, MouseMove
        /// </summary>
        public static int MouseFunctionActivated { get; set; } = None;

        /// <summary>
        /// Returns to idle, drops the rectangle and move callbacks, brings back the image box's
        /// full pan, zoom and menu mode, and restores the arrow cursor. The external callbacks, the
        /// colour callbacks and PolyLineList are left as they are.
        /// </summary>
        internal static void DisableFunction()
        {
            MouseFunctionActivated = None;
            GetRectangle = null;
            MouseMove = null;
            MyWindow.PxVisionImage.FunctionalMode = Emgu.CV.UI.ImageBox.FunctionalModeOption.Everything;
            MyWindow.PxVisionImage.Cursor = System.Windows.Forms.Cursors.Arrow;
        }

        /// <summary>
        /// Acts as a toggle. A second call while the tool is armed passes null callbacks, and
        /// RectangleFunction then switches the tool off.
        /// </summary>
        internal static void MeasureRectangle()
        {
            if (MouseFunctionActivated == GETRECTANGLE + 100)
            {
                RectangleFunction(null, null);
            }
            else
            {
                // Does nothing while another tool is armed or dragging, or while capture is
                // running, so one tool cannot take over another.
                if (MouseFunctionActivated != None || MyWindow.CaptureIsStart) return;
                // GetRectangleMouseMove serves as both the live and the release callback, so the
                // release only rewrites the W and H label and returns true, which removes the
                // preview.
                RectangleFunction(GetRectangleMouseMove, GetRectangleMouseMove);
                MyWindow.RestoreOriginal();
            }
        }

        /// <summary>
        /// Stores the raw tool code without adding 100, so the next move goes straight to dragging
        /// element _MeasureIdx with no press needed. The release then returns to idle without
        /// calling DisableFunction.
        /// </summary>
        internal static void MoveMeasure(int _MeasureType, int _MeasureIdx, int _IsBase)
        {
            MouseFunctionActivated = _MeasureType;
            _SaveImage = (Image<Bgr, byte>)MyWindow.PxVisionImage.Image;
            _MoveIndex = _MeasureIdx;
        }

        /// <summary>
        /// Same toggle and guard as MeasureRectangle. GetLineMouseMove serves as both callbacks, so
        /// the label shows the length and LineAngle.
        /// </summary>
        internal static void MeasureLine()
        {
            if (MouseFunctionActivated == GETLINE + 100)
            {
                LineFunction(null, null);
            }
            else
            {
                if (MouseFunctionActivated != None || MyWindow.CaptureIsStart) return;
                LineFunction(GetLineMouseMove, GetLineMouseMove);
                MyWindow.RestoreOriginal();
            }
        }

        /// <summary>
        /// Toggle like the other measure tools. Arming starts an empty segment list, and ImagePoly
        /// receives the current image so a listener starts from the plain picture.
        /// </summary>
        internal static void GetPolyLine()
        {
            if (MouseFunctionActivated == POLYLINE + 100)
            {
                PolyFunction(null, null);
            }
            else
            {
                if (MouseFunctionActivated != None || MyWindow.CaptureIsStart) return;
                PolyLineList = new List<LineSegment2D>();
                PolyFunction(GetPolyMouseUp, GetLineMouseMove);
                MyWindow.RestoreOriginal();
                var _Image = (Image<Bgr, byte>)MyWindow.PxVisionImage.Image;
                ImagePoly?.Invoke(_Image);
            }
        }

        /// <summary>
        /// Needs a loaded image and a non-null release callback, and otherwise switches everything
        /// off. The polyline tool keeps pan and zoom on, see _ActivateFunction.
        /// </summary>
        internal static void PolyFunction(GetRectangleDMouseUp _CallBackMouseUp, DMouseMove _CallBackMouseMove)
        {
            if (MyWindow.PxVisionImage.Image == null || _CallBackMouseUp == null)
            {
                DisableFunction();
                return;
            }
            _ActivateFunction(POLYLINE);
            GetRectangle = _CallBackMouseUp;
            MouseMove = _CallBackMouseMove;
        }

        /// <summary>
        /// Shows the Euclidean pixel length of the offset. It also shows that length times the
        /// camera's ConversionFactorMM, rounded to 3 decimals, together with LineAngle.
        /// </summary>
        internal static bool GetPolyMouseUp(int _X, int _Y, int _W, int _H)
        {
            var _Calculate = GetSquareLen(_W, _H);
            double _Millimeter = _Calculate;
            _Millimeter *= MyWindow.MyVisionDirector.MyPxCamera.ConversionFactorMM;
            _Millimeter = Math.Round(_Millimeter, 3);
            MyWindow.LblMeasure.Content = $"L: {_Calculate}({_Millimeter.ToString(MyWindow.NewProvider)}) A:{LineAngle.ToString(MyWindow.NewProvider)}";
            return true;
        }

        /// <summary>
        /// Builds the same label as GetPolyMouseUp and returns true, so the saved image is put back
        /// after release.
        /// </summary>
        internal static bool GetLineMouseUp(int _X, int _Y, int _W, int _H)
        {
            var _Calculate = GetSquareLen(_W, _H);
            double _Millimeter = _Calculate;
            _Millimeter *= MyWindow.MyVisionDirector.MyPxCamera.ConversionFactorMM;
            _Millimeter = Math.Round(_Millimeter, 3);
            MyWindow.LblMeasure.Content = $"L: {_Calculate}({_Millimeter.ToString(MyWindow.NewProvider)}) A:{LineAngle.ToString(MyWindow.NewProvider)}";
            return true;
        }

        /// <summary>
        /// Same toggle and guard as MeasureRectangle. GetCircleMouseMove serves as both callbacks,
        /// treating the drag length as the radius.
        /// </summary>
        internal static void MeasureCircle()
        {
            if (MouseFunctionActivated == GETCIRCLE + 100)
            {
                CircleFunction(null, null);
            }
            else
            {
                if (MouseFunctionActivated != None || MyWindow.CaptureIsStart) return;
                CircleFunction(GetCircleMouseMove, GetCircleMouseMove);
                MyWindow.RestoreOriginal();
            }
        }

        /// <summary>
        /// Needs a loaded image and a non-null release callback. A call with null callbacks is how
        /// MeasureRectangle switches the tool off.
        /// </summary>
        internal static void RectangleFunction(GetRectangleDMouseUp _CallBackMouseUp, DMouseMove _CallBackMouseMove)
        {
            if (MyWindow.PxVisionImage.Image == null || _CallBackMouseUp == null)
            {
                DisableFunction();
                return;
            }
            _ActivateFunction(GETRECTANGLE);
            GetRectangle = _CallBackMouseUp;
            MouseMove = _CallBackMouseMove;
        }

        internal static void LineFunction(GetRectangleDMouseUp _CallBackMouseUp, DMouseMove _CallBackMouseMove)
        {
            if (MyWindow.PxVisionImage.Image == null || _CallBackMouseUp == null)
            {
                DisableFunction();
                return;
            }
            _ActivateFunction(GETLINE);
            GetRectangle = _CallBackMouseUp;
            MouseMove = _CallBackMouseMove;
        }

        internal static void CircleFunction(GetRectangleDMouseUp _CallBackMouseUp, DMouseMove _CallBackMouseMove)
        {
            if (MyWindow.PxVisionImage.Image == null || _CallBackMouseUp == null)
            {
                DisableFunction();
                return;
            }
            _ActivateFunction(GETCIRCLE);
            GetRectangle = _CallBackMouseUp;
            MouseMove = _CallBackMouseMove;
        }

        /// <summary>
        /// Shares the GETHSV state with RGBFunction, so a call while either one is armed switches
        /// it off and sets the button back to "Mouse". When arming, it clears GetRgb, and
        /// _PerformGetHSVRGB uses that to pick the HSV path.
        /// </summary>
        internal static void HSVFunction(GetRectangleDMouseUp _CallBackMouseUp, DMouseMove _CallBackMouseMove, Button _BtnGetHsv, DGetHsv _GetHsv)
        {
            if (MyWindow.PxVisionImage.Image == null)
            {
                DisableFunction();
                return;
            }
            if (MouseFunctionActivated == GETHSV + 100)
            {
                DisableFunction();
                BtnGetHsvRgb.Content = "Mouse";
                GetHsv = null;
                BtnGetHsvRgb = null;
                return;
            }
            _ActivateFunction(GETHSV);
            BtnGetHsvRgb = _BtnGetHsv;
            BtnGetHsvRgb.Content = "Get";
            MouseMove = _CallBackMouseMove;
            GetHsv = _GetHsv;
            GetRgb = null;
        }

        /// <summary>
        /// Arms the same GETHSV state as HSVFunction, but sets GetRgb and clears GetHsv, so the
        /// release reports BGR channel ranges instead.
        /// </summary>
        internal static void RGBFunction(GetRectangleDMouseUp _CallBackMouseUp, DMouseMove _CallBackMouseMove, Button _BtnGetRgb, DGetRgb _GetRgb)
        {
            if (MyWindow.PxVisionImage.Image == null)
            {
                DisableFunction();
                return;
            }
            if (MouseFunctionActivated == GETHSV + 100)
            {
                DisableFunction();
                BtnGetHsvRgb.Content = "Mouse";
                GetRgb = null;
                BtnGetHsvRgb = null;
                return;
            }
            _ActivateFunction(GETHSV);
            BtnGetHsvRgb = _BtnGetRgb;
            BtnGetHsvRgb.Content = "Get";
            MouseMove = _CallBackMouseMove;
            GetRgb = _GetRgb;
            GetHsv = null;
        }

        /// <summary>
        /// Toggles cropping and changes the crop button's caption each way. No release callback is
        /// needed because _PerformFunction handles CROPIMAGE itself.
        /// </summary>
        internal static void CropFunction(GetRectangleDMouseUp _CallBackMouseUp, DMouseMove _CallBackMouseMove)
        {
            if (MyWindow.PxVisionImage.Image == null)
            {
                DisableFunction();
            }
            else if (MouseFunctionActivated == CROPIMAGE + 100)
            {
                MyWindow.BtnCropImage.Content = "Capture";
                DisableFunction();
            }
            else
            {
                MyWindow.BtnCropImage.Content = "Crop";
                _ActivateFunction(CROPIMAGE);
                MouseMove = _CallBackMouseMove;
            }
        }

        /// <summary>
        /// Adds 100 to mark the tool as armed, so the first press still has to start the drag. It
        /// also switches the cursor to a cross.
        /// </summary>
        private static void _ActivateFunction(int _Value)
        {
            _Value += 100;
            // The polyline keeps pan and zoom so the user can move around between vertices. The
            // other tools use Minimum, which turns off the box's own pan and zoom so that a drag
            // reaches these handlers.
            if (_Value == POLYLINE + 100)
                MyWindow.PxVisionImage.FunctionalMode = Emgu.CV.UI.ImageBox.FunctionalModeOption.PanAndZoom;
            else
                MyWindow.PxVisionImage.FunctionalMode = Emgu.CV.UI.ImageBox.FunctionalModeOption.Minimum;
            MyWindow.PxVisionImage.Cursor = System.Windows.Forms.Cursors.Cross;
            MouseFunctionActivated = _Value;
        }

        /// <summary>
        /// Maps a control pixel to an image pixel by undoing the zoom and adding the scroll
        /// offsets. For example, with zoom 2, scroll (30, 10) and P = (101, 50): 50.5 rounds to
        /// even and gives 50, and 25 stays 25, so the result is (80, 35).
        /// </summary>
        internal static void ConvertPoint(System.Drawing.Point _P, out int _X, out int _Y)
        {
            double _Dx = _P.X;
            double _Dy = _P.Y;

            _Dx = _Dx / MyWindow.PxVisionImage.ZoomScale;
            _Dy = _Dy / MyWindow.PxVisionImage.ZoomScale;

            _X = Convert.ToInt32(_Dx);
            _Y = Convert.ToInt32(_Dy);

            _X = _X + MyWindow.PxVisionImage.HorizontalScrollBar.Value;
            _Y = _Y + MyWindow.PxVisionImage.VerticalScrollBar.Value;

            // Only the upper edge is clamped, to the camera's maximum resolution minus 1, so 1300
            // becomes 1279 when the width is 1280. Callers reject negative results themselves.
            if (_X >= MyWindow.MyVisionDirector.MyPxCamera.MaxWidthResolution)
                _X = (int)MyWindow.MyVisionDirector.MyPxCamera.MaxWidthResolution - 1;

            if (_Y >= MyWindow.MyVisionDirector.MyPxCamera.MaxHeightResolution)
                _Y = (int)MyWindow.MyVisionDirector.MyPxCamera.MaxHeightResolution - 1;
        }

        /// <summary>
        /// A right-click while the polyline is armed or in progress is reported as a cancel through
        /// GetPoly. Any other right-click goes to the external handler.
        /// </summary>
        internal static void GetMouseRight(System.Drawing.Point _P)
        {
            if (MouseFunctionActivated == POLYLINE || MouseFunctionActivated == POLYLINE + 100)
            {
                GetPoly?.Invoke(true);
            }
            else ExternalMouseRightDown?.Invoke(_P);
        }

        /// <summary>
        /// When idle, the press goes only to the external handler. When a tool is active, the press
        /// is converted and stored as the drag origin.
        /// </summary>
        internal static void GetMouseDown(System.Drawing.Point _P)
        {
            if (MouseFunctionActivated == None)
            {
                ExternalMouseDown?.Invoke(_P);
                return;
            }
            Shift = false;
            // The previous press is read before ConvertPoint overwrites _MouseDown, because the
            // polyline segment runs from the old vertex to the new one.
            int _X1 = _MouseDown[0];
            int _Y1 = _MouseDown[1];
            ConvertPoint(_P, out _MouseDown[0], out _MouseDown[1]);
            // This holds only from the second press on. The first press still sees the armed value
            // POLYLINE + 100, so no segment is added until there are two points.
            if (MouseFunctionActivated == POLYLINE)
            {
                LineSegment2D _Line = new LineSegment2D();
                _Line.P1 = new System.Drawing.Point(_X1, _Y1);
                _Line.P2 = new System.Drawing.Point(_MouseDown[0], _MouseDown[1]);
                // Closing needs at least two finished segments and a press near the first vertex.
                // The end is then set exactly on that vertex, listeners are told, and the tool
                // ends.
                if (PolyLineList.Count > 1)
                {
                    if (PxVisionUtility.PxGeneral.IsNearPoint(_Line.P2, PolyLineList[0].P1, PxVisionUtility.PxGeneral.NearLevel.NormalNear))
                    {
                        _Line.P2 = new System.Drawing.Point(PolyLineList[0].P1.X, PolyLineList[0].P1.Y);
                        PolyLineList.Add(_Line);
                        GetPoly?.Invoke(false);
                        DisableFunction();
                        return;
                    }
                }
                PolyLineList.Add(_Line);
            }
            // Moves from armed to dragging and takes the snapshot that the previews and the
            // release work from.
            if (MouseFunctionActivated > 100)
            {
                MouseFunctionActivated -= 100;
                _SaveImage = (Image<Bgr, byte>)MyWindow.PxVisionImage.Image;
            }
        }

        /// <summary>
        /// A registered external release handler takes every release and bypasses the tools
        /// completely.
        /// </summary>
        internal static void GetMouseUp(System.Drawing.Point _P)
        {
            if (ExternalMouseUp != null)
            {
                ExternalMouseUp?.Invoke(_P);
                return;
            }

            if (MouseFunctionActivated == None)
                return;

            ConvertPoint(_P, out _MouseUp[0], out _MouseUp[1]);

            // Keeps snapping only for the line tool.
            if (MouseFunctionActivated != GETLINE)
                Shift = false;

            // With Shift set, the release point is moved onto the snapped direction, so the
            // measured line matches the preview. The angle output is discarded here.
            GetSnapToAngle(_MouseUp[0], _MouseUp[1], out _MouseUp[0], out _MouseUp[1], out double _Angle);
            _PerformFunction();
        }

        /// <summary>
        /// Handles the release of the dragging tool. The _Restore flag decides whether the pre-drag
        /// snapshot replaces the preview before DisableFunction.
        /// </summary>
        private static void _PerformFunction()
        {
            bool _Restore = false;

            switch (MouseFunctionActivated)
            {
                case CROPIMAGE:
                    {
                        _Restore = true;
                        _PerformCrop();
                        MyWindow.BtnCropImage.Content = "Capture";
                        break;
                    }

                case GETRECTANGLE:
                case GETLINE:
                case GETCIRCLE:
                    {
                        // Gets the press point and the signed offset to the release point. The
                        // callback's result decides the restore.
                        _Restore = (bool)GetRectangle?.Invoke(_MouseDown[0], _MouseDown[1], _MouseUp[0] - _MouseDown[0], _MouseUp[1] - _MouseDown[1]);
                    }
                    break;

                case MOVECALLIPER:
                case MOVEPROBE:
                case MOVECROSS:
                case MOVEPROBELINE:
                case MOVEFITLINE:
                case MOVEFITCIRCLE:
                case MOVEGAPCROSS:
                case MOVEGRAYDETECTOR:
                case MOVECONTRASTDETECTOR:
                case MOVEBRIGHTNESSDETECTOR:
                case MOVECROSSLINES:
                case MOVEPROBEANGLE:
                    {
                        // Element drags only return to idle. The pan mode and cursor set by any
                        // earlier tool are not reset.
                        MouseFunctionActivated = None;
                        return;
                    }

                case POLYLINE:
                    //Wait for the mouse up
                    return;
                case GETHSV:
                    // Putting the snapshot back removes the red sampling rectangle.
                    _Restore = true;
                    _PerformGetHSVRGB();
                    break;
            }
            if (_Restore)
                MyWindow.PxVisionImage.Image = _SaveImage;
            DisableFunction();
        }

        /// <summary>
        /// The area is taken between the press point and the release point, in any drag direction.
        /// Any exception is swallowed, so no range is reported. Emgu's byte Hsv uses the OpenCV hue
        /// range of 0 to 180.
        /// </summary>
        private static void _PerformGetHSVRGB()
        {
            BtnGetHsvRgb.Content = "Mouse";
            BtnGetHsvRgb = null;
            try
            {
                // Uses the smaller coordinates as the corner and absolute differences as the size,
                // so a drag toward the upper left gives the same region as one toward the lower
                // right.
                Mat _SaveMat = new Mat(_SaveImage.Mat, new System.Drawing.Rectangle(Math.Min(_MouseDown[0], _MouseUp[0]), Math.Min(_MouseDown[1], _MouseUp[1]), Math.Abs(_MouseUp[0] - _MouseDown[0]), Math.Abs(_MouseUp[1] - _MouseDown[1])));
                var _Image = _SaveMat.ToImage<Bgr, byte>(false);
                var _ImageHsv = _Image.Convert<Hsv, Byte>();
                if (GetHsv != null)
                {
                    var _hsv = _ImageHsv.Split();
                    var _Hvalue = _hsv[0].Mat.GetValueRange();
                    var _Svalue = _hsv[1].Mat.GetValueRange();
                    var _Vvalue = _hsv[2].Mat.GetValueRange();
                    GetHsv?.Invoke((int)_Hvalue.Min, (int)_Hvalue.Max, (int)_Svalue.Min, (int)_Svalue.Max, (int)_Vvalue.Min, (int)_Vvalue.Max);
                }
                else
                {
                    // Split follows the Bgr channel order, so index 0 is blue. The values are
                    // reordered to red, green, blue for the callback.
                    var _rgb = _Image.Split();
                    var _Bvalue = _rgb[0].Mat.GetValueRange(); // blue
                    var _Gvalue = _rgb[1].Mat.GetValueRange(); //GREEN
                    var _Rvalue = _rgb[2].Mat.GetValueRange(); // REd
                    GetRgb?.Invoke((byte)_Rvalue.Min, (byte)_Rvalue.Max, (byte)_Gvalue.Min, (byte)_Gvalue.Max, (byte)_Bvalue.Min, (byte)_Bvalue.Max);
                }
            }
            catch { }
            // Only GetHsv is cleared here. GetRgb stays set until the next HSVFunction or
            // RGBFunction call.
            GetHsv = null;
        }

        /// <summary>
        /// Cuts the dragged region out of the snapshot, using the same normalisation as the colour
        /// sampling, and passes it to Utility.SaveJpgImage with a null second argument.
        /// </summary>
        private static void _PerformCrop()
        {
            Mat _SaveMat = new Mat(_SaveImage.Mat, new System.Drawing.Rectangle(Math.Min(_MouseDown[0], _MouseUp[0]), Math.Min(_MouseDown[1], _MouseUp[1]), Math.Abs(_MouseUp[0] - _MouseDown[0]), Math.Abs(_MouseUp[1] - _MouseDown[1])));
            Utility.SaveJpgImage(_SaveMat, null);
        }

        /// <summary>
        /// Shows the signed width and height in pixels and each one times ConversionFactorMM,
        /// rounded to 3 decimals.
        /// </summary>
        internal static bool GetRectangleMouseMove(int _X, int _Y, int _W, int _H)
        {
            double _FactorMM = Math.Round(_W * MyWindow.MyVisionDirector.MyPxCamera.ConversionFactorMM, 3);
            double _FactorMM1 = Math.Round(_H * MyWindow.MyVisionDirector.MyPxCamera.ConversionFactorMM, 3);
            MyWindow.LblMeasure.Content = $"W: {_W}({_FactorMM.ToString(MyWindow.NewProvider)}) H: {_H}({_FactorMM1.ToString(MyWindow.NewProvider)})";
            return true;
        }

        internal static bool GetLineMouseMove(int _X, int _Y, int _W, int _H)
        {
            var _Calculate = GetSquareLen(_W, _H);
            double _Mm = _Calculate;
            _Mm *= MyWindow.MyVisionDirector.MyPxCamera.ConversionFactorMM;
            _Mm = Math.Round(_Mm, 3);
            MyWindow.LblMeasure.Content = $"L: {_Calculate}({_Mm.ToString(MyWindow.NewProvider)}) A:{LineAngle.ToString(MyWindow.NewProvider)}";
            return true;
        }

        internal static bool GetCircleMouseMove(int _X, int _Y, int _W, int _H)
        {
            var _Calculate = GetSquareLen(_W, _H);
            double _Mm = _Calculate;
            _Mm *= MyWindow.MyVisionDirector.MyPxCamera.ConversionFactorMM;
            _Mm = Math.Round(_Mm, 3);
            // The diameter is the already rounded millimetre radius times 2, rounded again.
            double _Mm1 = Math.Round(_Mm * 2, 3);
            MyWindow.LblMeasure.Content = $"R: {_Calculate}({_Mm.ToString(MyWindow.NewProvider)}) D: {_Calculate * 2}({_Mm1.ToString(MyWindow.NewProvider)})";
            return true;
        }

        /// <summary>
        /// Euclidean length rounded to the nearest integer, with halves going to even. For example,
        /// (3, -4) gives 5.
        /// </summary>
        internal static int GetSquareLen(int _W, int _H)
        {
            double Dw = Math.Abs(_W);
            double Dh = Math.Abs(_H);
            double _Value = Math.Sqrt(Dw * Dw + Dh * Dh);
            return Convert.ToInt32(_Value);
        }

        /// <summary>
        /// Every pointer move passes through here. It updates the preview or the element drag, the
        /// live callbacks, and the coordinate and pixel labels.
        /// </summary>
        internal static void GetMousePosition(System.Drawing.Point _P)
        {
            ConvertPoint(_P, out int _X, out int _Y);

            // Positions left of or above the image are ignored completely, including by the
            // external handler.
            if (_Y < 0 || _X < 0) return;

            //Restore the image if necessary help to depict movements/lines/boxes/circles
            _TestFunction(_X, _Y, out _X, out _Y);

            ElementManipulation.MouseMove(_X, _Y);
            // Runs only while a drag is in progress, not while a tool is only armed. The offsets
            // are signed and measured from the press.
            if (MouseMove != null && MouseFunctionActivated < 100)
                MouseMove.Invoke(_MouseDown[0], _MouseDown[1], _X - (_MouseDown[0]), _Y - (_MouseDown[1]));
            MyWindow.LblValues.Content = $"X: {_X.ToString()} Y: {_Y.ToString()}";
            if (MyWindow.PxVisionImage.Image != null)
            {
                var _Image = (Image<Bgr, byte>)MyWindow.PxVisionImage.Image;
                if (_Y < 0 || _X < 0) return;
                // The check is against the displayed image, not only the camera limits from
                // ConvertPoint. When it fails, the method returns before ExternalMouseMove is
                // called.
                if (_Y >= _Image.Height) return;
                if (_X >= _Image.Width) return;

                // The third index is the Bgr channel, so _Val is blue and _Val2 is red. Gray is
                // their plain integer average, for example (10 + 20 + 31) / 3 = 20.
                int _Val = _Image.Data[_Y, _X, 0];
                int _Val1 = _Image.Data[_Y, _X, 1];
                int _Val2 = _Image.Data[_Y, _X, 2];
                int _Val3 = (_Val + _Val1 + _Val2) / 3;
                MyWindow.LblRgbValues.Content = "RGB " + _Val2 + "," + _Val1 + "," + _Val;
                MyWindow.LblGrayValues.Content = "Gray " + _Val3;
            }
            ExternalMouseMove?.Invoke(_X, _Y);
        }

        /// <summary>
        /// Redraws the drag preview on a fresh clone of _SaveImage, or moves the selected element.
        /// Nothing happens when idle or only armed. The outputs equal the inputs except for the
        /// line and polyline tools, which return the snapped end point.
        /// </summary>
        private static void _TestFunction(int _X, int _Y, out int _Xout, out int _Yout)
        {
            _Xout = _X;
            _Yout = _Y;
            if (MouseFunctionActivated == None)
                return;
            if (MouseFunctionActivated > 100)
                return;

            // Cloning on every move means the previous preview never builds up on the snapshot.
            Image<Bgr, byte> _TestImage = _SaveImage.Clone();
            switch (MouseFunctionActivated)
            {
                case CROPIMAGE:
                case GETRECTANGLE:
                case GETHSV:
                    System.Drawing.Rectangle _RRect = new System.Drawing.Rectangle(_MouseDown[0], _MouseDown[1], _X - _MouseDown[0], _Y - _MouseDown[1]);
                    _TestImage.Draw(_RRect, new Bgr(System.Drawing.Color.Red), 2);
                    break;

                case GETLINE:
                case POLYLINE:
                    LineSegment2D _L = new LineSegment2D();
                    // Updates LineAngle and, with Shift set, moves the end point onto the snapped
                    // direction.
                    GetSnapToAngle(_X, _Y, out int _X1, out int _Y1, out LineAngle);
                    _L.P1 = new System.Drawing.Point(_MouseDown[0], _MouseDown[1]);
                    _L.P2 = new System.Drawing.Point(_X1, _Y1);
                    if (PolyLineList != null)
                    {
                        if (PolyLineList.Count > 1)
                        {
                            if (PxVisionUtility.PxGeneral.IsNearPoint(_L.P2, PolyLineList[0].P1, PxVisionUtility.PxGeneral.NearLevel.NormalNear))
                            {
                                // The closing marker's radius is 3 % of the visible image width in
                                // image pixels, kept between 5 and 20. For example, 800 px at zoom
                                // 1 gives 24, which becomes 20, and at zoom 4 gives 6.
                                double _Imw = MyWindow.PxVisionImage.Size.Width / MyWindow.PxVisionImage.ZoomScale;
                                var _Rad = _Imw * 3.0 / 100;
                                if (_Rad > 20)
                                    _Rad = 20;
                                if (_Rad < 5)
                                    _Rad = 5;
                                CircleF _Circle = new CircleF(new System.Drawing.PointF(PolyLineList[0].P1.X, PolyLineList[0].P1.Y), (float)_Rad);
                                _TestImage.Draw(_Circle, new Bgr(System.Drawing.Color.Green), 2);
                                _X1 = PolyLineList[0].P1.X;
                                _Y1 = PolyLineList[0].P1.Y;
                                _L.P2 = new System.Drawing.Point(_X1, _Y1);
                            }
                        }
                        // Draws the finished segments, then the segment being drawn, and passes
                        // the result to ImagePoly.
                        for (int _I = 0; _I < PolyLineList.Count; _I++)
                            _TestImage.Draw(PolyLineList[_I], new Bgr(System.Drawing.Color.Red), 2);
                    }
                    _TestImage.Draw(_L, new Bgr(System.Drawing.Color.Red), 2);
                    ImagePoly?.Invoke(_TestImage);
                    _Xout = _X1;
                    _Yout = _Y1;
                    break;

                case GETCIRCLE:
                    CircleF _Rc = new CircleF();
                    _Rc.Center = new System.Drawing.PointF(_MouseDown[0], _MouseDown[1]);
                    _Rc.Radius = GetSquareLen((_X - _MouseDown[0]), (_Y - _MouseDown[1]));
                    _TestImage.Draw(_Rc, new Bgr(System.Drawing.Color.Red), 2);
                    break;

                // The element cases return before the image box is reassigned, so moving an
                // element does not draw a preview here.
                case MOVECALLIPER:
                    {
                        ElementManipulation.MoveElement(MyWindow.MyCalliperMeasure.GetCalliperSet[_MoveIndex], _X, _Y);
                        return;
                    }

                case MOVEPROBE:
                    {
                        ElementManipulation.MoveElement(MyWindow.MyProbeSinglePointMeasure.GetProbeSet[_MoveIndex], _X, _Y);
                        return;
                    }

                case MOVECROSS:
                    {
                        ElementManipulation.MoveElement(MyWindow.MyCrossSectionMeasure.GetCrossSectionSet[_MoveIndex], _X, _Y);
                        return;
                    }

                case MOVEPROBELINE:
                    {
                        ElementManipulation.MoveElement(MyWindow.MyProbeLineMeasure.GetProbeLineSet[_MoveIndex], _X, _Y);
                        return;
                    }

                case MOVEPROBEANGLE:
                    {
                        ElementManipulation.MoveElement(MyWindow.MyProbeAngleMeasure.GetProbeAngleSet[_MoveIndex], _X, _Y);
                        return;
                    }

                case MOVEFITLINE:
                    {
                        ElementManipulation.MoveElement(MyWindow.MyFitLine.GetFitLineSet[_MoveIndex], _X, _Y);
                        return;
                    }

                case MOVEFITCIRCLE:
                    {
                        ElementManipulation.MoveCircle(MyWindow.MyFitCircle.GetFitCircleSet[_MoveIndex], _X, _Y);
                        return;
                    }

                case MOVEGAPCROSS:
                    {
                        ElementManipulation.MoveElement(MyWindow.MyGapCrossSectionMeasure.GetGapCrossSectionSet[_MoveIndex], _X, _Y);
                        return;
                    }

                case MOVEGRAYDETECTOR:
                    {
                        ElementManipulation.MoveDetector(MyWindow.MyGrayDetector.GetGrayDetectorSet[_MoveIndex], _X, _Y);
                        return;
                    }

                case MOVECONTRASTDETECTOR:
                    {
                        ElementManipulation.MoveDetector(MyWindow.MyContrastDetector.GetContrastDetectorSet[_MoveIndex], _X, _Y);
                        return;
                    }

                case MOVEBRIGHTNESSDETECTOR:
                    {
                        ElementManipulation.MoveDetector(MyWindow.MyBrightnessDetector.GetBrightnessDetectorSet[_MoveIndex], _X, _Y);
                        return;
                    }

                case MOVECROSSLINES:
                    {
                        ElementManipulation.MoveCrossLines(MyWindow.MyCrossLines.GetCrossLinesSet[_MoveIndex], _X, _Y);
                        return;
                    }
            }
            MyWindow.PxVisionImage.Image = _TestImage;
            MyWindow.PxVisionImage.Refresh();
        }

        /// <summary>
        /// Returns the possibly snapped end point and its direction in degrees, from 0 up to but
        /// not including 360, counterclockwise from 3 o'clock. For example, with the press at (100,
        /// 100), the point (100, 50) gives 90 and (100, 150) gives 270.
        /// </summary>
        internal static void GetSnapToAngle(int _X, int _Y, out int _X1, out int _Y1, out double _AngDrg)
        {
            _GetSnap(_X, _Y, out _X1, out _Y1, out _AngDrg);
            _AngDrg -= 180;                     //zero at 3'oclock go anti count clockwise
            // The sign is flipped because image Y grows downward, so that upward directions come
            // out positive before wrapping.
            _AngDrg = -Math.Round(_AngDrg, 1);
            if (_AngDrg < 0) _AngDrg = 360 + _AngDrg;
        }

        /// <summary>
        /// Computes the angle of the vector from the current point back to the press point. With
        /// Shift set, it rounds that angle up to a multiple of 15 and rebuilds the end point at the
        /// original length.
        /// </summary>
        private static void _GetSnap(int _X, int _Y, out int _X1, out int _Y1, out double _AngDrg)
        {
            _X1 = _X;
            _Y1 = _Y;

            int _Dx = (_MouseDown[0] - _X);
            int _Dy = (_MouseDown[1] - _Y);
            double _Angle = Math.Atan2(_Dy, _Dx);
            // Brings atan2's range of -π to π into 0 to 2π before converting to degrees.
            if (_Angle < 0) _Angle = 2 * Math.PI + _Angle;
            _Angle = (_Angle * 180 / Math.PI);

            if (Shift == false)
            {
                _AngDrg = Math.Round(_Angle, 1);
                return;
            }

            // The step comes from the value of MOVEBRIGHTNESSDETECTOR, which is 15. The loop
            // rounds up to the next multiple, not to the nearest one: 37 becomes 45, 174 becomes
            // 180, and 0 stays 0.
            int _Ang = Convert.ToInt32(_Angle);
            int _Multi = 0;
            int _Seg = MOVEBRIGHTNESSDETECTOR;
            for (int _I = 0; _Ang > 0; _I++)
            {
                _Ang -= _Seg;
                _Multi += _Seg;
            }
            _AngDrg = _Multi;
            _AngDrg = Math.Round(_AngDrg, 1);
            _Angle = _Multi;
            _Angle = _Angle * Math.PI / 180;

            double _Height1 = Math.Sqrt(_Dx * _Dx + _Dy * _Dy);
            double _Value = _MouseDown[0];
            double _DcosX = Math.Cos(_Angle);
            // Zeroing tiny cosine or sine values keeps snaps onto the axes exactly horizontal or
            // vertical.
            if (Math.Abs(_DcosX) < 0.0001) _DcosX = 0;
            double _DsinX = Math.Sin(_Angle);
            if (Math.Abs(_DsinX) < 0.0001) _DsinX = 0;
            // Subtracts because the angle points back toward the press. For example, with the
            // press at (100, 100) and the point at (200, 90), the angle 174.3 snaps to 180 and the
            // length is 100.5, so the end point becomes (200, 100) and the reported angle is 0.
            _Value = _Value - (_Height1 * _DcosX);
            double _Value1 = _MouseDown[1];
            _Value1 = _Value1 - (_Height1 * _DsinX);
            _X1 = Convert.ToInt32(_Value);
            _Y1 = Convert.ToInt32(_Value1);
        }
    }
}
