/*
 * Manages a rectangular camera region selected through four text boxes or by dragging with the
 * mouse. GetByMouse registers _GetRectangle as the mouse rectangle callback; when the drag ends it
 * fills the text boxes and calls the window's SetCameraRegion delegate. SetCameraRegionPar clamps
 * and validates the values against the current frame size, PutRegion turns them into a rectangle
 * and ends mouse mode, and the region is drawn in yellow on a copy of the saved original image.
 */
using System;
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using System.Drawing;
using System.Windows;

namespace SyleLix
{
    public class RegionManager
    {
        
        MainWindow MyWindow;
        bool _CameraRegionEnable;
        public RegionManager(MainWindow _MyWindow)
        {
            MyWindow = _MyWindow;
        }
        /// <summary>
        /// Setting this enables or disables all four region text boxes and the three region buttons
        /// together.
        /// </summary>
        internal bool CameraRegionEnable 
        {
            get
            {
                return _CameraRegionEnable;
            }
            set
            {
                _CameraRegionEnable = value;
                MyWindow.TxtCameraRegionX.IsEnabled= MyWindow.TxtCameraRegionY.IsEnabled = MyWindow.TxtCameraRegionW.IsEnabled = MyWindow.TxtCameraRegionH.IsEnabled = value;
                MyWindow.BtnSetCameraRegion.IsEnabled = MyWindow.BtnDisableRegion.IsEnabled = MyWindow.BtnGetByMouse.IsEnabled = value;
            }
        }
        /// <summary>
        /// Acts as a toggle. While mouse function 102 is active, pressing again ends the capture.
        /// Otherwise capture starts only when no other mouse function is active and the live
        /// capture is stopped.
        /// </summary>
        internal void GetByMouse()
        {
            if (MouseFunctions.MouseFunctionActivated == 102) //j attivo rimuovo
            {
                OffRegion(); return;
            }

            if (MouseFunctions.MouseFunctionActivated != MouseFunctions.None) return;
            if (MyWindow.CaptureIsStart) return;
            MyWindow.BtnGetByMouse.Content = "Get";
            MouseFunctions.RectangleFunction(_GetRectangle, MouseFunctions.GetRectangleMouseMove);
            MyWindow.RestoreOriginal();
        }
        /// <summary>
        /// Mouse rectangle callback. It returns true on every path, and it writes nothing when the
        /// window has no SetCameraRegion delegate.
        /// </summary>
        private bool _GetRectangle(int _X, int _Y, int _W, int _H)
        {
            if (MyWindow.SetCameraRegion == null) return true;
            MyWindow.TxtCameraRegionX.Text = _X.ToString();
            MyWindow.TxtCameraRegionY.Text = _Y.ToString();
            MyWindow.TxtCameraRegionW.Text = _W.ToString();
            MyWindow.TxtCameraRegionH.Text = _H.ToString();
            if (!MyWindow.SetCameraRegion()) Utility.ErrMsg();
            else
                MyWindow.MyDrawCameraRegion();

            return true;
        }
        internal void WriteParRegion(Rectangle _Region)
        {
            MyWindow.TxtCameraRegionX.Text = _Region.X.ToString();
            MyWindow.TxtCameraRegionY.Text = _Region.Y.ToString();
            MyWindow.TxtCameraRegionW.Text = _Region.Width.ToString();
            MyWindow.TxtCameraRegionH.Text = _Region.Height.ToString();
        }
        /// <summary>
        /// A width of -1 means no region is drawn; a width of 0 still is.
        /// </summary>
        internal void DrawCameraRegionInImage(ref Image<Bgr, Byte> _ImageOut, Rectangle _Region)
        {
            if (_Region.Width>-1)
                _ImageOut.Draw(_Region, new Bgr(System.Drawing.Color.Yellow), 2);
        }
        /// <summary>
        /// Each value is first capped to the frame size on its own, and then the region must fit
        /// inside the frame. For a width of 640, X=500 and W=200 give 700 &gt; 640, so it returns
        /// false and leaves the text boxes unchanged. X=700 with W=0 is capped to 640 and accepted.
        /// The out values are assigned even when the result is false.
        /// </summary>
        internal bool SetCameraRegionPar(out int _X, out int _Y, out int _W, out int _H)
        {
            _X = Utility.CheckTxt(MyWindow.TxtCameraRegionX.Text);
            _Y = Utility.CheckTxt(MyWindow.TxtCameraRegionY.Text);
            _W = Utility.CheckTxt(MyWindow.TxtCameraRegionW.Text);
            _H = Utility.CheckTxt(MyWindow.TxtCameraRegionH.Text);
            if (_X > MyWindow.MyVisionDirector.MyPxCamera.CurrentFrameWidth) _X = (int)MyWindow.MyVisionDirector.MyPxCamera.CurrentFrameWidth;
            if (_Y > MyWindow.MyVisionDirector.MyPxCamera.CurrentFrameHeight) _Y = (int)MyWindow.MyVisionDirector.MyPxCamera.CurrentFrameHeight;
            if (_W > MyWindow.MyVisionDirector.MyPxCamera.CurrentFrameWidth) _W = (int)MyWindow.MyVisionDirector.MyPxCamera.CurrentFrameWidth;
            if (_H > MyWindow.MyVisionDirector.MyPxCamera.CurrentFrameHeight) _H = (int)MyWindow.MyVisionDirector.MyPxCamera.CurrentFrameHeight;
            int _FinePos = _X + _W;
            if (_FinePos > MyWindow.MyVisionDirector.MyPxCamera.CurrentFrameWidth) return false;
            _FinePos = _Y + _H;
            if (_FinePos > MyWindow.MyVisionDirector.MyPxCamera.CurrentFrameHeight) return false;
            // Only a valid region writes the capped values back, so the boxes show what was
            // applied.
            MyWindow.TxtCameraRegionX.Text = _X.ToString();
            MyWindow.TxtCameraRegionY.Text = _Y.ToString();
            MyWindow.TxtCameraRegionW.Text = _W.ToString();
            MyWindow.TxtCameraRegionH.Text = _H.ToString();
            return true;
        }
        internal  void DrawCameraRegion(System.Drawing.Rectangle _Rect)
        {
            // Draws on a clone so the saved original stays clean for the next redraw.
            Image<Bgr, Byte> ImageOut = MyWindow.SaveOriginalImageOut.Clone();
            DrawCameraRegionInImage(ref ImageOut, _Rect);
            MyWindow.PutImageInVision (ImageOut);
        }
        /// <summary>
        /// On failure _DestRect stays an empty rectangle at the origin. On success mouse selection
        /// is also switched off.
        /// </summary>
        internal bool PutRegion(out System.Drawing.Rectangle _DestRect)
        {
            _DestRect = new System.Drawing.Rectangle(0, 0, 0, 0);
            int _X, _Y, _W, _H;
            bool _Result = SetCameraRegionPar(out  _X, out  _Y, out  _W, out  _H);
            if (!_Result) return false;
            _DestRect = new System.Drawing.Rectangle(_X, _Y, _W, _H);
            OffRegion();
            return true;
        }
        internal void OffRegion()
        {
            MyWindow.BtnGetByMouse.Content = "By Mouse";
            MouseFunctions.RectangleFunction(null, null);
        }
        /// <summary>
        /// Does nothing without a delegate, and shows the error message when the delegate rejects
        /// the region.
        /// </summary>
        internal void SetCameraRegion()
        {
            if (MyWindow.SetCameraRegion == null) return;
            if (!MyWindow.SetCameraRegion()) Utility.ErrMsg();
        }
    }
        
}
