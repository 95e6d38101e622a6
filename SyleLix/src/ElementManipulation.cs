/*
 * Turns mouse drags on the image box into edits of the selected measurement element.
 * GetHandleClick hit-tests the handles and reference points held in GenericDraw, then stores the
 * chosen handle index and the press position in static fields. The Move methods for detectors,
 * circles, cross lines and generic elements then reshape the element from that index on each mouse
 * move and call Redraw. SetMoveObj and NoMoveObj turn the edit mode on and off, recolouring the
 * button and switching the image box's functional mode. MouseMove either forwards to an external
 * callback or sets the cursor for whatever lies under the pointer. All of this state is static, so
 * every edit shares one handle index and one press position.
 */
using System;
using System.Drawing;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Emgu.CV.Structure;
using ImageDraw;
using NorreVo;
using PxVisionUtility;

namespace SyleLix
{
    static class ElementManipulation
    {
        /// <summary>
        /// Callback signatures: one gets the image-space pointer position, the other triggers
        /// repainting after an edit.
        /// </summary>
        internal delegate void DMouseMove(int X, int Y);
        internal delegate void DRedraw();
        /// <summary>
        /// Handle index chosen by the last GetHandleClick: handle slots from 0, reference points
        /// from 100, -1 when nothing was hit. Every Move method switches on it, so GetHandleClick
        /// must run before them.
        /// </summary>
        private static int _IdxClick = -1;
        /// <summary>
        /// Invoked after each Move method changes an element; a null value simply skips repainting.
        /// </summary>
        internal static DRedraw Redraw = null;

        /// <summary>
        /// Position of the previous press or drag step, the base for incremental moves.
        /// GetHandleClick sets it; _MoveCenter, _MoveToXY and _MoveDim update it after each step,
        /// so every call applies only the new delta.
        /// </summary>
        private static int _MouseDownX, _MouseDownY;
        /// <summary>
        /// Button background saved when edit mode starts, restored by NoMoveObj.
        /// </summary>
        private static System.Windows.Media.Brush _SaveColor = null;

        private static bool _MoveObject = false;
        internal static bool MoveObject
        {
            get { return _MoveObject; }
            // Every assignment, on or off, also resets the cursor to an arrow, so MyWindow must
            // already be set.
            set
            {
                _MoveObject = value;
                MyWindow.PxVisionImage.Cursor = System.Windows.Forms.Cursors.Arrow;
            }
        }

        /// <summary>
        /// Encoded reference click written by GetHandleClick: reference index times (element index
        /// + 1), -1 otherwise.
        /// </summary>
        internal static int DrgHandleClick = -1;

        internal static MainWindow MyWindow { get; set; }

        /// <summary>
        /// When set, MouseMove forwards every move here and skips the hover-cursor logic.
        /// </summary>
        static DMouseMove _ExtMouseMove = null;

        internal static void SetMoveObj(int CountObj, MouseFunctions.DMouseDown _GetMouseDown, Button Btn, DMouseMove _MouseM = null)
        {
            // Reference points are cleared on every toggle, so only handle hits are possible until
            // something repopulates them.
            GenericDraw.DrgReferences = null;

            // With no objects the mode is forced off; otherwise each call flips it.
            if (CountObj == 0) MoveObject = false;
            else MoveObject = !MoveObject;

            if (MoveObject)
            {
                // Minimum mode is used while editing and is switched back to Everything by
                // NoMoveObj.
                MyWindow.PxVisionImage.FunctionalMode = Emgu.CV.UI.ImageBox.FunctionalModeOption.Minimum;
                MouseFunctions.ExternalMouseDown = _GetMouseDown;
                _SaveColor = Btn.Background;
                Btn.Background = System.Windows.Media.Brushes.Red;

                if (_MouseM != null)
                {
                    _ExtMouseMove = _MouseM;
                    // With an external move callback the flag is put back to false, so MouseMove's
                    // hover logic is bypassed and the callback gets the moves instead.
                    MoveObject = false;
                }
            }
            else
            {
                NoMoveObj (Btn);
                _ExtMouseMove = null;
            }
        }

        internal static void NoMoveObj(Button Btn)
        {
            MouseFunctions.ExternalMouseDown = null;
            MyWindow.PxVisionImage.FunctionalMode = Emgu.CV.UI.ImageBox.FunctionalModeOption.Everything;
            // The saved brush is not cleared here, so a later call restores the last saved colour
            // even without a new SetMoveObj.
            if (_SaveColor != null) Btn.Background = _SaveColor;
            MoveObject = false;
        }

        internal static void MouseMove(int MouseX, int MouseY)
        {
            if (_ExtMouseMove != null)
            {
                _ExtMouseMove?.Invoke(MouseX, MouseY);
            }
            else
            {
                if (!MoveObject) return;

                // This index is local, so hovering only chooses the cursor and does not change the
                // handle the Move methods act on. -1 while the mode is not KeepGeneric also falls
                // into the under-100 branch and shows the hand cursor.
                int _IdxClick = _GetHandleMouse(MouseX, MouseY);                //  100 - reference
                if (_IdxClick == -1 && MouseFunctions.MouseFunctionActivated == (int)MouseFunctions.GenericMouseActivatedType.KeepGeneric)
                    MyWindow.PxVisionImage.Cursor = System.Windows.Forms.Cursors.Arrow;
                else
                {
                    if (_IdxClick < 100) MyWindow.PxVisionImage.Cursor = System.Windows.Forms.Cursors.Hand;
                    else MyWindow.PxVisionImage.Cursor = System.Windows.Forms.Cursors.VSplit;
                }
            }
        }

        /// <summary>
        /// Builds the four-value region array for SetNewRegion from the set's start point, width
        /// and start-to-end length. Rect example: StartX 100, StartY 50, Width 20, length 79.6
        /// gives {80, 50, 20, 80}. Other shapes: StartX 100, Width 20, length 81 gives _y 81, then
        /// _y/2 = 40 by integer division, so {90, StartY+40, 40, 0}; the fourth slot stays 0.
        /// </summary>
        internal static double[] CopyInDetector(ref PxDetectorSet DataSet)
        {
            PxCore.PxSetI PxDati = (PxCore.PxSetI)(object)DataSet;
            double[] _Data = new double[4];
            if (DataSet.TypeRegion == PxDetectorSet.PxTypeRoiRegion.Rect)
            {
                _Data[0] = PxDati.StartX - PxDati.Width;
                _Data[1] = PxDati.StartY;
                _Data[2] = PxDati.Width;
                // Convert.ToInt32 rounds to the nearest integer, with halves going to the even
                // value.
                _Data[3] = Convert.ToInt32(PxDati.GetLenStartToEnd());
            }
            else
            {
                _Data[0] = PxDati.StartX - PxDati.Width / 2;
                int _y = Convert.ToInt32(PxDati.GetLenStartToEnd());
                _Data[1] = PxDati.StartY + _y / 2;
                _Data[2] = _y / 2;
            }

            return _Data ;
        }

        // Move a Detector
        internal static void MoveDetector(PxDetectorSet DataSet, int _MouseX, int _MouseY)
        {
            // Edits the detector set itself through its PxSetI view (no copy is made). CopyInDetector
            // reads DataSet back as a PxSetI, and SetNewRegion then applies that result.
            PxCore.PxSetI PxDati = ImageDraw.DetectorDraw.TrasfFromDetectorToPxSet(DataSet);

            // Handle slots match MoveElement's except that 8 (rotation) is absent, so a rotation
            // handle leaves the shape as it is but still rewrites the region and redraws.
            switch (_IdxClick)
            {
                case 0:
                    _MoveDim(PxDati, _MouseX, _MouseY, true);
                    break;
                case 1:
                    _MoveWidth(PxDati, _MouseX, _MouseY, true);
                    break;
                case 2:
                    _MoveDim(PxDati, _MouseX, _MouseY, false);
                    break;
                case 3:
                    _MoveH(PxDati, _MouseX, _MouseY, false);
                    break;
                case 4:
                    _MoveDim1(PxDati, _MouseX, _MouseY, false);
                    break;
                case 5:
                    _MoveWidth(PxDati, _MouseX, _MouseY, false);
                    break;
                case 6:
                    _MoveDim1(PxDati, _MouseX, _MouseY, true);
                    break;
                case 7:
                    _MoveH(PxDati, _MouseX, _MouseY, true);
                    break;
                case 9:
                    _MoveToXY(PxDati, _MouseX, _MouseY);
                    break;
            }

            // The region is rebuilt from the edited values after every call, even when no case
            // matched.
            double[] _Data = CopyInDetector(ref DataSet);
            DataSet.SetNewRegion(DataSet.TypeRegion, _Data);

            Redraw?.Invoke();
        }

        // Move a Circle
        internal static void MoveCircle(PxFitCircleSet DataSet, int MouseX, int MouseY)
        {
            // 0 and 1 drag the start and end angle, 2 the centre, 3 the external radius and 4 the
            // internal radius; any other index changes nothing.
            switch (_IdxClick)
            {
                case 0:
                    _MoveAngle(DataSet, MouseX, MouseY, true);
                    break;
                case 1:
                    _MoveAngle(DataSet, MouseX, MouseY, false);
                    break;
                case 2:
                    _MoveCenter(DataSet, MouseX, MouseY);
                    break;
                case 3:
                    _MoveRadius (DataSet, MouseX, MouseY, true);
                    break;
                case 4:
                    _MoveRadius(DataSet, MouseX, MouseY, false);
                    break;
            }

            Redraw?.Invoke();
        }

        private static void _MoveRadius(PxFitCircleSet _DataSet, int _MouseX, int _MouseY, bool _IsExternal)
        {
            // The radius is the rounded distance from the centre to the pointer, e.g. centre
            // (100,100) and pointer (103,104) give 5.
            double P0_P1 = PxGeometry.GetLineLength(_DataSet.CenterX, _DataSet.CenterY, _MouseX, _MouseY);
            if (_IsExternal) _DataSet.ExternalRadius = Convert.ToInt32(P0_P1);
            else _DataSet.InternalRadius = Convert.ToInt32(P0_P1);
        }

        private static void _MoveAngle (PxFitCircleSet _DataSet, int _MouseX, int _MouseY, bool _IsStart)
        {
            double Angle = PxGeometry.GetAngle0to360(_DataSet.CenterX, _DataSet.CenterY, _MouseX, _MouseY, true);
            // Flips the direction of the measured angle before comparing it with the stored one.
            Angle = 360 - Angle;

            if (_IsStart)
            {
                double a1 = Angle - _DataSet.StartAngle;
                // Only differences above 180 are wrapped, so StartAngle 10 dragged to 350 gives a1
                // = 340, then -20, and the angle becomes -10. StartAngle 350 dragged to 10 gives
                // a1 = -340, unchanged, and the angle becomes 10, so stored angles are not kept
                // within 0 to 360.
                if (a1 > 180) a1 -= 360;

                _DataSet.StartAngle += a1;

                _DataSet.StartAngle = Math.Round(_DataSet.StartAngle, 2);
            }
            else
            {
                double a1 = Angle - _DataSet.EndAngle;
                if (a1 > 180) a1 -= 360;
                _DataSet.EndAngle += a1;

                _DataSet.EndAngle = Math.Round (_DataSet.EndAngle, 2);
            }
        }

        private static void _MoveCenter (PxFitCircleSet _DataSet, int _MouseX, int _MouseY)
        {
            // Moves the centre by the offset since the previous step, e.g. press at (50,50), move
            // to (53,48) shifts the centre by (3,-2).
            int _OffX = _MouseX - _MouseDownX;
            int _OffY = _MouseY - _MouseDownY;
            _DataSet.CenterX += _OffX;
            _DataSet.CenterY += _OffY;

            _MouseDownX = _MouseX;
            _MouseDownY = _MouseY;
        }

        // Crosslines
        internal static void MoveCrossLines(PxCrossLinesSet _DataSet, int _MouseX, int _MouseY)
        {
            double h = _DataSet.Height;
            double w = _DataSet.Width;
            double x0 = _DataSet.CenterX;
            double y0 = _DataSet.CenterY;
            double Off;

            switch ( _IdxClick )
            {
                case 0:
                case 2:
                case 4:
                case 6:
                    // Corner handles resize symmetrically about the fixed centre: centre (100,100)
                    // with the pointer at (130,80) gives width 60 and height 40.
                    w = Math.Abs(_MouseX - _DataSet.CenterX) * 2;
                    h = Math.Abs(_DataSet.CenterY - _MouseY) * 2;
                    break;
                case 1:
                    // non far passara al centro e cercare di superarlo
                    if (_MouseX < _DataSet.CenterX + 5) return;
                    // Moves the edge at CenterX + Width/2 while keeping the opposite edge fixed:
                    // centre 100, width 40 and pointer 130 give Off = -10, centre 105, width 50,
                    // and the other edge stays at 80.
                    Off = _DataSet.CenterX + _DataSet.Width / 2 - _MouseX;
                    x0 = _DataSet.CenterX - Off / 2;
                    w = _DataSet.Width - Off;
                    break;
                case 5:
                    // non far passara al centro e cercare di superarlo
                    if (_MouseX > _DataSet.CenterX - 5) return;
                    // Mirror of case 1 for the edge at CenterX - Width/2; shifting the centre by
                    // Off/2 keeps the far edge in place.
                    Off = _MouseX - (_DataSet.CenterX - _DataSet.Width / 2);
                    x0 = _DataSet.CenterX + Off / 2;
                    w = _DataSet.Width - Off;
                    break;
                case 3:
                    // non far passara al centro e cercare di superarlo
                    if (_MouseY < _DataSet.CenterY + 5) return;
                    // Same fixed-opposite-edge rule as case 1, applied to the height edge at
                    // CenterY + Height/2.
                    Off = _DataSet.CenterY + _DataSet.Height / 2 - _MouseY;
                    y0 = _DataSet.CenterY - Off / 2;
                    h = _DataSet.Height - Off;
                    break;
                case 7:
                    // non far passara al centro e cercare di superarlo
                    if (_MouseY > _DataSet.CenterY - 5) return;
                    Off = _MouseY - (_DataSet.CenterY - _DataSet.Height / 2);
                    y0 = _DataSet.CenterY + Off / 2;
                    h = _DataSet.Height - Off;
                    break;
                case 8:
                    // Handle 8 moves the whole cross to the pointer without resizing.
                    x0 = _MouseX;
                    y0 = _MouseY;
                    break;
            }

            // Width and height never drop below 5, whichever handle was dragged.
            if ( w < 5) w = 5;
            if (h < 5) h = 5;

            _DataSet.Height = h;
            _DataSet.Width = w;
            _DataSet.CenterX = x0;
            _DataSet.CenterY = y0;

            Redraw?.Invoke();
        }

        // Move an Internal FIT function element
        // _DataSet corrisponde all'elemento correntemente evidenziato 
        // _MouseX, _MouseY - indicano la posizione corrente del mouse
        internal static void MoveElement(PxCore.PxSetI _DataSet, int _MouseX, int _MouseY)
        {
            // Same handle layout as MoveDetector plus slot 8 for rotation. The set is edited in
            // place, with no region rebuild before Redraw.
            switch (_IdxClick)
            {
                case 0:     // Create Dimension
                    _MoveDim(_DataSet, _MouseX, _MouseY, true);
                    break;
                case 1:     // Move Width
                    _MoveWidth(_DataSet, _MouseX, _MouseY, true);
                    break;
                case 2:     // Create Dimension
                    _MoveDim(_DataSet, _MouseX, _MouseY, false);
                    break;
                case 3:     // Move H
                    _MoveH(_DataSet, _MouseX, _MouseY, false);
                    break;
                case 4:
                    _MoveDim1(_DataSet, _MouseX, _MouseY, false);
                    break;
                case 5:     // Move Width
                    _MoveWidth(_DataSet, _MouseX, _MouseY, false);
                    break;
                case 6:
                    _MoveDim1(_DataSet, _MouseX, _MouseY, true);
                    break;
                case 7:     // Move H
                    _MoveH(_DataSet, _MouseX, _MouseY, true);
                    break;
                case 8:     // Move Rotation
                    _MoveRotation(_DataSet, _MouseX, _MouseY);
                    break;
                case 9:     // Move To X,Y
                    _MoveToXY(_DataSet, _MouseX, _MouseY);
                    break;
            }

            Redraw?.Invoke();
        }


        private static void _MoveRotation(PxCore.PxSetI _DataSet, int _MouseX, int _MouseY)
        {
            Point[] pxRoi = _DataSet.GetHandlesCoordinates();
            // Rotation pivots on handle slot 9, the same handle that drags the whole element in
            // case 9.
            double Angle = PxGeometry.GetAngle0to360(pxRoi[9].X, pxRoi[9].Y, _MouseX, _MouseY, false);
            _DataSet.SetPositionByAngle(Angle, false);
        }

        private static bool _TestAngle(PxCore.PxSetI _DataSet)
        {
            // True when the start-to-end direction lies within 45 degrees of horizontal (0–45,
            // 135–225, 315–360), e.g. 30 gives true and 90 false. _MoveH then solves Y from the
            // pointer's X, and steep lines solve X from Y instead.
            double Angle = _DataSet.GetAngleStartToEnd(true);

            if (Angle <= 45) return true;
            else if (Angle >= 315) return true;
            else if (Angle >= 135 && Angle <= 225) return true;
            else return false;
        }

        // Move start or end position of a Element
        private static void _MoveH(PxCore.PxSetI _DataSet, int _MouseX, int _MouseY, bool _IsStart)
        {
            // Handle coordinates are read once before any change, so every line below uses the
            // positions from before this step.
            Point[] pxRoi = _DataSet.GetHandlesCoordinates();
            LineSegment2D P2;
            P2 = new LineSegment2D();
            Point P1;

            if (_IsStart)
            {
                // A -1 X in slot 0 marks an element without rectangle handles: the endpoint slides
                // along the current start–end line instead. A NaN from the line solver leaves it
                // unchanged.
                if (pxRoi[0].X == -1)
                {
                    double lineX, lineY;
                    LineSegment2D l1 = new LineSegment2D();
                    l1.P1 = new Point((int)_DataSet.StartX, (int)_DataSet.StartY);
                    l1.P2 = new Point((int)_DataSet.EndX, (int)_DataSet.EndY);
                    if (_TestAngle(_DataSet))
                    {
                        lineY = PxGeometry.GetYpointOfLine(l1, _MouseX);
                        if (double.IsNaN(lineY)) return;
                        _DataSet.StartX = _MouseX;
                        _DataSet.StartY = Convert.ToInt32(lineY);
                    }
                    else
                    {
                        lineX = PxGeometry.GetXpointOfLine(l1, _MouseY);
                        if (double.IsNaN(lineX)) return;
                        _DataSet.StartX = Convert.ToInt32(lineX);
                        _DataSet.StartY = _MouseY;
                    }
                    return;
                };
                // Start uses the side through slots 0 and 6, end the side through 2 and 4; the
                // line through the pointer parallel to that side is intersected with the 0–2 line
                // to find the new endpoint.
                P2.P1 = pxRoi[0];
                P2.P2 = pxRoi[6];
            }
            else
            {
                if (pxRoi[0].X == -1)
                {
                    double lineX, lineY;
                    LineSegment2D l1 = new LineSegment2D();
                    l1.P1 = new Point((int)_DataSet.StartX, (int)_DataSet.StartY);
                    l1.P2 = new Point((int)_DataSet.EndX, (int)_DataSet.EndY);
                    if (_TestAngle(_DataSet))
                    {
                        lineY = PxGeometry.GetYpointOfLine(l1, _MouseX);
                        if (double.IsNaN(lineY)) return;
                        _DataSet.EndX = _MouseX;
                        _DataSet.EndY = Convert.ToInt32(lineY);
                    }
                    else
                    {
                        lineX = PxGeometry.GetXpointOfLine(l1, _MouseY);
                        if (double.IsNaN(lineX)) return;
                        _DataSet.EndX = Convert.ToInt32(lineX);
                        _DataSet.EndY = _MouseY;
                    }
                    return;
                }
                P2.P1 = pxRoi[2];
                P2.P2 = pxRoi[4];
            }

            P1 = new System.Drawing.Point(_MouseX, _MouseY);

            // Parallela
            PxGeometry.GetParallelLineForPoint(P2, P1, out double A1, out double B1, out double C1);

            // Coef 1
            PxGeometry.GetCoefABC(new LineSegment2D() { P1 = pxRoi[0], P2 = pxRoi[2] }, out double A2, out double B2, out double C2);
            
            // Intersezione
            PxGeometry.Get2LineIntersection(A1, B1, C1, A2, B2, C2, out double x, out double y);

            // Parallel lines give NaN, and the endpoint then stays where it was.
            if (double.IsNaN(x)) return;
            if (double.IsNaN(y)) return;

            if (_IsStart)
            {
                _DataSet.StartX = Convert.ToInt32(x);
                _DataSet.StartY = Convert.ToInt32(y);
            }
            else
            {
                _DataSet.EndX = Convert.ToInt32(x);
                _DataSet.EndY = Convert.ToInt32(y);
            }
        }

        private static void _MoveWidth(PxCore.PxSetI _DataSet, int _MouseX, int _MouseY, bool _IsStart)
        {
            // The line through the pointer parallel to side 0–2 (start) or 6–4 (end) is
            // intersected with sides 0–6 and 2–4. For the start handle both endpoints move onto
            // that line and the width becomes the distance to slot 6. For the end handle only the
            // width changes, measured to slot 0.
            Point[] pxRoi = _DataSet.GetHandlesCoordinates();
            LineSegment2D l1;
            l1 = new LineSegment2D();
            if (_IsStart)
            {
                l1.P1 = pxRoi[0];
                l1.P2 = pxRoi[2];
            }
            else
            {
                l1.P1 = pxRoi[6];
                l1.P2 = pxRoi[4];
            }

            Point P1 = new System.Drawing.Point(_MouseX, _MouseY);

            // Parallela
            PxGeometry.GetParallelLineForPoint(l1, P1, out double A, out double B, out double C);

            LineSegment2D l2;
            l2 = new LineSegment2D();
            LineSegment2D l3;
            l3 = new LineSegment2D();
            l2.P1 = pxRoi[0];
            l2.P2 = pxRoi[6];
            
            PxGeometry.GetCoefABC(l2, out double A1, out double B1, out double C1);

            // Intersezione
            double x1, y1;
            PxGeometry.Get2LineIntersection(A, B, C, A1, B1, C1, out x1, out y1);

            l3.P1 = pxRoi[2];
            l3.P2 = pxRoi[4];
            double x, y, W;
            PxGeometry.GetCoefABC(l3, out A1, out B1, out C1);
            PxGeometry.Get2LineIntersection(A, B, C, A1, B1, C1, out x, out y);

            if (_IsStart)
            {
                _DataSet.StartX = Convert.ToInt32(x1);
                _DataSet.StartY = Convert.ToInt32(y1);

                _DataSet.EndX = Convert.ToInt32(x);
                _DataSet.EndY = Convert.ToInt32(y);

                W = PxGeometry.GetLineLength(x1, y1, pxRoi[6].X, pxRoi[6].Y);
                _DataSet.Width = Convert.ToInt32(W);
            }
            else
            {
                // Convert.ToInt32 throws OverflowException on NaN or out-of-range values, so a
                // failed intersection sets the width to 5.
                try
                {
                    W = PxGeometry.GetLineLength(x1, y1, pxRoi[0].X, pxRoi[0].Y);
                    _DataSet.Width = Convert.ToInt32(W);
                }
                catch
                {
                    _DataSet.Width = 5;
                }
            }
        }

        private static void _MoveDim1(PxCore.PxSetI _DataSet, int _MouseX, int _MouseY, bool _IsStart)
        {
            // One drag changes two things: the endpoint slides to where the pointer's line,
            // parallel to side 0–6 (start) or 2–4 (end), meets the 0–2 line. The width then
            // becomes the distance from that point to the pointer.
            Point[] pxRoi = _DataSet.GetHandlesCoordinates();
            LineSegment2D l1;
            l1 = new LineSegment2D();
            if (_IsStart)
            {
                l1.P1 = pxRoi[0];
                l1.P2 = pxRoi[6];
            }
            else
            {
                l1.P1 = pxRoi[2];
                l1.P2 = pxRoi[4];
            }

            Point P1 = new System.Drawing.Point(_MouseX, _MouseY);

            // Parallela
            PxGeometry.GetParallelLineForPoint(l1, P1, out double A, out double B, out double C);

            PxGeometry.GetCoefABC(new LineSegment2D() { P1 = pxRoi[0], P2 = pxRoi[2] }, out double A1, out double B1, out double C1);
            PxGeometry.Get2LineIntersection(A, B, C, A1, B1, C1, out double x, out double y);

            if (double.IsNaN(x)) return;
            if (double.IsNaN(y)) return;

            if (_IsStart)
            {
                _DataSet.StartX = Convert.ToInt32(x);
                _DataSet.StartY = Convert.ToInt32(y);
            }
            else
            {
                _DataSet.EndX = Convert.ToInt32(x);
                _DataSet.EndY = Convert.ToInt32(y);
            }

            double D2 = PxGeometry.GetLineLength(x, y, _MouseX, _MouseY);
            _DataSet.Width = Convert.ToInt32(D2);
        }

        /// <summary>
        /// The dragged endpoint jumps to the pointer. The line through the pointer parallel to 0–2
        /// meets the opposite side (2–4 for start, 6–0 for end), giving the other endpoint. A
        /// second parallel, meeting the 6–4 line, sets the width as its distance from the pointer.
        /// </summary>
        private static void _MoveDim(PxCore.PxSetI _DataSet, int _MouseX, int _MouseY, bool _IsStart)
        {
            double MedDist;
            Point[] pxRoi = _DataSet.GetHandlesCoordinates();

            if (_IsStart)
            {
                _DataSet.StartX = _MouseX;
                _DataSet.StartY = _MouseY;
            }
            else
            {
                _DataSet.EndX = _MouseX;
                _DataSet.EndY = _MouseY;
            }

            LineSegment2D l1;
            l1 = new LineSegment2D();
            l1.P1 = pxRoi [0];
            l1.P2 = pxRoi [2];

            double x, y;

            Point P1 = new System.Drawing.Point(_MouseX, _MouseY);

            // Parallela
            PxGeometry.GetParallelLineForPoint(l1, P1, out double A, out double B, out double C);

            LineSegment2D l2;
            l2 = new LineSegment2D();
            if (_IsStart)
            {
                l2.P1 = pxRoi[2];
                l2.P2 = pxRoi[4];
            }
            else
            {
                l2.P1 = pxRoi[6];
                l2.P2 = pxRoi[0];
            }

            PxGeometry.GetCoefABC(l2, out double A1, out double B1, out double C1);

            // Intersezione
            PxGeometry.Get2LineIntersection(A, B, C, A1, B1, C1, out x, out y);

            // On NaN the dragged endpoint has already moved to the pointer, but the other
            // endpoint, the width and the press position stay unchanged.
            if (double.IsNaN(x)) return;
            if (double.IsNaN(y)) return;

            if (_IsStart)
            {
                _DataSet.EndX = Convert.ToInt32(x);
                _DataSet.EndY = Convert.ToInt32(y);
            }
            else
            {
                _DataSet.StartX = Convert.ToInt32(x);
                _DataSet.StartY = Convert.ToInt32(y);
            }

            l1 = new LineSegment2D();
            if (_IsStart)
            {
                l1.P1 = pxRoi[6];
                l1.P2 = pxRoi[0];
            }
            else
            {
                l1.P1 = pxRoi[4];
                l1.P2 = pxRoi[2];
            }

            // Parallela
            PxGeometry.GetParallelLineForPoint(l1, P1, out A, out B, out C);

            PxGeometry.GetCoefABC(new LineSegment2D() { P1 = pxRoi[6], P2 = pxRoi[4] }, out A1, out B1, out C1);

            PxGeometry.Get2LineIntersection(A, B, C, A1, B1, C1, out x, out y);

            MedDist = PxGeometry.GetLineLength (_MouseX, _MouseY, x, y);

            _DataSet.Width = Convert.ToInt32(MedDist);

            _MouseDownX = _MouseX;
            _MouseDownY = _MouseY;
        }

        private static void _MoveToXY(PxCore.PxSetI _DataSet, int _MouseX, int _MouseY)
        {
            // Translates both endpoints by the offset since the previous step, so the element
            // keeps its shape and orientation.
            int _OffX = _MouseX - _MouseDownX;
            int _OffY = _MouseY - _MouseDownY;
            _DataSet.StartX += _OffX;
            _DataSet.StartY += _OffY;
            _DataSet.EndX += _OffX;
            _DataSet.EndY += _OffY;

            _MouseDownX = _MouseX;
            _MouseDownY = _MouseY;
        }

        //Tool per le dimensioni
        internal static bool GetHandleClick (int XmouseClick, int YmouseClick, int IdxElement, int MouseFunc)
        {
            // Must run on mouse down before any Move method, since it sets the handle index and
            // the press position they depend on.
            DrgHandleClick = -1;
            _IdxClick = _GetHandleMouse(XmouseClick, YmouseClick);
            
            if (_IdxClick == -1) return false;
            if (_IdxClick >= 100)
            {
                // Reference hits return early without calling MoveMeasure or recording the press
                // position. Example: reference slot 1 (index 101) on element 2 gives 101 × 3 =
                // 303.
                DrgHandleClick = _IdxClick * (IdxElement + 1);
                return true;
            }

            // Only handle hits reach here; their press position becomes the base for the
            // incremental moves.
            MouseFunctions.MoveMeasure(MouseFunc, IdxElement, _IdxClick);

            _MouseDownX = XmouseClick;
            _MouseDownY = YmouseClick;
            return true;
        }

        /// <summary>
        /// True se riconosciuto un handle
        /// return IndexRegion - indice sul array di handle - il primo è 0
        /// </summary>
        private static int _GetHandleMouse (int _Xmouse, int _Ymouse)
        {
            // Without handle points nothing can be hit, even if reference points exist.
            if (GenericDraw.HandlesPoints == null) return -1;

            // verifica tra i suoi handle https://www.tutorialspoint.com/how-to-find-if-a-point-lies-within-a-rectangle-in-csharp
            for (int i = 0; i < GenericDraw.HandlesPoints.Length; i++)
            {
                // Each handle is hit inside an inclusive square of half-side HandleRadius, e.g.
                // radius 4 around (50,50) covers x and y from 46 to 54. The first match in array
                // order wins.
                int MinX = GenericDraw.HandlesPoints[i].X - GenericDraw.HandleRadius;
                int MaxX = GenericDraw.HandlesPoints[i].X + GenericDraw.HandleRadius;
                int MinY = GenericDraw.HandlesPoints[i].Y - GenericDraw.HandleRadius;
                int MaxY = GenericDraw.HandlesPoints[i].Y + GenericDraw.HandleRadius;

                if (_Xmouse < MinX || _Xmouse > MaxX)
                { }
                else if (_Ymouse < MinY || _Ymouse > MaxY)
                { }
                else
                    return i;
            }

            // Reference points are tested only after every handle misses, so a handle overlapping
            // a reference takes priority.
            if (GenericDraw.DrgReferences != null)
            {
                for (int i = 0; i < GenericDraw.DrgReferences.Length; i++)
                {
                    int MinX = GenericDraw.DrgReferences[i].X - GenericDraw.HandleRadius;
                    int MaxX = GenericDraw.DrgReferences[i].X + GenericDraw.HandleRadius;
                    int MinY = GenericDraw.DrgReferences[i].Y - GenericDraw.HandleRadius;
                    int MaxY = GenericDraw.DrgReferences[i].Y + GenericDraw.HandleRadius;

                    if (_Xmouse < MinX || _Xmouse > MaxX)
                    { }
                    else if (_Ymouse < MinY || _Ymouse > MaxY)
                    { }
                    else
                        return i + 100;     // 100 - reference
                }
            }

            return -1;
        }
    }
}
