/*
 * Draws guide overlays onto camera frames according to GridType: nothing (-1), a circle with
 * angular ticks centred on the frame (0) or on CenterX/CenterY (1), a pixel-spaced grid of lines
 * (2), or full radial rays around a corner of the detected square (3). Setting GridType sets up
 * the shared step slider, and setting GridStep updates its label and keeps the value per type in
 * _SaveValSlider. InsertGrids is the per-frame entry point, and a failure while drawing switches
 * the overlay off by setting GridType to -1. The circle radius comes from a property bound by
 * reflection through GetRadius.
 */
using System;
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using System.Drawing;
using System.Reflection;
using System.Windows;

namespace SyleLix
{
    public class PxGrid
    {
        
        readonly MainWindow MyWindow;
        private int _GridStep, _GridType;
        /// <summary>
        /// Saved slider positions, indexed by GridType 0..3. Types 0, 1 and 3 store angular step
        /// codes 1..3, and type 2 stores a pixel spacing that starts at 20.
        /// </summary>
        internal int[] _SaveValSlider = new int[4];
        
        public PxGrid(MainWindow _MyWindow)
        {
            MyWindow = _MyWindow;
            GridType = -1;
            _SaveValSlider[0] = 1;
            _SaveValSlider[1] = 1;
            _SaveValSlider[2] = 20;
            _SaveValSlider[3] = 1;
        }
        private PropertyInfo Radius;
        private object Target;
        /// <summary>
        /// Half of the int property bound by GetRadius; a bound value of 640 gives 320. Falls back
        /// to 500 when nothing is bound or reading the value throws, which includes the property
        /// not holding a boxed int.
        /// </summary>
        private float GridRadius
        {
            get
            {
                try
                {
                    if (Radius == null) return 500;
                    int _v = (int)Radius.GetValue(Target);
                    float _Val = _v;
                    return _Val / 2;
                }
                catch { return 500; }
            }
           
        }
        /// <summary>
        /// Reconfigures the step slider for the chosen mode. Unknown values only store the type and
        /// leave the slider as it is.
        /// </summary>
        internal int GridType
        {
            get { return _GridType;}
            set
            {
                _GridType = value;
                switch (value)
                {
                    case -1:
                        {
                            MyWindow.SliderStepGrid.Visibility = Visibility.Hidden;
                            // Mode -1 also resets the movable circle centre to the frame centre,
                            // so mode 1 starts out centred.
                            CenterX = MyWindow.MyVisionDirector.MyPxCamera.CurrentFrameWidth / 2d;
                            CenterY = MyWindow.MyVisionDirector.MyPxCamera.CurrentFrameHeight / 2d;
                        }
                        break;
                    case 0:
                    case 1:
                        {
                            MyWindow.SliderStepGrid.Visibility = Visibility.Visible;
                            // Angular modes use a 1..3 slider. They restore from slot 0, although
                            // GridStep stores into the slot of the current type.
                            _SetParamSlider(3, 1, 1, _SaveValSlider[0]);
                            _SetLblValue(_SaveValSlider[0]);
                        }
                        break;
                    case 2:
                        {
                            MyWindow.SliderStepGrid.Visibility = Visibility.Visible;
                           // Pixel-grid mode allows spacings from 5 to 200 in steps of 5.
                           _SetParamSlider(200, 5, 5,_SaveValSlider[2]);
                        }
                        break;
                    case 3:
                        {
                            // griglia quadrata da circonferenza dei punti                      
                            MyWindow.SliderStepGrid.Visibility = Visibility.Visible;
                            _SetParamSlider(3, 1, 1, _SaveValSlider[0]);
                            _SetLblValue(_SaveValSlider[0]);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Writes the raw value to the label. For angular modes, _SetLblValue then replaces it with
        /// degrees.
        /// </summary>
        private void _SetParamSlider(int _Max, int _Min, int _SmallChange, int _Value)
        {
            MyWindow.SliderStepGrid.Maximum = _Max;
            MyWindow.SliderStepGrid.Minimum = _Min;
            MyWindow.SliderStepGrid.SmallChange = _SmallChange;
            MyWindow.SliderStepGrid.TickFrequency = _SmallChange;
            MyWindow.SliderStepGrid.Value = _Value;
            MyWindow.LblStepGridValue.Content = _Value.ToString();
        }
        /// <summary>
        /// For angular modes the label is driven by the _GridStep field rather than _Value, and it
        /// shows the degrees per tick: step 1 gives π/8 = 22.5, step 2 gives π/18 = 10 and step 3
        /// gives π/36 = 5. Other step values leave the label unchanged.
        /// </summary>
        private void _SetLblValue(int _Value)
        {
            if (GridType == 0 || GridType == 1 || GridType==3)
            {
                if (_GridStep == 1) MyWindow.LblStepGridValue.Content = "22.5";
                if (_GridStep == 2) MyWindow.LblStepGridValue.Content = "10";
                if (_GridStep == 3) MyWindow.LblStepGridValue.Content = "5";
            }
            else
                MyWindow.LblStepGridValue.Content = _Value.ToString();
        }
        internal int GridStep
        {
            get { return _GridStep;}
            set
            {
                _GridStep = value;
                _SetLblValue(value);
                // With the overlay off there is no slot to save into, because -1 is not a valid
                // index.
                if (GridType == -1) return;
                _SaveValSlider[_GridType] = value;
            }
        }

        internal double CenterX { get; set; }
        internal double CenterY { get; set; }

        /// <summary>
        /// Binds GridRadius to a named property of _Target. An unknown name leaves Radius null, so
        /// the radius falls back to 500, and a null _Target throws here.
        /// </summary>
        internal void GetRadius(object _Target,string _PropertyName)
        {
            Radius = _Target.GetType().GetProperty(_PropertyName);
            Target = _Target;
        }

        internal void InsertGrids(ref Image<Bgr, Byte> _Image)
        {
            // With no overlay selected the frame is left untouched.
            if (GridType == -1) return;
            try
            {
                PointF _Center;
                switch (GridType)
                {
                    case 0:
                        _Center = new PointF(((float)MyWindow.MyVisionDirector.MyPxCamera.CurrentFrameWidth / 2),
                            ((float)MyWindow.MyVisionDirector.MyPxCamera.CurrentFrameHeight / 2));
                        _CircleGrid(ref _Image, _Center,false);
                        break;
                    case 1:
                        _Center = new PointF((float)CenterX, (float)CenterY);
                        _CircleGrid(ref _Image, _Center,true);
                        break;
                    case 2:
                        _StepGrid(ref _Image);
                        break;
                    case 3:
                        // The square grid is centred on the second end point of the second line of
                        // the detected rectangle.
                        double _X = MyWindow.MyVisionDirector.MySquares.MyRect.Lines[1].P2.X;
                        double _Y = MyWindow.MyVisionDirector.MySquares.MyRect.Lines[1].P2.Y;
                        _Center = new PointF((float)_X, (float)_Y);
                        _SquareGrid(ref _Image, _Center);
                        break;
                   
                    
                }
            }
            catch { GridType = -1;}
        }
        /// <summary>
        /// Draws rays from the centre out to SquareWidth: cyan rays at the selected angular step,
        /// plus coral rays at 45°+k·90° and k·90°.
        /// </summary>
        private void _SquareGrid(ref Image<Bgr, Byte> _Image, PointF _Center)
        {

            _DrawCenterLine(ref _Image, new Bgr(System.Drawing.Color.Cyan), 2, _Center);

            double Ang, AngStart;
            int _Max = 0;
            Ang = AngStart = 0;
            // Each case covers exactly one turn: 16×22.5°, 36×10° and 72×5° all equal 360°. A
            // GridStep outside 1..3 leaves _Max at 0, so no cyan rays are drawn.
            switch (GridStep)
            {
                case 1:
                    Ang = (Math.PI) / 8;
                    AngStart = (Math.PI) / 8;
                    _Max = 16;
                    break;
                case 2:
                    Ang = (Math.PI) / (18);
                    AngStart = 0;
                    _Max = 36;
                    break;
                case 3:
                    Ang = (Math.PI) / (36);
                    AngStart = 0;
                    _Max = 72;
                    break;
            }
            // An inner length of 0 makes each segment start at the centre, which gives full rays
            // rather than rim ticks.
            _DrawAng(ref _Image, _Center, AngStart, Ang, _Max, 0, MyWindow.MyVisionDirector.MyPxCore.MyPxSquareDetection.SquareWidth, new Bgr(System.Drawing.Color.Cyan));
            _DrawAng(ref _Image, _Center, (Math.PI) / 4, (Math.PI) / 2, 4, 0, MyWindow.MyVisionDirector.MyPxCore.MyPxSquareDetection.SquareWidth, new Bgr(System.Drawing.Color.LightCoral));
            _DrawAng(ref _Image, _Center, 0, (Math.PI) / 2, 4, 0, MyWindow.MyVisionDirector.MyPxCore.MyPxSquareDetection.SquareWidth, new Bgr(System.Drawing.Color.LightCoral));

        }

        /// <summary>
        /// When _Sense is false this draws a vertical line at x=_Val over the full frame height;
        /// when it is true it draws a horizontal line at y=_Val over the full width.
        /// </summary>
        private void _DrawLineGridXY(ref Image<Bgr, Byte> _Image, Bgr _Color, float _Val, int _Thickness, bool _Sense)
        {
            PointF _ptStart = new PointF();
            PointF _ptEnd = new PointF();
            if (!_Sense)
            {
                _ptStart.X = _Val;
                _ptStart.Y = 0;
                _ptEnd.X = _Val;
                _ptEnd.Y = (float)MyWindow.MyVisionDirector.MyPxCamera.CurrentFrameHeight;
            }
            else
            {
                _ptStart.X = 0;
                _ptStart.Y = _Val;
                _ptEnd.X = (float)MyWindow.MyVisionDirector.MyPxCamera.CurrentFrameWidth;
                _ptEnd.Y = _Val;
            }
            LineSegment2DF _Line = new LineSegment2DF(_ptStart, _ptEnd);
            _Image.Draw(_Line, _Color, _Thickness);
        }
        /// <summary>
        /// Lines grow outward from the frame centre in both directions, so the grid always lines up
        /// with the brown centre cross. GridStep must be positive, because a zero step would never
        /// end the loops.
        /// </summary>
        private void _StepGrid(ref Image<Bgr, Byte> _Image)
        {

            PointF _Center = new PointF(((float)MyWindow.MyVisionDirector.MyPxCamera.CurrentFrameWidth / 2),
                 ((float)MyWindow.MyVisionDirector.MyPxCamera.CurrentFrameHeight / 2));
            
            _DrawCenterLine(ref _Image, new Bgr(System.Drawing.Color.Brown), 2, _Center);

            // For a width of 640 and a step of 20, vertical lines go at 340, 360, …, 620; the next
            // loop draws 300, 280, …, 0.
            for (int i = (int)MyWindow.MyVisionDirector.MyPxCamera.CurrentFrameWidth / 2 + GridStep; i < (int)MyWindow.MyVisionDirector.MyPxCamera.CurrentFrameWidth; i += GridStep)
                _DrawLineGridXY(ref _Image, new Bgr(System.Drawing.Color.Cyan), i, 2, false);

            for (int i = (int)MyWindow.MyVisionDirector.MyPxCamera.CurrentFrameWidth / 2 - GridStep; i >= 0; i -= GridStep)
                _DrawLineGridXY(ref _Image, new Bgr(System.Drawing.Color.Cyan), i, 2, false);

            for (int i = (int)MyWindow.MyVisionDirector.MyPxCamera.CurrentFrameHeight / 2 + GridStep; i < (int)MyWindow.MyVisionDirector.MyPxCamera.CurrentFrameHeight; i += GridStep)
                _DrawLineGridXY(ref _Image, new Bgr(System.Drawing.Color.Cyan), i, 2, true);

            for (int i = (int)MyWindow.MyVisionDirector.MyPxCamera.CurrentFrameHeight / 2 - GridStep; i >= 0; i -= GridStep)
                _DrawLineGridXY(ref _Image, new Bgr(System.Drawing.Color.Cyan), i, 2, true);

        }

        /// <summary>
        /// The cross is sized to the full frame so its arms span the whole image.
        /// </summary>
        private void _DrawCenterLine(ref Image<Bgr, Byte> _Image, Bgr _Color, int _Thickness, PointF _Center)
        {
            ImageDraw.GenericDraw.DrawCross(ref _Image, _Center.X, _Center.Y, (float)MyWindow.MyVisionDirector.MyPxCamera.CurrentFrameWidth,
                (float)MyWindow.MyVisionDirector.MyPxCamera.CurrentFrameHeight, _Color, _Thickness);
        }
       
        /// <summary>
        /// The cross always marks the frame centre, even when the circle is moved to
        /// CenterX/CenterY, so the offset stays visible.
        /// </summary>
        private void _CircleGrid(ref Image<Bgr, Byte> _Image, PointF _Center,bool _ShowDefaultAngle)
        {
            
            PointF _CenterA = new PointF(((float)MyWindow.MyVisionDirector.MyPxCamera.CurrentFrameWidth / 2),
                 ((float)MyWindow.MyVisionDirector.MyPxCamera.CurrentFrameHeight / 2));

            //center line
             _DrawCenterLine(ref _Image, new Bgr(System.Drawing.Color.Cyan), 2, _CenterA);
            
            // circle
            float _Radius = GridRadius;
            CircleF _Circle = new CircleF(_Center, _Radius);
            _Image.Draw(_Circle, new Bgr(System.Drawing.Color.Cyan), 2);

            double Ang, AngStart;
            int _Max = 0;
            Ang = AngStart = 0;
            switch (GridStep)
            {
                case 1:
                    Ang = (Math.PI) / 8;
                    AngStart = (Math.PI) / 8;
                    _Max = 16;
                    break;
                case 2:
                    Ang = (Math.PI) / (18);
                    AngStart = 0;
                    _Max = 36;
                    break;
                case 3:
                    Ang = (Math.PI) / (36);
                    AngStart = 0;
                    _Max = 72;
                    break;
            }
            // Cyan ticks run from r/1.15 to the rim; for r = 320 they span about 278 to 320
            // pixels.
            _DrawAng(ref _Image, _Center, AngStart, Ang, _Max, _Radius / 1.15, _Radius, new Bgr(System.Drawing.Color.Cyan));
            // Diagonal coral ticks reach further in, from r/1.4 (about 229 for r = 320), so they
            // stand out from the finer ticks.
            _DrawAng(ref _Image, _Center, (Math.PI) / 4, (Math.PI) / 2, 4, _Radius / 1.4, _Radius, new Bgr(System.Drawing.Color.LightCoral));
            // Axis ticks at 0°, 90°, 180° and 270° from r/2 to the rim are drawn only for the
            // movable circle.
            if(_ShowDefaultAngle)_DrawAng(ref _Image, _Center, 0, (Math.PI) / 2, 4, _Radius/2, _Radius, new Bgr(System.Drawing.Color.LightCoral));

        }
       

        /// <summary>
        /// Draws _Max segments along rays from _Center, each running between distances _Len and
        /// _Len1, with the angle advancing by _Step radians. Image Y grows downward, so increasing
        /// angles turn clockwise on screen.
        /// </summary>
        private void _DrawAng(ref Image<Bgr, Byte> _Image, PointF _Center, double _AngStart, double _Step,
            int _Max, double _Len, double _Len1, Bgr _Color)
        {
            double _ang = _AngStart;
            for (int i = 0; i < _Max; i++)
            {
                PointF _ptStart=new PointF();
                PointF _ptEnd = new PointF();
                _ptStart.X = _Center.X + (float)(Math.Cos(_ang) * _Len1);
                _ptStart.Y = _Center.Y + (float)(Math.Sin(_ang) * _Len1);
                _ptEnd.X = _Center.X + (float)(Math.Cos(_ang) * (_Len));
                _ptEnd.Y = _Center.Y + (float)(Math.Sin(_ang) * (_Len));
                _ang += _Step;
                LineSegment2DF _Line = new LineSegment2DF(_ptEnd, _ptStart);
                _Image.Draw(_Line, _Color, 2);
            }
        }
    }
}
