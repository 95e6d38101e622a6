/*
 * Keeps the calliper set held by the director's core and exposes it both to local callers and to
 * an Ethernet client. GetCalliper takes an image from the caller or from the camera, runs the
 * director's standard filter on it and hands a clone to the core calliper object, which returns
 * one measure per calliper. Server reads byte 5 of the received message and dispatches to a
 * parameter read, a parameter write or a measure request. Each handler writes its reply into the
 * server's SendMessage buffer, with a result code at byte 4, and sends it through the command
 * manager. The _Temp field carries the working image from GetCalliper into _FilterFrames, so
 * overlapping calls on one instance share it.
 */
using ImageDraw;
using System;
using System.Collections.Generic;
using Emgu.CV;
using Emgu.CV.Structure;
using NorreVo;

namespace PxMeasures
{
    /// <summary>
    /// Class used for calliper measures
    /// </summary>
    public class Calliper
    {


        #region Property
        /// <summary>
        /// Working image: set by GetCalliper from the camera or the caller, replaced by the
        /// filtered result in _FilterFrames, then returned as the output image.
        /// </summary>
        private Mat _Temp;

        /// <summary>
        /// Director that supplies the camera, the core calliper set and the Ethernet server used by
        /// every method here.
        /// </summary>
        private readonly PxVisionDirector.PxDirector MyVisionDirector;
        /// <summary>
        /// Constructor
        /// </summary>
        public Calliper(PxVisionDirector.PxDirector _MyVisionDirector)
        {
            MyVisionDirector = _MyVisionDirector;
        }



        /// <summary>
        /// Calliper set
        /// </summary>
        internal PxCalliper CalliperCs => MyVisionDirector.MyPxCore.MyCalliper;

        /// <summary>
        /// The number of calliper stored
        /// </summary>
        public int CalliperNumber => CalliperCs.CalliperSet.Count;

        /// <summary>
        /// Get List of settend calliper
        /// </summary>
        public List<PxCalliperSet> GetCalliperSetted => CalliperCs.CalliperSet;

        /// <summary>
        /// Get the calliper setting for the specific index
        /// </summary>
        /// <param name="CalliperIndex">Index of calliper</param>
        /// <returns>PxCalliperSet</returns>
        public PxCalliperSet ReadCalliperSetting(int CalliperIndex)
        {
            // Out-of-range indexes return null instead of throwing; for example, with 3 callipers
            // stored, index 3 and index -1 both give null.
            if (CalliperIndex < 0) return null;
            if (CalliperIndex >= CalliperNumber) return null;
            return GetCalliperSetted[CalliperIndex];
        }
        #endregion Property
        #region Method
        #region Calliper
        /// <summary>
        /// Get the calliper measures
        /// </summary>
        /// <param name="CalliperMeasures">PxCalliperSet </param>
        /// <param name="Image">image where the callipers are</param>
        /// <returns>PxVisionError</returns>
        public PxCore.PxVisionError GetCalliper(out PxCalliperSet[] CalliperMeasures, out Mat Image)
        {
            // Passing null makes the full overload grab a new frame from the camera.
            return GetCalliper(null, out CalliperMeasures, out Image);
        }

        /// <summary>
        /// Get the calliper measures
        /// </summary>
        /// <param name="CalliperMeasures">PxCalliperSet </param>
        /// <param name="Image">image where the callipers are</param>
        /// <returns>PxVisionError</returns>
        public PxCore.PxVisionError GetCalliper(Mat InputImage, out PxCalliperSet[] CalliperMeasures, out Mat Image)
        {
            // Both outputs are cleared first, so every early error return leaves them null.
            CalliperMeasures = null;
            Image = null;

            if (InputImage == null)
            {
                // Camera errors are passed back unchanged, and a successful call that still yields
                // no frame is reported as NotEnaghFrames.
                PxCore.PxVisionError Err = MyVisionDirector.MyPxCamera.GetFrames(out _Temp);
                if (Err != PxCore.PxVisionError.VisionNoError) return Err;
                if (_Temp == null) return PxCore.PxVisionError.NotEnaghFrames;
            }
            else
            {
                _Temp = InputImage;
            }

            // _FilterFrames replaces _Temp with the filtered image, so Image is the filtered
            // frame, not the raw input.
            CalliperMeasures = _FilterFrames();
            Image = _Temp;
            return PxCore.PxVisionError.VisionNoError;
        }
        #endregion Calliper
        #region Private
        /// <summary>
        /// Apply filter
        /// </summary>
        /// <returns></returns>
        private PxCalliperSet[] _FilterFrames()
        {
            _Temp = MyVisionDirector.StandardFilter(_Temp);
            // The core calliper works on a clone, so nothing it does to its argument reaches the
            // image returned to the caller.
            Mat tmp = _Temp.Clone();
            PxCalliperSet[] _RetCal = CalliperCs.GetCalliper(tmp);
            return _RetCal;
        }
        #endregion Private

        #region server
        /// <summary>
        /// Method for communication whit client
        /// </summary>
        internal void Server()
        {
            // These are separate ifs on the same byte; a value matching none of the three sends no
            // reply at all.
            if (MyVisionDirector.MyPxEthServer.ReceiveMessage[5] == (byte)ComandoSetting.Read) _ReadPar();
            if (MyVisionDirector.MyPxEthServer.ReceiveMessage[5] == (byte)ComandoSetting.Write) _SetPar();
            if (MyVisionDirector.MyPxEthServer.ReceiveMessage[5] == (byte)ComandoSetting.Get) _Get();
        }

        /// <summary>
        /// Analize the message and send the information or the image of calliper
        /// </summary>
        private void _Get()
        {
            // Byte 6 decides whether an image follows the data reply and whether it is annotated.
            byte _Direction = MyVisionDirector.MyPxEthServer.ReceiveMessage[6];
            PxCalliperSet[] _Meas;
            Mat _Mat;
            PxCore.PxVisionError _Err = MyVisionDirector.MyCalliper.GetCalliper(out _Meas, out _Mat);
            if (_Err != PxCore.PxVisionError.VisionNoError)
            {
                // The error reply holds only the Error code; Send is called with 5, the same value
                // used for the other replies that have no payload.
                MyVisionDirector.MyPxEthServer.SendMessage[4] = (byte)PxCommand.MainCommand.Error;
                MyVisionDirector.MyPxEthServer.MyCommandManager.Send(5);
                if (MyVisionDirector.MyPxEthServer.CommandReceived != null) MyVisionDirector.MyPxEthServer.CommandReceived("Calliper Get Data Error");
                return;
            }
            // Code 10 marks success. BufferPointer is set to 5 so the Set calls write just after
            // the header, and its final value is the length passed to Send.
            MyVisionDirector.MyPxEthServer.SendMessage[4] = 10;
            MyVisionDirector.MyPxEthServer.BufferPointer = 5;
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)_Meas.Length);
            // The conversion factor follows the calliper count and is passed to SetIntD with the
            // scale 100000000.
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetIntD(MyVisionDirector.MyPxCamera.ConversionFactorMM, 100000000);
            // Each calliper record is one OK byte, then five ints: measure, base X, base Y,
            // opening X, opening Y. The int casts drop any fractional part, so 12.8 goes out as
            // 12.
            for (int i = 0; i < _Meas.Length; i++)
            {
                if (_Meas[i].GetOk) MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(1);
                else MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(0);
                MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)_Meas[i].Measure);

                MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)_Meas[i].BaseAcqPoint.X);
                MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)_Meas[i].BaseAcqPoint.Y);

                MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)_Meas[i].OpeningAcqPoint.X);
                MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)_Meas[i].OpeningAcqPoint.Y);
            }
            MyVisionDirector.MyPxEthServer.MyCommandManager.Send(MyVisionDirector.MyPxEthServer.BufferPointer);
            if (MyVisionDirector.MyPxEthServer.CommandReceived != null) MyVisionDirector.MyPxEthServer.CommandReceived("Calliper Get Data");
            // For visualization, every calliper is drawn; only those with GetOk also get red 30 by
            // 30 crosses, 2 pixels thick, at both acquired points.
            if (_Direction == (byte)DirectionImage.ForVisualization)
            {
                var _Image = _Mat.ToImage<Bgr, byte>(false);
                for (int i = 0; i < _Meas.Length; i++)
                {
                    MeasureDraw.DrawCalliper(_Image, _Meas[i], i, true,false);
                    if (_Meas[i].GetOk)
                    {
                        GenericDraw.DrawCross(ref _Image, _Meas[i].BaseAcqPoint.X, _Meas[i].BaseAcqPoint.Y, 30, 30, new Bgr(0, 0, 255), 2);
                        GenericDraw.DrawCross(ref _Image, _Meas[i].OpeningAcqPoint.X, _Meas[i].OpeningAcqPoint.Y, 30, 30, new Bgr(0, 0, 255), 2);
                    }
                }
                // _Mat now points to the annotated image, so the drawing is what gets sent below.
                _Mat = _Image.Mat;
            }
            // Any direction above WithoutVisualization sends an image. It is annotated only when
            // the direction equals ForVisualization.
            if (_Direction > (byte)DirectionImage.WithoutVisualization) MyVisionDirector.MyPxEthServer.MyCommandManager.PutImage(_Mat);
        }
        /// <summary>
        /// Set the calliper parameter
        /// </summary>
        private void _SetPar()
        {
            // Parsing starts at offset 6, since byte 5 holds the sub-command. Each Get call reads
            // from the current pointer.
            MyVisionDirector.MyPxEthServer.BufferPointer = 6;
            byte _Num = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
            // A count of zero leaves the stored set untouched. It still replies with code 10, but
            // raises the "Calliper Set Par Error" event.
            if (_Num == 0)
            {
                MyVisionDirector.MyPxEthServer.SendMessage[4] = 10;
                MyVisionDirector.MyPxEthServer.MyCommandManager.Send(5);
                if (MyVisionDirector.MyPxEthServer.CommandReceived != null) MyVisionDirector.MyPxEthServer.CommandReceived("Calliper Set Par Error");
                return;
            }
            // The list is rebuilt with new default entries only when the count changes. With the
            // same count, the existing objects are kept and only the fields read below are
            // overwritten.
            if (_Num != MyVisionDirector.MyPxCore.MyCalliper.CalliperSet.Count)
            {
                MyVisionDirector.MyPxCore.MyCalliper.CalliperSet = new List<PxCalliperSet>();
                for (int i = 0; i < _Num; i++) MyVisionDirector.MyPxCore.MyCalliper.CalliperSet.Add(new PxCalliperSet());
            }
            // Wire layout for each calliper: five ints (start X, start Y, end X, end Y, width),
            // then six bytes (inside flag, pixel noise, pressure high, pressure low, dark flag,
            // gray value). This is the same order _ReadPar writes, and any nonzero flag byte reads
            // as true.
            for (int i = 0; i < _Num; i++)
            {
                MyVisionDirector.MyPxCore.MyCalliper.CalliperSet[i].StartX = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
                MyVisionDirector.MyPxCore.MyCalliper.CalliperSet[i].StartY = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();

                MyVisionDirector.MyPxCore.MyCalliper.CalliperSet[i].EndX = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
                MyVisionDirector.MyPxCore.MyCalliper.CalliperSet[i].EndY = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();

                MyVisionDirector.MyPxCore.MyCalliper.CalliperSet[i].Width = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();

                byte _Par = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
                if (_Par == 0) MyVisionDirector.MyPxCore.MyCalliper.CalliperSet[i].Inside = false;
                else MyVisionDirector.MyPxCore.MyCalliper.CalliperSet[i].Inside = true;

                MyVisionDirector.MyPxCore.MyCalliper.CalliperSet[i].ProbePar.PixelNoise = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();

                MyVisionDirector.MyPxCore.MyCalliper.CalliperSet[i].PixelPressureHigh = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
                MyVisionDirector.MyPxCore.MyCalliper.CalliperSet[i].PixelPressureLow = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();

                _Par = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
                if (_Par == 0) MyVisionDirector.MyPxCore.MyCalliper.CalliperSet[i].ProbePar.Dark = false;
                else MyVisionDirector.MyPxCore.MyCalliper.CalliperSet[i].ProbePar.Dark = true;

                MyVisionDirector.MyPxCore.MyCalliper.CalliperSet[i].ProbePar.GrayValue = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
            }
            // The acknowledgement carries only the code 10, with no echo of the stored values.
            MyVisionDirector.MyPxEthServer.SendMessage[4] = 10;
            MyVisionDirector.MyPxEthServer.MyCommandManager.Send(5);
            if (MyVisionDirector.MyPxEthServer.CommandReceived != null) MyVisionDirector.MyPxEthServer.CommandReceived("Calliper Set Par");
        }

        /// <summary>
        /// Read the calliper parameter
        /// </summary>
        private void _ReadPar()
        {
            // The count is sent as a single byte and also bounds the loop below.
            byte _Num = (byte)CalliperNumber;
            MyVisionDirector.MyPxEthServer.SendMessage[4] = 10;
            MyVisionDirector.MyPxEthServer.BufferPointer = 5;
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(_Num);
            // With no callipers, the reply is just the zero count, and this branch raises no
            // CommandReceived event.
            if (_Num == 0)
            {
                MyVisionDirector.MyPxEthServer.MyCommandManager.Send(MyVisionDirector.MyPxEthServer.BufferPointer);
            }
            else
            {
                for (int i = 0; i < _Num; i++)
                {
                    // The record mirrors the layout that _SetPar parses, so a client can write
                    // back a read reply unchanged. The int and byte casts drop fractions and keep
                    // only the low bits.
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)MyVisionDirector.MyPxCore.MyCalliper.CalliperSet[i].StartX);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)MyVisionDirector.MyPxCore.MyCalliper.CalliperSet[i].StartY);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)MyVisionDirector.MyPxCore.MyCalliper.CalliperSet[i].EndX);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)MyVisionDirector.MyPxCore.MyCalliper.CalliperSet[i].EndY);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)MyVisionDirector.MyPxCore.MyCalliper.CalliperSet[i].Width);
                    if (!MyVisionDirector.MyPxCore.MyCalliper.CalliperSet[i].Inside) MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(0);
                    else MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(1);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyCalliper.CalliperSet[i].ProbePar.PixelNoise);

                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyCalliper.CalliperSet[i].PixelPressureHigh);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyCalliper.CalliperSet[i].PixelPressureLow);
                    if (!MyVisionDirector.MyPxCore.MyCalliper.CalliperSet[i].ProbePar.Dark) MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(0);
                    else MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(1);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(MyVisionDirector.MyPxCore.MyCalliper.CalliperSet[i].ProbePar.GrayValue);
                }
                MyVisionDirector.MyPxEthServer.MyCommandManager.Send(MyVisionDirector.MyPxEthServer.BufferPointer);
                if (MyVisionDirector.MyPxEthServer.CommandReceived != null) MyVisionDirector.MyPxEthServer.CommandReceived("Calliper Read Par");
            }
        }
        #endregion server
        #endregion Method
    }
}
