/*
 * Exposes the core object's image-mask settings as typed properties, takes a reference image for
 * masking, and serves the mask settings over the Ethernet server. The properties convert between
 * the integers kept in the core object and two enums or a bool. AcqMaskImageFromFrame takes the
 * reference from the camera or from a supplied image and can save it under the model images
 * folder. Both that save and the Ethernet set handler use _IsInModelImagesPath to keep file names
 * inside that folder. Server passes read and set requests on by byte 5 of the received message.
 */
using Emgu.CV;
using Emgu.CV.Structure;
using NorreVo;
using System.Collections.Generic;
using System.Drawing;

namespace PxVisionDirector
{
    /// <summary>
    /// User interface for image mask.
    /// </summary>
    public class ImageMask
    {
        /// <summary>
        /// Mode frame enumerator
        /// </summary>
        public enum ImageMaskFrameMode
        {
            /// <summary>
            /// These values are stored as integers in UseImageMaskLastFrame; AcqMaskImageFromFrame
            /// writes 2, which is LastFrame, when it reads from the camera.
            /// </summary>
            None = 0,
            ContinuousFrame = 1,
            LastFrame = 2
        }

        /// <summary>
        /// Mask mode enumerator
        /// </summary>
        public enum ImageMaskMode
        {
            /// <summary>
            /// Members take implicit values from 0 (AbsDiff) to 14 (CompareNotEqual). Those
            /// integers are what ImageMaskMode stores and what the Ethernet messages carry as one
            /// byte.
            /// </summary>
            AbsDiff,
            Add,
            BitwiseAnd,
            BitwiseOr,
            BitwiseXor,
            BitwiseNot,
            Max,
            Min,
            Subtract,
            CompareEqual,
            CompareGreaterEqual,
            CompareGreaterThan,
            CompareLessEqual,
            CompareLessThan,
            CompareNotEqual,
        }

        #region "Constructors"
        private PxDirector MyVisionDirector;

        public ImageMask(PxDirector _MyVisionDirector)
        {
            MyVisionDirector = _MyVisionDirector;
        }
        #endregion

        #region "Public property"
        /// <summary>
        /// Interface for ImageMask.cs
        /// </summary>
        public NorreVo.PxImageMask ImageMaskCs { get => MyVisionDirector.MyPxCore.MyPxImageMask; }

        /// <summary>
        /// Region used for comparison.
        /// </summary>
        public Rectangle MaskRegion
        {
            // Reads and writes go straight to the core object; no copy is kept here.
            get => ImageMaskCs.CameraRegion;
            set => ImageMaskCs.CameraRegion = value;
        }

        /// <summary>
        /// Mode use for image comparison 
        /// </summary>
        public ImageMaskMode SetImageMaskMode
        {
            // The cast does not validate, so a stored integer outside 0 to 14 comes back as an
            // undeclared enum value.
            get => (ImageMaskMode)ImageMaskCs.ImageMaskMode;
            set => ImageMaskCs.ImageMaskMode = (int)value;
        }

        /// <summary>
        /// Mode frame
        /// </summary>
        public ImageMaskFrameMode SetImageMaskFrameMode
        {
            get => (ImageMaskFrameMode)ImageMaskCs.UseImageMaskLastFrame;
            set => ImageMaskCs.UseImageMaskLastFrame = (int)value;
        }

        /// <summary>
        /// Enable image masking
        /// </summary>
        public bool EnableImageMask
        {
            get
            {
                // Any nonzero stored value reads as enabled, e.g. 2 returns true, while writes
                // store only 1 or 0.
                if (ImageMaskCs.ImageMaskEnable == 0)
                    return false;
                else
                    return true;
            }
            set
            {
                if (value == true)
                    ImageMaskCs.ImageMaskEnable = 1;
                else
                    ImageMaskCs.ImageMaskEnable = 0;
            }
        }
        #endregion

        #region "Public functions"
        /// <summary>
        /// Acquire reference image used for image masking from last frame
        /// </summary>
        /// <param name="FileName">the name of file to save acquired image</param>
        /// <returns></returns>
        public PxCore.PxVisionError AcqMaskImageFromFrame(string FileName = "")
        {
            Mat MaskImageAcq;
            // The acquired image is discarded; only the error code reaches the caller.
            return (AcqMaskImageFromFrame(null, FileName, out MaskImageAcq));
        }

        /// <summary>
        /// Acquire reference image used for image masking from last frame
        /// </summary>
        /// <param name="MaskImageAcq">acquired image</param>
        /// <returns></returns>
        public PxCore.PxVisionError AcqMaskImageFromFrame(out Mat MaskImageAcq)
        {
            return (AcqMaskImageFromFrame(null, "", out MaskImageAcq));
        }

        /// <summary>
        /// Acquire reference image used for image masking from frame acquired or paramenters imposeted
        /// </summary>
        /// <param name="InputImage">if not null input image imposeted to variable MaskImageAcq</param>
        /// <param name="FileName">name of file to save acquired image</param>
        /// <param name="MaskImageAcq">acquired image by imag acquisition system</param>
        /// <returns></returns>
        public PxCore.PxVisionError AcqMaskImageFromFrame(Mat InputImage, string FileName, out Mat MaskImageAcq)
        {
            //Upload image   
            if (InputImage == null)
            {
                // On the camera path this only marks LastFrame mode and returns the new frame;
                // MaskImageMat is assigned only on the supplied-image path.
                ImageMaskCs.UseImageMaskLastFrame = 2;
                var er = MyVisionDirector.MyPxCamera.GetFrames(out MaskImageAcq);
                if (er != PxCore.PxVisionError.VisionNoError)
                    return (er);
            }
            else
            {
                // Two separate clones keep the stored mask and the returned image independent of
                // each other and of the caller's InputImage.
                ImageMaskCs.MaskImageMat = InputImage.Clone();
                MaskImageAcq = InputImage.Clone();
            }

            //Save file
            if (FileName != "")
            {
                // The name is joined to the model images folder. With no extension, .jpg is added,
                // so ref becomes ref.jpg, while ref.png keeps its own extension.
                string path = PxVisionUtility.PxGeneral.ModelImagesPath + @"\" + FileName;
                string extension = System.IO.Path.GetExtension(path);
                if (extension == "")
                    path += ".jpg";
                // Names that resolve outside the folder, such as one starting with ..\, are
                // refused before anything is written.
                if (!_IsInModelImagesPath(path))
                    return PxCore.PxVisionError.ImageWrongFilenameOrFormat;
                try
                {
                    // JPEG quality 100 only affects JPEG output, and any exception from writing
                    // becomes ImageWrongFilenameOrFormat.
                    CvInvoke.Imwrite(path, MaskImageAcq, new KeyValuePair<Emgu.CV.CvEnum.ImwriteFlags, int>(Emgu.CV.CvEnum.ImwriteFlags.JpegQuality, 100));
                }
                catch
                {
                    return PxCore.PxVisionError.ImageWrongFilenameOrFormat;
                }
            }

            return PxCore.PxVisionError.VisionNoError;
        }

        /// <summary>
        /// Checks that a file path resolves inside the model images folder
        /// </summary>
        private static bool _IsInModelImagesPath(string path)
        {
            try
            {
                // Both paths are normalized with GetFullPath, so relative segments are resolved
                // before the comparison.
                string folder = System.IO.Path.GetFullPath(PxVisionUtility.PxGeneral.ModelImagesPath + @"\");
                // The trailing separator keeps a sibling folder from passing the prefix test: with
                // folder Models\, a path under Models2\ does not start with Models\.
                if (!folder.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                    folder += System.IO.Path.DirectorySeparatorChar;
                string full = System.IO.Path.GetFullPath(path);
                // The comparison ignores case, so a path differing from the folder only in letter
                // case still counts as inside.
                return full.StartsWith(folder, System.StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                // Any exception from resolving either path, such as one caused by invalid
                // characters, counts as outside.
                return false;
            }
        }

        #endregion

        #region "Ethernet  methods"
        /// <summary>
        /// Only read and set modes are handled; any other mode byte gets no reply.
        /// </summary>
        internal void Server()
        {
            //Read
            if (MyVisionDirector.MyPxEthServer.ReceiveMessage[5] == (byte)PxCommand.ParameterMode.ReadParameter)
                _ReadPar();
            //Set
            if (MyVisionDirector.MyPxEthServer.ReceiveMessage[5] == (byte)PxCommand.ParameterMode.SetParameter)
                _SetPar();
        }

        private void _SetPar()
        {
            // Fields follow the mode byte, so reading starts at offset 6. Region, enable, frame
            // mode and mask mode are stored before the file name is checked.
            MyVisionDirector.MyPxEthServer.BufferPointer = 6;
            MyVisionDirector.MyPxCore.MyPxImageMask.CameraRegion = MyVisionDirector.MyPxEthServer.MyCommandManager.ReadCameraRegion();
            MyVisionDirector.MyPxCore.MyPxImageMask.ImageMaskEnable = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
            MyVisionDirector.MyPxCore.MyPxImageMask.UseImageMaskLastFrame = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
            MyVisionDirector.MyPxCore.MyPxImageMask.ImageMaskMode = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
            string maskImage = MyVisionDirector.MyPxEthServer.MyCommandManager.GetString();
            // An empty or null name skips the check and is stored, clearing the mask image name.
            if (!string.IsNullOrEmpty(maskImage))
            {
                string maskPath = maskImage;
                try
                {
                    // Relative names are joined to the model images folder, and rooted paths are
                    // kept but must still resolve inside it. IsPathRooted may throw on invalid
                    // characters, which turns into a refused name.
                    if (!System.IO.Path.IsPathRooted(maskImage))
                        maskPath = PxVisionUtility.PxGeneral.ModelImagesPath + @"\" + maskImage;
                }
                catch
                {
                    maskPath = null;
                }
                // On refusal the settings read above stay changed, and MaskImage keeps its
                // previous value.
                if (maskPath == null || !_IsInModelImagesPath(maskPath))
                {
                    //Send error
                    MyVisionDirector.MyPxEthServer.SendMessage[4] = (byte)PxCommand.MainCommand.Error;
                    MyVisionDirector.MyPxEthServer.MyCommandManager.Send(5);
                    if (MyVisionDirector.MyPxEthServer.CommandReceived != null) MyVisionDirector.MyPxEthServer.CommandReceived("Image Mask Set Par Error");
                    return;
                }
            }
            // The name is stored as received, not as the joined path checked above.
            MyVisionDirector.MyPxCore.MyPxImageMask.MaskImage = maskImage;
            //Send Message
            MyVisionDirector.MyPxEthServer.SendMessage[4] = (int)PxVisionDirector.PxEthServer.PxProtocolCode.PxMask;
            MyVisionDirector.MyPxEthServer.MyCommandManager.Send(5);
            if (MyVisionDirector.MyPxEthServer.CommandReceived != null) MyVisionDirector.MyPxEthServer.CommandReceived("Image Mask Set Par");
        }

        private void _ReadPar()
        {
            //Create message
            MyVisionDirector.MyPxEthServer.SendMessage[4] = (int)PxVisionDirector.PxEthServer.PxProtocolCode.PxMask;
            // Reply fields follow the set order: the region as four integers, three mode bytes,
            // then the mask file name.
            MyVisionDirector.MyPxEthServer.BufferPointer = 5;
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxImageMask.CameraRegion.X);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxImageMask.CameraRegion.Y);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxImageMask.CameraRegion.Width);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxImageMask.CameraRegion.Height);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyPxImageMask.ImageMaskEnable);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyPxImageMask.UseImageMaskLastFrame);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyPxImageMask.ImageMaskMode);
            // Only the file name part is sent, so a rooted path comes back without its folder.
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetString(System.IO.Path.GetFileName(MyVisionDirector.MyPxCore.MyPxImageMask.MaskImage)); 
            MyVisionDirector.MyPxEthServer.MyCommandManager.Send(MyVisionDirector.MyPxEthServer.BufferPointer);
            if (MyVisionDirector.MyPxEthServer.CommandReceived != null) MyVisionDirector.MyPxEthServer.CommandReceived("Image Mask Read Par");
        }
        #endregion
    }
}
