/*
 * Runs the CrossSection measurement on one frame and serves its remote commands over the
 * director's Ethernet server. GetCrossSection takes a caller image or a camera frame into the
 * shared _Temp field. _FilterFrames applies the standard filter and measures on a copy of the
 * result, and the filtered frame is handed back with one result per configured entry. Server
 * chooses _ReadPar, _SetPar or _Get from the mode byte; _SetPar and _ReadPar write and read, field
 * for field, the same settings list that the measurement uses.
 */
using Emgu.CV;
using Emgu.CV.Structure;
using ImageDraw;
using NorreVo;
using PxVisionDirector;
using System.Collections.Generic;
using static NorreVo.PxCore;

namespace PxMeasures
{
    /// <summary>
    /// Classe CrossSection per la gestione delle misurazioni CrossSection
    /// </summary>
    public class CrossSection
    {
        /// <summary>
        /// Frame being processed, shared between GetCrossSection and _FilterFrames. It is replaced
        /// by the filtered frame and kept until the next call.
        /// </summary>
        Mat _Temp;
        /// <summary>
        /// Director giving access to the core CrossSection object, the camera, the standard filter
        /// and the Ethernet server.
        /// </summary>
        private readonly PxDirector MyVisionDirector;

        /// <summary>
        /// Metodo costruttore della classe CrossSection
        /// </summary>
        /// <param name="_MyVisionDirector">Parametro VisionDirector</param>
        public CrossSection(PxDirector _MyVisionDirector)
        {
            MyVisionDirector = _MyVisionDirector;
        }

        /// <summary>
        /// Istanza della classe PxCrossSection
        /// </summary>
        internal PxCrossSection CrossSectionCs => MyVisionDirector.MyPxCore.MyCrossSection;

        /// <summary>
        /// Numero di misurazioni CrossSection settate
        /// </summary>
        public int CrossSectionNumber => CrossSectionCs.CrossSectionSet.Count;

        /// <summary>
        /// Lista di misurazioni CrossSection settate
        /// </summary>
        public List<PxCrossSectionSet> GetCrossSectionSetted => CrossSectionCs.CrossSectionSet;

        /// <summary>
        /// Ritorna valore della misurazione CrossSection setttata detta
        /// </summary>
        /// <param name="CrossSectionIndex">Indice misurazione CrossSection</param>
        /// <returns>Elemento della lista CrossSectionSet</returns>
        public PxCrossSectionSet ReadCrossSectionSetting(int CrossSectionIndex)
        {
            // Indexes outside 0 to count-1 give null; e.g. with two entries, index 2 returns null.
            if ((CrossSectionIndex < 0) || (CrossSectionIndex >= CrossSectionNumber))
                return null;
            return GetCrossSectionSetted[CrossSectionIndex];
        }



        /// <summary>
        /// Funzione utilizzata per il sampling delle immagini video ed applicazione delle funzioni impostate 
        /// utilizza l'ultima ready disponibile
        /// </summary>
        /// <param name="CrossSectionMeasures">variabile dove vengono trasferiti i valori delle misurazioni</param>
        /// <param name="Image">Immagine usata per ritornare anche le immagini con disegni</param>
        /// <returns>Codice di errore PxVisionError</returns>
        public PxVisionError GetCrossSection(out PxCrossSectionSet[] CrossSectionMeasures, out Mat Image)
        {
            // Passing null makes the full overload take a frame from the camera.
            return GetCrossSection(null, out CrossSectionMeasures, out Image);
        }

        /// <summary>
        /// Funzione utilizzata per il sampling delle immagini video ed applicazione delle funzioni impostate 
        /// utilizza l'ultima ready disponibile
        /// </summary>
        /// <param name="InputImage">Immagine su cui fare la misurazione</param>
        /// <param name="CrossSectionMeasures">variabile dove vengono trasferiti i valori delle misurazioni</param>
        /// <param name="Image">Immagine usata per ritornare anche le immagini con disegni</param>
        /// <returns>Codice di errore PxVisionError</returns>
        public PxVisionError GetCrossSection(Mat InputImage, out PxCrossSectionSet[] CrossSectionMeasures, out Mat Image)
        {
            PxVisionError Error;
            CrossSectionMeasures = null;
            Image = null;
            if (InputImage == null)
            {
                // A camera error is returned as is, and a successful call with no frame becomes
                // ErrorWrongImage; in both cases the outputs stay null.
                Error = MyVisionDirector.MyPxCamera.GetFrames(out _Temp);
                if (Error != PxVisionError.VisionNoError)
                    return Error;
                if (_Temp == null)
                    return PxVisionError.ErrorWrongImage;
            }
            else
            {
                _Temp = InputImage;
            }

            CrossSectionMeasures = _FilterFrames();
            // The returned image is the filtered frame, untouched by anything the measurement did
            // to its copy.
            Image = _Temp;
            return PxVisionError.VisionNoError;
        }


        /// <summary>
        /// Applica il filtro delle misurazioni CrossSection
        /// </summary>
        /// <returns>Array dei risultati delle misurazioni</returns>
        private PxCrossSectionSet[] _FilterFrames()
        {
            _Temp = MyVisionDirector.StandardFilter(_Temp);
            // The measurement gets a deep copy, so changes it makes to its input cannot reach
            // _Temp or the image returned to the caller.
            Mat Mat = _Temp.Clone();
            PxCrossSectionSet[] Measures = CrossSectionCs.GetCrossSection(Mat);

            return Measures;
        }



        /// <summary>
        /// Dispatches on the mode byte at offset 5 through three independent checks; a mode
        /// matching none of them gets no reply.
        /// </summary>
        internal void Server()
        {
            if (MyVisionDirector.MyPxEthServer.ReceiveMessage[5] == (byte)PxCommand.ParameterMode.ReadParameter)
                _ReadPar();
            if (MyVisionDirector.MyPxEthServer.ReceiveMessage[5] == (byte)PxCommand.ParameterMode.SetParameter)
                _SetPar();
            if (MyVisionDirector.MyPxEthServer.ReceiveMessage[5] == (byte)PxCommand.ParameterMode.GetData)
                _Get();

        }

        private void _Get()   //Misura
        {
            // Offset 6 chooses whether an image follows the data and whether it is annotated.
            byte ShowImage = MyVisionDirector.MyPxEthServer.ReceiveMessage[6];
            Mat _Image;
            PxVisionError _Error = MyVisionDirector.MyCrossSection.GetCrossSection(out PxCrossSectionSet[] CrossSection, out _Image);
            // A camera failure, or a null result array, sends only the 5-byte header with the
            // Error command.
            if (_Error != PxVisionError.VisionNoError || CrossSection == null)
            {
                MyVisionDirector.MyPxEthServer.SendMessage[4] = (byte)PxCommand.MainCommand.Error;
                MyVisionDirector.MyPxEthServer.MyCommandManager.Send(5);
                MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Cross Section Get Data Error");
                return;
            }
            MyVisionDirector.MyPxEthServer.SendMessage[4] = 7; //Cross Section Get Data
            // The payload starts at offset 5: a count byte, the conversion factor with scale
            // 100000000, then for each result an ok byte and five ints (Measure, base intersection
            // X and Y, opening intersection X and Y).
            MyVisionDirector.MyPxEthServer.BufferPointer = 5;
            // A count over 255 wraps in this byte, e.g. 256 becomes 0, while the loop still writes
            // every result.
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)CrossSection.Length);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetIntD(MyVisionDirector.MyPxCamera.ConversionFactorMM,100000000);
            for (int i = 0; i < CrossSection.Length; i++)
            {
                if (CrossSection[i].GetOk)
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(1);
                else
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(0);
                MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)CrossSection[i].Measure);
                MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)CrossSection[i].BaseIntersectionPoint.X);
                MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)CrossSection[i].BaseIntersectionPoint.Y);
                MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)CrossSection[i].OpeningIntersectionPoint.X);
                MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)CrossSection[i].OpeningIntersectionPoint.Y);
            }
            // The numeric reply is sent before any drawing or image transfer.
            MyVisionDirector.MyPxEthServer.MyCommandManager.Send(MyVisionDirector.MyPxEthServer.BufferPointer);
            MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Cross Section Get Data");
            if (ShowImage == (byte)PxCore.TypeShowImage.ShowModified) //Disegna immagine
            {
                Image<Bgr, byte> lm = _Image.ToImage<Bgr, byte>();
                for (int i = 0; i < CrossSection.Length; i++)
                {
                    // Every section is drawn with its index. Only successful ones also get red
                    // crosses, drawn with GenericDraw, at the base and opening intersection
                    // points.
                    MeasureDraw.DrawCrossSection(lm, CrossSection[i], i, true, false);
                    if (CrossSection[i].GetOk)
                    {
                        GenericDraw.DrawCross(ref lm, CrossSection[i].BaseIntersectionPoint.X, CrossSection[i].BaseIntersectionPoint.Y, 30, 30, new Bgr(0, 0, 255), 2);
                        GenericDraw.DrawCross(ref lm, CrossSection[i].OpeningIntersectionPoint.X, CrossSection[i].OpeningIntersectionPoint.Y, 30, 30, new Bgr(0, 0, 255), 2);
                    }
                }
                // The annotated copy replaces _Image so that PutImage sends it.
                _Image = lm.Mat;
            }
            // Any mode above WithoutVisualization sends the image, which is annotated only for
            // ShowModified.
            if (ShowImage > (byte)DirectionImage.WithoutVisualization)
                MyVisionDirector.MyPxEthServer.MyCommandManager.PutImage(_Image);
        }

        private void _SetPar()   //Set parameter
        {
            // Reading starts at offset 6, after the mode byte; the first byte read is the entry
            // count.
            MyVisionDirector.MyPxEthServer.BufferPointer = 6;
            byte param = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
            // Zero entries leave the settings untouched, and the reply is the 5-byte header with
            // the Error command.
            if (param == 0)
            {
                MyVisionDirector.MyPxEthServer.SendMessage[4] = (byte)PxCommand.MainCommand.Error;
                MyVisionDirector.MyPxEthServer.MyCommandManager.Send(5);
                MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Cross Section Set Par Error");
                return;
            }
            // A new count rebuilds the list with default entries. An equal count overwrites the
            // existing entries in place, keeping any fields the message does not carry.
            if (param != MyVisionDirector.MyPxCore.MyCrossSection.CrossSectionSet.Count)
            {
                MyVisionDirector.MyPxCore.MyCrossSection.CrossSectionSet = new List<PxCrossSectionSet>();
                for (int i = 0; i < param; i++)
                    MyVisionDirector.MyPxCore.MyCrossSection.CrossSectionSet.Add(new PxCrossSectionSet());
            }

            // Each entry carries StartX, StartY, EndX and EndY as ints, then six bytes: Inside,
            // PixelNoise, PixelPressureHigh, PixelPressureLow, Dark and GrayValue. _ReadPar writes
            // the same order, and the two must stay in step.
            for (int i = 0; i < param; i++)
            {
                MyVisionDirector.MyPxCore.MyCrossSection.CrossSectionSet[i].StartX = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
                MyVisionDirector.MyPxCore.MyCrossSection.CrossSectionSet[i].StartY = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
                MyVisionDirector.MyPxCore.MyCrossSection.CrossSectionSet[i].EndX = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
                MyVisionDirector.MyPxCore.MyCrossSection.CrossSectionSet[i].EndY = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();

                // Any nonzero byte means true; e.g. 5 sets Inside, which is read back as 1.
                byte bet = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
                if (bet == 0) MyVisionDirector.MyPxCore.MyCrossSection.CrossSectionSet[i].Inside = false;
                else MyVisionDirector.MyPxCore.MyCrossSection.CrossSectionSet[i].Inside = true;

                MyVisionDirector.MyPxCore.MyCrossSection.CrossSectionSet[i].ProbePar.PixelNoise = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
                MyVisionDirector.MyPxCore.MyCrossSection.CrossSectionSet[i].PixelPressureHigh = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
                MyVisionDirector.MyPxCore.MyCrossSection.CrossSectionSet[i].PixelPressureLow = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();

                bet = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
                if (bet == 0) MyVisionDirector.MyPxCore.MyCrossSection.CrossSectionSet[i].ProbePar.Dark = false;
                else MyVisionDirector.MyPxCore.MyCrossSection.CrossSectionSet[i].ProbePar.Dark = true;

                MyVisionDirector.MyPxCore.MyCrossSection.CrossSectionSet[i].ProbePar.GrayValue = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();

            }


            // The acknowledgement is the 5-byte header carrying command 7 and no payload.
            MyVisionDirector.MyPxEthServer.SendMessage[4] = 7;
            MyVisionDirector.MyPxEthServer.MyCommandManager.Send(5);
            MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Cross Section Set Par");
        }

        private void _ReadPar()   //Read parameter
        {
            // The count is cast to byte, so 256 entries would become 0 and be reported as an empty
            // list.
            byte n = (byte)MyVisionDirector.MyCrossSection.CrossSectionNumber;
            MyVisionDirector.MyPxEthServer.SendMessage[4] = 7;
            MyVisionDirector.MyPxEthServer.BufferPointer = 5;
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(n);
            // An empty list sends only the count byte and raises no notification.
            if (n == 0)
            {
                MyVisionDirector.MyPxEthServer.MyCommandManager.Send(MyVisionDirector.MyPxEthServer.BufferPointer);
            }
            else
            {
                for (int i = 0; i < n; i++)
                {
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)MyVisionDirector.MyPxCore.MyCrossSection.CrossSectionSet[i].StartX);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)MyVisionDirector.MyPxCore.MyCrossSection.CrossSectionSet[i].StartY);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)MyVisionDirector.MyPxCore.MyCrossSection.CrossSectionSet[i].EndX);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)MyVisionDirector.MyPxCore.MyCrossSection.CrossSectionSet[i].EndY);

                    // Booleans are sent as 0 or 1, matching the nonzero test in _SetPar.
                    if (MyVisionDirector.MyPxCore.MyCrossSection.CrossSectionSet[i].Inside == false)
                        MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(0);
                    else
                        MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(1);

                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyCrossSection.CrossSectionSet[i].ProbePar.PixelNoise);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyCrossSection.CrossSectionSet[i].PixelPressureHigh);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyCrossSection.CrossSectionSet[i].PixelPressureLow);

                    if (MyVisionDirector.MyPxCore.MyCrossSection.CrossSectionSet[i].ProbePar.Dark == false)
                        MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(0);
                    else
                        MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(1);

                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(MyVisionDirector.MyPxCore.MyCrossSection.CrossSectionSet[i].ProbePar.GrayValue);
                }
                // The reply length is BufferPointer as it stands after all entries are written.
                MyVisionDirector.MyPxEthServer.MyCommandManager.Send(MyVisionDirector.MyPxEthServer.BufferPointer);
                MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Cross Section Read Par");
            }
        }



    }
}
