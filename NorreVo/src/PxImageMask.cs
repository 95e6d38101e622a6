/*
 * Combines each frame with a stored mask image through the per-pixel operation chosen by
 * ImageMaskMode, and writes the result back into the frame. The mask comes from a file under
 * PxGeneral.ModelImagesPath whenever MaskImage is set. It can also be replaced by a clone of an
 * incoming frame when UseImageMaskLastFrame is positive. ImageMask is the entry point: it picks a
 * whole-frame or camera-region path, gets the combined image from _GetMask, and calls _CheckCopy
 * on every path to refresh the stored mask. Settings are loaded from and saved to an ImageMask XML
 * element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Util;
using Emgu.CV.Structure;
using System.IO;
using System.Drawing;
using PxVisionUtility;
using System.Xml;

namespace NorreVo {
    public class PxImageMask:PxCore.CfgI {

        private readonly PxCore MyPxCore;

        public PxImageMask(PxCore _MyPxCore) {
            MyPxCore = _MyPxCore;

            SetDefault();
            MyPxCore.TypesAcq.Add(this);
        }

        /// <summary>
        /// Null means no mask is active, and ImageMask then only runs _CheckCopy.
        /// </summary>
        public Mat MaskImageMat {
            get {
                return _MaskImageMat;
            }

            set {
                _MaskImageMat = value;
            }
        }

        private string _MaskImage;
        private Mat _MaskImageMat;

        public Rectangle CameraRegion {
            get {
                return PxGeneral.GetRegion(_CameraRegion, (int)MyPxCore.MyPxCamera.CurrentFrameWidth, (int)MyPxCore.MyPxCamera.CurrentFrameHeight);
            }
            set {
                _CameraRegion = PxGeneral.SetRegion(value);
            }
        }
        private Rectangle _CameraRegion;

        public int ImageMaskEnable { get; set; }

        public int UseImageMaskLastFrame { get; set; }

        public int ImageMaskMode { get; set; }

        /// <summary>
        /// The getter checks the disk on every read and returns the full path only when the file
        /// exists, otherwise an empty string; the setter stores the bare name and reloads the mask
        /// at once.
        /// </summary>
        public string MaskImage {
            get {
                string s = PxGeneral.ModelImagesPath + @"\" + _MaskImage;
                if (File.Exists(s)) return s;
                else return "";
            }
            set {
                _MaskImage = value;
                _SetMaskImage();
            }
        }

        /// <summary>
        /// An empty path clears the mask; otherwise the file is read with ImreadModes.AnyColor.
        /// </summary>
        private void _SetMaskImage() {
            if (MaskImage == "") MaskImageMat = null;
            else {
                MaskImageMat = new Mat();
                MaskImageMat = CvInvoke.Imread(MaskImage, ImreadModes.AnyColor);
            }
        }



        /// <summary>
        /// A missing MaskImage element or Value attribute throws inside the try and is reported as
        /// CfgLoadError. The mask file is loaded as soon as its name is set, before the region is
        /// read.
        /// </summary>
        public PxCore.PxVisionError LoadConfig(XmlNode _All) {

            var Node = _All.SelectSingleNode("ImageMask");
            if (Node == null) return PxCore.PxVisionError.VisionNoError;
            try {
                var m = Node.SelectSingleNode("MaskImage");
                MaskImage = m.Attributes.GetNamedItem("Value").Value;
                if (!PxGeneral.LoadRegion(Node, out Rectangle Rect)) return PxCore.PxVisionError.CfgLoadError;
                CameraRegion = Rect;

                ImageMaskEnable = PxGeneral.GetElementI(Node, "ImageMaskEnable");
                UseImageMaskLastFrame = PxGeneral.GetElementI(Node, "UseImageMaskLastFrame");
                ImageMaskMode = PxGeneral.GetElementI(Node, "ImageMaskMode");

                return PxCore.PxVisionError.VisionNoError;
            } catch {
                return PxCore.PxVisionError.CfgLoadError;
            }


        }

        /// <summary>
        /// The bare file name is saved rather than the resolved path, so LoadConfig joins it to
        /// ModelImagesPath again.
        /// </summary>
        public XmlElement GetConfig(XmlDocument _Doc) {
            var El = _Doc.CreateElement("ImageMask");
            var Ix = _Doc.CreateElement("MaskImage");
            Ix.SetAttribute("Value", _MaskImage.ToString());
            El.AppendChild(Ix);
            El.AppendChild(PxGeneral.GetCfgRegion(_Doc, CameraRegion));
            PxGeneral.CreateElement(_Doc, El, "ImageMaskEnable", ImageMaskEnable);
            PxGeneral.CreateElement(_Doc, El, "UseImageMaskLastFrame", UseImageMaskLastFrame);
            PxGeneral.CreateElement(_Doc, El, "ImageMaskMode", ImageMaskMode);

            return El;
        }

        /// <summary>
        /// The argument is cast to Mat, so it has to be a Mat. When the mask's size differs from
        /// the frame, the frame is left unchanged; with UseImageMaskLastFrame set, that frame
        /// becomes the new mask, so the next frame of the same size will match.
        /// </summary>
        public void ImageMask(IOutputArray Image) {
            Mat _Source = (Mat)Image;
            if (ImageMaskEnable > 0 && MaskImageMat !=null) {
           
                if (MaskImageMat.Width != _Source.Width || MaskImageMat.Height != _Source.Height) {
                    _CheckCopy(_Source);
                    return;
                }
                if (CameraRegion.Width > 0) {
                    try {
                        // Both sub-Mats are views onto the frame and the mask limited to
                        // CameraRegion, so only that area is combined.
                        Mat _MaskSource = new Mat(_Source, CameraRegion);
                        Mat _MaskMask = new Mat(MaskImageMat, CameraRegion);

                        Mat MaskImage = _GetMask(_MaskMask, _MaskSource);
                        // The stored mask is refreshed after the combined area is computed but
                        // before the frame is overwritten, so it copies the unmasked frame.
                        _CheckCopy(_Source);
                        // The frame is converted to a 3-channel BGR byte image, written back
                        // whole, then the combined area is pasted into the region through the ROI
                        // and the full image is copied back again.
                        Image<Bgr, byte> _ImageRet = _Source.ToImage<Bgr, byte>();
                        _ImageRet.Mat.CopyTo(Image);
                        _ImageRet.ROI = CameraRegion;
                        MaskImage.CopyTo(_ImageRet);
                        _ImageRet.ROI = Rectangle.Empty;
                        _ImageRet.Mat.CopyTo(Image);
                    } catch { }
                    return;
                }

                Mat _MaskForConvert = _GetMask(MaskImageMat, _Source);
                // _Source is the same Mat as Image, so the clone in _CheckCopy has to be taken
                // before CopyTo overwrites it.
                _CheckCopy(_Source);
                _MaskForConvert.CopyTo(Image);
                return;
            }
            _CheckCopy(_Source);
        }

        /// <summary>
        /// Modes 0 to 14 pick an OpenCV per-pixel operation, and any other value returns an empty
        /// Mat. Mode 5 ignores the mask and inverts the source, mode 8 computes mask minus source,
        /// and the compare modes give 255 where the test holds and 0 elsewhere.
        /// </summary>
        private Mat _GetMask(Mat _Mask, Mat _Source) {
            Mat _MaskOut = new Mat();
            switch (ImageMaskMode) {
                case 0:
                    CvInvoke.AbsDiff(_Mask, _Source, _MaskOut);
                    break;
                case 1:
                    CvInvoke.Add(_Mask, _Source, _MaskOut);
                    break;
                case 2:
                    CvInvoke.BitwiseAnd(_Mask, _Source, _MaskOut);
                    break;
                case 3:
                    CvInvoke.BitwiseOr(_Mask, _Source, _MaskOut);
                    break;
                case 4:
                    CvInvoke.BitwiseXor(_Mask, _Source, _MaskOut);
                    break;
                case 5:
                    CvInvoke.BitwiseNot(_Source, _MaskOut);
                    break;
                case 6:
                    CvInvoke.Max(_Mask, _Source, _MaskOut);
                    break;
                case 7:
                    CvInvoke.Min(_Mask, _Source, _MaskOut);
                    break;
                case 8:
                    CvInvoke.Subtract(_Mask, _Source, _MaskOut);
                    break;
                case 9:
                    CvInvoke.Compare(_Mask, _Source, _MaskOut, CmpType.Equal);
                    break;
                case 10:
                    CvInvoke.Compare(_Mask, _Source, _MaskOut, CmpType.GreaterEqual);
                    break;
                case 11:
                    CvInvoke.Compare(_Mask, _Source, _MaskOut, CmpType.GreaterThan);
                    break;
                case 12:
                    CvInvoke.Compare(_Mask, _Source, _MaskOut, CmpType.LessEqual);
                    break;
                case 13:
                    CvInvoke.Compare(_Mask, _Source, _MaskOut, CmpType.LessThan);
                    break;
                case 14:
                    CvInvoke.Compare(_Mask, _Source, _MaskOut, CmpType.NotEqual);
                    break;
            }
            return _MaskOut;
        }

        /// <summary>
        /// A value of 1 refreshes the mask on every call and 2 refreshes it once. A value of 2 is
        /// reset to 0 even when masking is disabled, so in that case no copy is taken.
        /// </summary>
        private void _CheckCopy(Mat _Source) {
            if (ImageMaskEnable > 0 && UseImageMaskLastFrame > 0) MaskImageMat = _Source.Clone();
            if (UseImageMaskLastFrame == 2) UseImageMaskLastFrame = 0;
        }

        /// <summary>
        /// Setting MaskImage here also clears MaskImageMat unless a file exists at the resulting
        /// path.
        /// </summary>
        public void SetDefault() {
            CameraRegion = new Rectangle(0, 0, -1, 0);
            ImageMaskEnable = 0;
            UseImageMaskLastFrame = 0;
            MaskImage = "";
            ImageMaskMode = 0;
        }

    }


}
