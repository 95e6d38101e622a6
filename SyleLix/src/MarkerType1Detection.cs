/*
 * Runs the settings tab for marker type 1 detection. At construction it binds sliders to named
 * properties of the core detection object, wires the Exit/Default buttons and hooks the window's
 * menu-close event. Setting Activate to true installs this tab's region, border, draw and reset
 * callbacks on the shared window and starts a test loop. On each pass the loop gets a frame, runs
 * GetMarker, draws the marker and data values, and pushes the image to the vision display. Setting
 * Activate to false only disables the window's events, and the Default button reloads the core
 * defaults with events turned off.
 */
using System;
using System.Windows;
using System.Windows.Media;

using Emgu.CV;

using NorreVo;

using PxVisionDirector;


namespace SyleLix
{
    
    public class MarkerType1Detection : BaseTab
    {
        private SliderSetting _SliderToleranceMarker;
        private SliderSetting _SliderAccuracyMarker;
        private SliderSetting _SliderPercentageDiameter;
        private SliderSetting _SliderPixelNoise;
        private SliderSetting _SliderPixelPressure;
        private SliderSetting _SliderBlack;
        private SliderSetting _SliderWhite;
        /// <summary>
        /// Internal, not private, because MarkerType1Page writes a mouse-measured diameter into
        /// this slider's value.
        /// </summary>
        internal SliderSetting SliderSampleMarker;
        private StandardButtons _BtnDef;
       
        private readonly MainWindow MyWindow;
        
        /// <summary>
        /// Starts as an empty Mat so it is never null. In multi-frame mode _GetFrames replaces it
        /// with the window's current frame rather than copying into it.
        /// </summary>
        private Mat _FrameCapture;
        
        public MarkerType1Detection(MainWindow _MyWindow) : base(_MyWindow) 
        {
            MyWindow = _MyWindow;
            _FrameCapture = new Mat();
            _Translate();
            _SetSlider();
            _SetDefaultBtn();
            // Closing the menu turns this tab off through the Activate setter, so its events are
            // disabled.
            MyWindow.MenuClose += MyWindow_MenuClose;
        }

        private void MyWindow_MenuClose(object sender, EventArgs e)
        {
            // The guard keeps an inactive tab from running the setter's side effects again.
            if (Activate) Activate = false;
        }
   
        /// <summary>
        /// Read through the window on every access instead of being cached here.
        /// </summary>
        private MarkerType1Page MyPage
             {
            get { return MyWindow.MyMarkerType1Page; }
        }

        /// <summary>
        /// Every slider and region/border call below works on this one core detection object.
        /// </summary>
        private PxMarkerType1Detection MyPxMarkerType1Detection
            {
            get { return MyWindow.MyVisionDirector.MyPxCore.MyPxMarkerType1Detection; }
        }

        private bool _Activate = false;

        internal bool Activate
            {
            get { return _Activate; }
            set
                {
                // base.Activate is set before the branch, but the getter returns only _Activate,
                // which is assigned at the end.
                base.Activate = value;

                if (!value) _DisableEvents();
                else
                    {
                    // Takes the same property name that the diameter slider binds to.
                    MyWindow.MyPxGrid.GetRadius(MyPxMarkerType1Detection, "MarkerDiameter");
                 

                    // Hands StartMarker1Test to the window as the loop entry for this tab.
                    MyWindow.StartAll(StartMarker1Test,MyWindow.MarkerType1Tab);

                   // This call ends with _EnableEvents, so events come back on only after the
                   // region and border fields have been written.
                   _SetParamatersValues();

                   MyWindow.AllFilters = true;

                   // The window keeps a single slot for each of these callbacks, so the tab
                   // activated most recently owns them until another tab replaces them.
                   MyWindow.MyDrawCameraRegion = DrawCameraRegion;

                   MyWindow.SetCameraRegion = SetCameraRegion;

                    MyWindow.SetBorder = SetBorder;

                    Utility.ResetDataFrame = MyWindow.MyVisionDirector.MyMarkerType1.DataFrame.ResetData;
                }

                _Activate = value;
                }
            }
        
        private void _Exit()
        {
           Activate = false;
        }

        private void _Default()
        {
            SetDefaultMarker();
        }

        private void _SetDefaultBtn()
        {
            // The grid comes from MyPage, so the page must already exist on the window when this
            // constructor runs.
            _BtnDef = new StandardButtons(MyWindow, MyPage.BtnDefGrid, _Exit, _Default);
        }

        /// <summary>
        /// Each SliderSetting ties a page grid to a property name of the detection object, followed
        /// by a label and then the lower and upper limits.
        /// </summary>
        private void _SetSlider()
            {
            SliderSampleMarker=new SliderSetting(MyWindow, MyPxMarkerType1Detection, MyPage.GridSampleMarker, "MarkerDiameter", "Marker Diameter",1,3000);
            _SliderToleranceMarker = new SliderSetting(MyWindow, MyPxMarkerType1Detection, MyPage.GridToleranceMarker, "Tolerance", "Tolerance",0,100,0);
            _SliderAccuracyMarker=new SliderSetting(MyWindow, MyPxMarkerType1Detection, MyPage.GridAccuracyMarker, "Accuracy", "Accuracy", 0.000001, 0.1,0,6);
            _SliderAccuracyMarker.SliderValue.SmallChange=0.000001;
            _SliderAccuracyMarker.SliderValue.LargeChange = 0.0001;
            _SliderPercentageDiameter = new SliderSetting(MyWindow, MyPxMarkerType1Detection, MyPage.GridPercentageDiameter, "PercentageDiameter", "Diameter %",10,200);
            _SliderPixelNoise= new SliderSetting(MyWindow, MyPxMarkerType1Detection, MyPage.GridPixelNoise, "PixelNoise", "Pixel Noise",1,100);
            _SliderPixelPressure= new SliderSetting(MyWindow, MyPxMarkerType1Detection, MyPage.GridPixelPressure, "PixelPressure", "Pixel Pressure",1,100);
            _SliderBlack=new SliderSetting(MyWindow, MyPxMarkerType1Detection, MyPage.GridBlack, "BlackValue", "Black Value",0,255,2);
            // A single brush serves both level sliders and runs diagonally from black at the
            // top-left to white at the bottom-right.
            LinearGradientBrush _GradientBlackWhite = new LinearGradientBrush(Color.FromRgb(0, 0, 0), Color.FromRgb(255, 255, 255), new System.Windows.Point(0, 0), new System.Windows.Point(1, 1));            
            _SliderBlack.SliderValue.Background= _GradientBlackWhite;
            _SliderWhite = new SliderSetting(MyWindow, MyPxMarkerType1Detection, MyPage.GridWhite, "WhiteValue", "White Value",0,255,2);
            _SliderWhite.SliderValue.Background = _GradientBlackWhite;
            }

        /// <summary>
        /// Returns false and leaves Border unchanged when the border manager reports failure.
        /// </summary>
        internal bool SetBorder()
            {
            NorreVo.PxBorder _Border;
            if (!MyWindow.MyBorderManager.PutBorder(out _Border)) return false;
            MyPxMarkerType1Detection.Border = _Border;
            return true;
            }

        /// <summary>
        /// Same pattern as SetBorder: CameraRegion is written only after PutRegion succeeds.
        /// </summary>
        internal bool SetCameraRegion()
            {
            System.Drawing.Rectangle _Rect;
            bool _Ret = MyWindow.MyRegionManager.PutRegion(out _Rect);
            if(!_Ret) return false;
            MyPxMarkerType1Detection.CameraRegion = _Rect;
            return true;
            }

        internal void DrawCameraRegion()
            {
            MyWindow.MyRegionManager.DrawCameraRegion(MyPxMarkerType1Detection.CameraRegion);
            }







        private void _Translate()
        {
         
        }

        private void _DisableEvents()
        {
         MyWindow.DisableEvents();
        }

        private void _EnableEvents()
        {
            MyWindow.EnableEvents();
        }


     internal void StartMarker1Test()
        {
         Utility.StartTest(_GetFrames);
  
        }


        /// <summary>
        /// An exception in any step ends this pass before the image is shown, and the next loop
        /// pass tries again.
        /// </summary>
        private void _GetFrames()
        {
            try
                {
                PxDataFrame _Data;
                Mat _ImageIn = new Mat();
                Emgu.CV.Image<Emgu.CV.Structure.Bgr, byte> _ImageOut;
                PxCore.PxVisionError _Err;

                if (Utility.MultiFrame)
                    {
                    // _ImageIn is an out argument of GetMarker, so after the call it holds the
                    // image GetMarker returns, not the captured frame.
                    _FrameCapture = MyWindow.FrameCapture;
                    _ImageIn = _FrameCapture;
                    _Err = MyWindow.MyVisionDirector.MyMarkerType1.GetMarker(_ImageIn, out _Data, out _ImageIn);

                    }
                else _Err = MyWindow.MyVisionDirector.MyMarkerType1.GetMarker(out _Data, out _ImageIn);

                MyWindow.GetDataFrame(_ImageIn, out _ImageOut);
                // Markers are drawn only for a non-null, successfully acquired frame, but
                // ShowDataValues is still called with _Data even when it is null.
                if (_Data!=null && _Data.AcqOk) _DrawElements(ref _ImageOut, _Data);   
                Utility.ShowDataValues(_Data,ref _ImageOut);
                MyWindow.MyRegionManager.DrawCameraRegionInImage(ref _ImageOut, MyPxMarkerType1Detection.CameraRegion);
                MyWindow.PutImageInVision(_ImageOut);
                

                }
            catch 
                {
                
                }
   

            }


        private void _DrawElements(ref Emgu.CV.Image<Emgu.CV.Structure.Bgr, byte> _ImageOut,PxDataFrame Frame)
            {
           
            // Moves the window's grid centre to the pixel distances measured in this frame.
            MyWindow.MyPxGrid.CenterX = Frame.XpixelDistance;
            MyWindow.MyPxGrid.CenterY = Frame.YpixelDistance;

            ImageDraw.MarkerDraw.DrawMarkerType1(ref _ImageOut,Frame);
       
            }



        /// <summary>
        /// Events stay off while the core defaults are restored and the region and border fields
        /// are rewritten, and they are enabled again at the end.
        /// </summary>
        internal void SetDefaultMarker()
        {
           _DisableEvents();
            MyPxMarkerType1Detection.SetDefault();
            _SetMarkerParametersValues();
             _EnableEvents();
        }

     
        /// <summary>
        /// Does not touch events itself; each caller decides when to enable or disable them.
        /// </summary>
        private void _SetMarkerParametersValues()
            {
            MyWindow.SetFilterPar();

           MyWindow.MyRegionManager.WriteParRegion(MyPxMarkerType1Detection.CameraRegion);
           MyWindow.MyBorderManager.WriteParBorder(MyPxMarkerType1Detection.Border);

            }
     
   
        private void _SetParamatersValues()
        {

            _SetMarkerParametersValues();

              _EnableEvents();
        }


 

 


 

    }









}
