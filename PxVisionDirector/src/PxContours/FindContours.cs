/*
 * Produces a contour list and a display frame from a supplied image or a fresh camera frame, with
 * a mode that freezes one frame for repeated inspection. Each call filters the frame and crops it
 * to the configured region and border. While AcqImage is true, the first processed frame is cloned
 * into _SaveImage and its crop into _ImageForRefresh, and contour detection runs on that stored
 * crop only when RefreshContours is set. Turning AcqImage off drops the stored frame, so the next
 * acquisition freezes a new one.
 */
using System.Collections.Generic;
using System.Drawing;
using NorreVo;
using Emgu.CV.Structure;
using Emgu.CV.CvEnum;
using Emgu.CV.Util;
using PxVisionUtility;
using ImageDraw;

namespace PxContours
{
    public class FindContours
    {
        /// <summary>
        /// Working frame of the current call, reassigned by StandardFilter and GetRegionAndBorder,
        /// so after a call it holds the last processed frame rather than the raw capture.
        /// </summary>
        private Emgu.CV.Mat _Temp;

        /// <summary>
        /// Frozen display frame; null means the next call in acquisition mode stores a new one,
        /// together with the crop in _ImageForRefresh that contours are computed from.
        /// </summary>
        private Emgu.CV.Mat _SaveImage;
        private Emgu.CV.Mat _ImageForRefresh;

        private bool _AcqImage;

        private readonly PxVisionDirector.PxDirector MyVisionDirector;
        public FindContours(PxVisionDirector.PxDirector _MyVisionDirector)
        {
            MyVisionDirector = _MyVisionDirector;
        }

        internal PxFindContours FindContoursCs => MyVisionDirector.MyPxCore.MyPxFindContours;

        public bool AcqImage
        {
            get => _AcqImage;
            set
            {
                _AcqImage = value;
                // Switching on requests a contour pass for the next call; switching on while
                // already on keeps the stored frame and only recomputes contours on it.
                if (value == true) RefreshContours = true;
                else _SaveImage = null;
            }
        }

        /// <summary>
        /// One-shot request consumed by _FilterFrames, which clears it after a detection pass and
        /// also whenever acquisition is off.
        /// </summary>
        public bool RefreshContours { get; set; }

        public PxCore.PxVisionError GetContours(out List<PxPointsContours> Contours, out Emgu.CV.Mat Image)
        {
            return GetContours(null, out Contours, out Image);
        }

        public PxCore.PxVisionError GetContours(Emgu.CV.Mat InputImage, out List<PxPointsContours> Contours, out Emgu.CV.Mat Image)
        {
            Image = null;
            Contours = null;

            if (InputImage == null)
            {
                var Error = MyVisionDirector.MyPxCamera.GetFrames(out InputImage);
                if (Error != PxCore.PxVisionError.VisionNoError) return Error;
            }

            return _GetContours(InputImage, out Contours, out Image);
        }

        private PxCore.PxVisionError _GetContours(Emgu.CV.Mat InputImage, out List<PxPointsContours> Contours, out Emgu.CV.Mat Image)
        {
            Image = null;
            Contours = null;

            if (InputImage == null)
            {
                var Error = MyVisionDirector.MyPxCamera.GetFrames(out _Temp);
                if (Error != PxCore.PxVisionError.VisionNoError) return Error;
                if (_Temp == null) return PxCore.PxVisionError.ImageCapturedNull;
            }
            else
            {
                _Temp = InputImage;
            }

            _FilterFrames();

            // In acquisition mode the stored contour list and frozen frame are returned, whatever
            // frame was just processed; otherwise Contours stays null and the live processed frame
            // is returned.
            if (AcqImage == true)
            {
                Contours = FindContoursCs.Contours;
                Image = _SaveImage;
            }
            else Image = _Temp;
            return PxCore.PxVisionError.VisionNoError;
        }

        private void _FilterFrames()
        {
            _Temp = MyVisionDirector.StandardFilter(_Temp);
            var Temp = MyVisionDirector.GetRegionAndBorder(ref _Temp, FindContoursCs.CameraRegion, FindContoursCs.Border);

            if (AcqImage == true)
            {
                if (_SaveImage == null)
                {
                    _SaveImage = _Temp.Clone();
                    _ImageForRefresh = Temp.Clone();
                }
                if (RefreshContours)
                {
                    FindContoursCs.GetContours(_ImageForRefresh);
                    RefreshContours = false;
                }
            }
            else
            {
                _SaveImage = null;
                RefreshContours = false;
            }
        }
    }
}
