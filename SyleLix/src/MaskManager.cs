/*
 * Binds the main window's image-mask controls to the vision director's ImageMask. Assigning
 * MyWindow is the only setup step. It subscribes to capture start/stop, fills both combo boxes and
 * selects their stored modes, copies the enable flag and mask region into the controls, wires the
 * control events and shows the mask file name. The combos are set before _SetEvents attaches their
 * SelectionChanged handlers, so that first selection is not sent back to ImageMask. The region
 * text boxes act as the exchange format: a width of -1 marks a disabled region.
 */
using System;
using System.Windows;

using Emgu.CV;


using PxVisionUtility;
using NorreVo;

using PxVisionDirector;
using System.IO;

namespace SyleLix
{
    static class MaskManager
    {
        private static MainWindow _MyWindow;
        private static string[] _ComboModeFrame;
        private static string[] _ComboMaskMode;



        private static void BtnMaskGetByMouse_Click(object sender, RoutedEventArgs e)
        {
            // Passes the button, _GetRegion as the completion callback, and the value 2.
            Utility.GetByMouse(MyWindow.BtnMaskGetByMouse, _GetRegion, 2);
        }

        private static void _MyWindow_CaptureStartStop(object sender, bool e)
        {
            _EnableDisable(e);
        }

        private static void BtnMaskDisableRegion_Click(object sender, RoutedEventArgs e)
        {
            _DisableRegion();

        }

        private static void BtnMaskSetCameraRegion_Click(object sender, RoutedEventArgs e)
        {
            _SetRegion();
        }

        private static void BtnMaskAcqImage_Click(object sender, RoutedEventArgs e)
            {
            // An empty name skips validation and is passed through unchanged; the success message
            // then leaves out the file name.
            string _FileName = MyWindow.TxtMaskFileName.Text.Trim();
            string _Msg;

           if(_FileName!="")
                {
                if(!PxGeneral.GetValidFileName(_FileName))
                    {
                    _Msg = "FILE NAME ERROR";
                    MessageBox.Show(_Msg, "SYLELIX", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                    }
                }



            PxCore.PxVisionError _Err;
                if (Utility.MultiFrame)
                {
                // In multi-frame mode the window's current frame is used, and the Mat returned
                // through the out argument is ignored.
                Mat _ImageIn = MyWindow.FrameCapture; ;
                Mat dummy;
            _Err = MyWindow.MyVisionDirector.MyImageMask.AcqMaskImageFromFrame(_ImageIn, _FileName, out dummy);

                }
                else _Err = MyWindow.MyVisionDirector.MyImageMask.AcqMaskImageFromFrame(_FileName);

            // Any nonzero error code gives "ACQ ERROR"; both outcomes use the same message box.
            if (_Err != 0) _Msg = "ACQ ERROR";
            else
                {
                if (_FileName != "") _Msg = "ACQ Ok : File Name: " + _FileName;
                else _Msg = "ACQ Ok";
                }

                MessageBox.Show(_Msg, "SYLELIX", MessageBoxButton.OK, MessageBoxImage.Hand);
            }

        private static void CheckMaskEnable_Unchecked(object sender, RoutedEventArgs e)
        {

            MyWindow.MyVisionDirector.MyImageMask.EnableImageMask = false;
        }

        private static void CheckMaskEnable_Checked(object sender, RoutedEventArgs e)
        {
            MyWindow.MyVisionDirector.MyImageMask.EnableImageMask = true;
        }

        private static void ComboMaskMode_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Combo items come from Enum.GetNames, which lists names in value order, so the cast
            // is correct only if the enum values run 0, 1, 2 and so on.
            MyWindow.MyVisionDirector.MyImageMask.SetImageMaskMode = (ImageMask.ImageMaskMode)MyWindow.ComboMaskMode.SelectedIndex;
        }

        private static void ComboModeFrame_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // The index maps the fixed items Disable, Continuous and Single onto
            // ImageMaskFrameMode. The fallback below pairs index 0 with None.
            MyWindow.MyVisionDirector.MyImageMask.SetImageMaskFrameMode = (ImageMask.ImageMaskFrameMode)MyWindow.ComboModeFrame.SelectedIndex;
        }

       private static void _EnableDisable(bool _Val)
        {
            MyWindow.BtnMaskGetByMouse.IsEnabled = !_Val;
        }
        /// <summary>
        /// The setter runs the whole setup each time it is assigned.
        /// </summary>
        internal static MainWindow MyWindow
            {
            get
                {
                return _MyWindow;
                }
            set
                {
                _MyWindow = value;
                _MyWindow.CaptureStartStop += _MyWindow_CaptureStartStop;
                _SetCombo();
                _SetValues();
                _SetEvents();
                _GetFileName();
                }
            }

        private static void _SetCombo()
        {

            _ComboModeFrame = new string[3];
            _ComboModeFrame[0] = "Disable";
            _ComboModeFrame[1] = "Continuous";
            _ComboModeFrame[2] = "Single";

            for (int _Ind = 0; _Ind < _ComboModeFrame.Length; _Ind++) MyWindow.ComboModeFrame.Items.Add(_ComboModeFrame[_Ind]);

             _ComboMaskMode = Enum.GetNames(typeof(ImageMask.ImageMaskMode));

            for (int _Ind = 0; _Ind < _ComboMaskMode.Length; _Ind++) MyWindow.ComboMaskMode.Items.Add(_ComboMaskMode[_Ind]);

            try
            {
                // A stored value outside 0 to 2 throws from the array index. For example, 5 falls
                // back to "Disable" and also resets the mask's frame mode to None.
                MyWindow.ComboModeFrame.Text = _ComboModeFrame[MyWindow.MyVisionDirector.MyPxCore.MyPxImageMask.UseImageMaskLastFrame];
            }
            catch
            {
                MyWindow.ComboModeFrame.Text = _ComboModeFrame[0];
                MyWindow.MyVisionDirector.MyImageMask.SetImageMaskFrameMode = ImageMask.ImageMaskFrameMode.None;
            }

            try
            {
                // Same fallback as above: an invalid stored mask mode resets both the combo and
                // the mask to AbsDiff, the first entry.
                MyWindow.ComboMaskMode.Text = _ComboMaskMode[MyWindow.MyVisionDirector.MyPxCore.MyPxImageMask.ImageMaskMode];
            }
            catch 
            {
                MyWindow.ComboMaskMode.Text = _ComboMaskMode[0];
                MyWindow.MyVisionDirector.MyImageMask.SetImageMaskMode = ImageMask.ImageMaskMode.AbsDiff;
            }

        }

        private static void _SetEvents()
        {
            MyWindow.CheckMaskEnable.Checked += CheckMaskEnable_Checked;
            MyWindow.CheckMaskEnable.Unchecked += CheckMaskEnable_Unchecked;
            MyWindow.ComboModeFrame.SelectionChanged += ComboModeFrame_SelectionChanged;
            MyWindow.ComboMaskMode.SelectionChanged += ComboMaskMode_SelectionChanged;
            MyWindow.BtnMaskAcqImage.Click += BtnMaskAcqImage_Click;
            MyWindow.BtnMaskSetCameraRegion.Click += BtnMaskSetCameraRegion_Click;
            MyWindow.BtnMaskDisableRegion.Click += BtnMaskDisableRegion_Click;
            MyWindow.BtnMaskGetByMouse.Click += BtnMaskGetByMouse_Click;
        }

        private static void _GetFileName()
        {
            // Path.GetFileName strips the directory, so only the name is shown; saving with an
            // empty box sends an empty name.
            MyWindow.TxtMaskFileName.Text = Path.GetFileName(MyWindow.MyVisionDirector.MyImageMask.ImageMaskCs.MaskImage);
        }

        /// <summary>
        /// Mouse-pick callback that copies the picked rectangle into the text boxes without
        /// applying it; the Set Camera Region button applies it.
        /// </summary>
        private static bool _GetRegion(int _X, int _Y, int _W, int _H)
        {
            MyWindow.TxtMaskRegionX.Text = _X.ToString();
            MyWindow.TxtMaskRegionY.Text = _Y.ToString();
            MyWindow.TxtMaskRegionW.Text = _W.ToString();
            MyWindow.TxtMaskRegionH.Text = _H.ToString();
            MyWindow.BtnMaskGetByMouse.Content = "By Mouse";
            return true;
        }
        private static void _SetValues()
        {
            
            
            if (MyWindow.MyVisionDirector.MyImageMask.EnableImageMask)
                MyWindow.CheckMaskEnable.IsChecked = true;
            else
                MyWindow.CheckMaskEnable.IsChecked = false;

            // If reading the region throws, the boxes show 0, 0, -1, 0, the same disabled-width
            // form that _DisableRegion writes.
            try
            {
                MyWindow.TxtMaskRegionX.Text = MyWindow.MyVisionDirector.MyImageMask.MaskRegion.X.ToString();
                MyWindow.TxtMaskRegionY.Text = MyWindow.MyVisionDirector.MyImageMask.MaskRegion.Y.ToString();
                MyWindow.TxtMaskRegionW.Text = MyWindow.MyVisionDirector.MyImageMask.MaskRegion.Width.ToString();
                MyWindow.TxtMaskRegionH.Text = MyWindow.MyVisionDirector.MyImageMask.MaskRegion.Height.ToString();
            }
            catch
            {
                MyWindow.TxtMaskRegionX.Text = 0.ToString();
                MyWindow.TxtMaskRegionY.Text = 0.ToString();
                MyWindow.TxtMaskRegionW.Text = (-1).ToString();
                MyWindow.TxtMaskRegionH.Text = 0.ToString();
            }
        }


  

        private static void _SetRegion()
        {
            System.Drawing.Rectangle ROI;
            if (!_GetParRegion(out ROI)) return;
            MyWindow.MyVisionDirector.MyImageMask.MaskRegion =ROI;
        }

        /// <summary>
        /// The out value is preset so that it is defined on failure. int.Parse throws on empty,
        /// non-numeric or out-of-range text, and then false is returned. For example, X = "12" with
        /// W = "x" gives false.
        /// </summary>
        private static bool _GetParRegion(out System.Drawing.Rectangle _Rect)
        {
            _Rect=new System.Drawing.Rectangle(0, 0, - 1, 0); 
            try
            {
                int X,Y,Width,Height;
                X = int.Parse(MyWindow.TxtMaskRegionX.Text);
                Y = int.Parse(MyWindow.TxtMaskRegionY.Text);
                Width = int.Parse(MyWindow.TxtMaskRegionW.Text);
                Height = int.Parse(MyWindow.TxtMaskRegionH.Text);
                _Rect = new System.Drawing.Rectangle(X, Y, Width, Height);
                return true;
            }

            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Keeps X, Y and Height from the boxes but forces Width to -1. The W box still shows the
        /// old width, so a later Set Camera Region brings it back.
        /// </summary>
        private static void _DisableRegion()
        {
           System.Drawing.Rectangle Rect;
            if (!_GetParRegion(out Rect)) return;
            Rect.Width=-1;
            MyWindow.MyVisionDirector.MyImageMask.MaskRegion =Rect;
        }

    }
}
