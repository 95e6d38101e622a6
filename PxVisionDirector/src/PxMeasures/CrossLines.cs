/*
 * Runs the CrossLines measurement on one frame and serves its remote commands. GetCrossLines takes
 * either a caller image or a camera frame and keeps it in the shared _Temp field. _FilterFrames
 * passes that frame through the director's standard filter and then the core CrossLines routine,
 * returning one result per configured entry along with the processed frame. Server dispatches an
 * incoming message on its mode byte to _ReadPar, _SetPar or _Get, which read and write the
 * director's Ethernet server buffers. The settings list that _SetPar fills is the same list that
 * CrossLinesNumber and the measurement use.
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
    /// Classe CrossLines per la gestione delle misurazioni CrossLines
    /// </summary>
    public class CrossLines
    {
        /// <summary>
        /// Frame being processed. GetCrossLines sets it from the input or the camera, and
        /// _FilterFrames then replaces it with the filtered frame, so GetCrossLines must assign it
        /// before _FilterFrames runs; it keeps the last frame between calls.
        /// </summary>
        Mat _Temp;
        /// <summary>
        /// Director giving access to the core measurement objects, the camera, the standard filter
        /// and the Ethernet server; it is fixed at construction.
        /// </summary>
        private readonly PxDirector MyVisionDirector;

        /// <summary>
        /// Metodo costruttore della classe CrossLines
        /// </summary>
        /// <param name="_MyVisionDirector">Parametro VisionDirector</param>
        public CrossLines(PxDirector _MyVisionDirector)
        {
            MyVisionDirector = _MyVisionDirector;
        }

        /// <summary>
        /// Istanza della classe PxCrossLines
        /// </summary>
        internal PxCrossLines CrossLinesCs => MyVisionDirector.MyPxCore.MyPxCrossLines;

        /// <summary>
        /// Numero di misurazioni CrossLines settate
        /// </summary>
        public int CrossLinesNumber => CrossLinesCs.CrossLinesSet.Count;

        /// <summary>
        /// Lista di misurazioni CrossLines settate
        /// </summary>
        public List<PxCrossLinesSet> GetCrossLinesSetted => CrossLinesCs.CrossLinesSet;

        /// <summary>
        /// Ritorna valore della misurazione CrossLines setttata detta
        /// </summary>
        /// <param name="CrossLinesIndex">Indice misurazione CrossLines</param>
        /// <returns>Elemento della lista CrossLinesSet</returns>
        public PxCrossLinesSet ReadCrossLinesSetting(int CrossLinesIndex)
        {
            // Out-of-range indexes give null instead of throwing: with three entries, index 3 or
            // -1 returns null and index 2 returns the last entry.
            if ((CrossLinesIndex < 0) || (CrossLinesIndex >= CrossLinesNumber))
                return null;
            return GetCrossLinesSetted[CrossLinesIndex];
        }



        /// <summary>
        /// Funzione utilizzata per il sampling delle immagini video ed applicazione delle funzioni impostate 
        /// utilizza l'ultima ready disponibile
        /// </summary>
        /// <param name="CrossLinesMeasures">variabile dove vengono trasferiti i valori delle misurazioni</param>
        /// <param name="Image">Immagine usata per ritornare anche le immagini con disegni</param>
        /// <returns>Codice di errore PxVisionError</returns>
        public PxVisionError GetCrossLines(out PxCrossLinesSet[] CrossLinesMeasures, out Mat Image)
        {
            // A null image tells the full overload to grab a frame from the camera.
            return GetCrossLines(null, out CrossLinesMeasures, out Image);
        }

        /// <summary>
        /// Funzione utilizzata per il sampling delle immagini video ed applicazione delle funzioni impostate 
        /// utilizza l'ultima ready disponibile
        /// </summary>
        /// <param name="InputImage">Immagine su cui fare misurazione</param>
        /// <param name="CrossLinesMeasures">variabile dove vengono trasferiti i valori delle misurazioni</param>
        /// <param name="Image">Immagine usata per ritornare anche le immagini con disegni</param>
        /// <returns>Codice di errore PxVisionError</returns>
        public PxVisionError GetCrossLines(Mat InputImage, out PxCrossLinesSet[] CrossLinesMeasures, out Mat Image)
        {
            PxVisionError Error;
            // Both outputs are cleared first, so every early return leaves them null.
            CrossLinesMeasures = null;
            Image = null;
            if (InputImage == null)
            {
                // On the camera path, a camera error code is passed back unchanged, and a success
                // that yields no frame is reported as ErrorWrongImage.
                Error = MyVisionDirector.MyPxCamera.GetFrames(out _Temp);
                if (Error != PxVisionError.VisionNoError)
                    return Error;
                if (_Temp == null)
                    return PxVisionError.ErrorWrongImage;
            }
            else
            {
                // The caller's image is used directly; the filter step then replaces _Temp with
                // its own result.
                _Temp = InputImage;
            }

            // Results come from _FilterFrames, which also leaves the processed frame in _Temp.
            CrossLinesMeasures = _FilterFrames();
            // Image is _Temp after filtering and measurement, not the raw input, so any drawing
            // done later lands on the processed frame.
            Image = _Temp;
            return PxVisionError.VisionNoError;
        }


        /// <summary>
        /// Applica il filtro delle misurazioni CrossLines
        /// </summary>
        /// <returns>Array dei risultati delle misurazioni</returns>
        private PxCrossLinesSet[] _FilterFrames()
        {
            // Filtering comes before measuring so that the core routine works on the filtered
            // frame; from here on _Temp refers to the filter's output.
            _Temp = MyVisionDirector.StandardFilter(_Temp);

            // _Temp is passed by ref, so the core routine may replace it, and whatever it leaves
            // there is what GetCrossLines returns as Image.
            PxCrossLinesSet[] _CrossLines = CrossLinesCs.GetCrossLines(ref _Temp);

            return _CrossLines;
        }

        /// <summary>
        /// Dispatches on the mode byte at offset 5 of the received message. The three checks are
        /// independent, and a mode matching none of them sends no reply.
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
            // Offset 6 selects how the image is returned; it is read before measuring starts.
            byte ShowImage = MyVisionDirector.MyPxEthServer.ReceiveMessage[6];
            PxVisionError _Error;
            PxCrossLinesSet[] CrossLines;
            Mat _Image;
            // Measures through the director's CrossLines instance, which takes a new camera frame
            // because no image is passed.
            _Error = MyVisionDirector.MyCrossLines.GetCrossLines(out CrossLines, out _Image);
            // On failure, or when there are no results, only the 5-byte header with the Error
            // command is sent and the image step is skipped.
            if (_Error != PxVisionError.VisionNoError || CrossLines == null)
            {
                MyVisionDirector.MyPxEthServer.SendMessage[4] = (byte)PxCommand.MainCommand.Error;
                MyVisionDirector.MyPxEthServer.MyCommandManager.Send(5);
                MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Cross Lines Get Data Error");
                return;
            }
            MyVisionDirector.MyPxEthServer.SendMessage[4] = 24; //Cross Lines Get Data
            // The payload starts at offset 5, after the header. It holds one count byte, the
            // conversion factor with scale 100000000, then for each result an ok byte (1 or 0),
            // the cross point X and Y as ints, and the two line angles with scale 10.
            MyVisionDirector.MyPxEthServer.BufferPointer = 5;
            // The count is cast to byte, so more than 255 results would wrap, e.g. 256 becomes 0,
            // while the loop below still writes every result.
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)CrossLines.Length);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetIntD(MyVisionDirector.MyPxCamera.ConversionFactorMM,100000000);
            for (int i = 0; i < CrossLines.Length; i++)
            {
                if (CrossLines[i].GetOk)
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(1);
                else
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(0);
                MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)CrossLines[i].CrossPointX);
                MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)CrossLines[i].CrossPointY);
                MyVisionDirector.MyPxEthServer.MyCommandManager.SetIntD(CrossLines[i].AngleDrgLine1,10);
                MyVisionDirector.MyPxEthServer.MyCommandManager.SetIntD(CrossLines[i].AngleDrgLine2,10);
            }
            // Sends as many bytes as BufferPointer holds after the writes above.
            MyVisionDirector.MyPxEthServer.MyCommandManager.Send(MyVisionDirector.MyPxEthServer.BufferPointer);
            MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Cross Lines Get Data");
            // The data reply has already gone out. Drawing happens only for ShowModified, and each
            // result is drawn with its index on a Bgr copy of the frame.
            if (ShowImage == (byte)PxCore.TypeShowImage.ShowModified) //Disegna immagine
            {
                Image<Bgr, byte> lm = _Image.ToImage<Bgr, byte>();
                for (int i = 0; i < CrossLines.Length; i++)
                {
                    MeasureDraw.DrawCrossLines(lm, CrossLines[i],i, true, false);
                }
                // The drawn copy replaces _Image so that PutImage sends the annotated frame.
                _Image = lm.Mat;
            }
            // Any mode above WithoutVisualization sends an image, either the annotated one or the
            // processed frame unchanged.
            if(ShowImage>(byte)DirectionImage.WithoutVisualization)
                MyVisionDirector.MyPxEthServer.MyCommandManager.PutImage(_Image);            
        }

        private void _SetPar()   //Set parameter
        {
            // Reading starts at offset 6, right after the mode byte that Server checked; the first
            // byte read is the entry count.
            MyVisionDirector.MyPxEthServer.BufferPointer = 6;
            byte param = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
            // A count of zero leaves the settings untouched, replies with command 24 and the
            // 5-byte header, and raises the Set Par Error notification.
            if (param == 0)
            {
                MyVisionDirector.MyPxEthServer.SendMessage[4] = 24;
                MyVisionDirector.MyPxEthServer.MyCommandManager.Send(5);
                MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Cross Lines Set Par Error");
                return;
            }
            // The list is rebuilt with fresh default entries only when the count changes. When the
            // count matches, existing entries are overwritten in place, so any settings not
            // carried in the message keep their old values.
            if (param != MyVisionDirector.MyPxCore.MyPxCrossLines.CrossLinesSet.Count)
            {
                MyVisionDirector.MyPxCore.MyPxCrossLines.CrossLinesSet = new List<PxCrossLinesSet>();
                for (int i = 0; i < param; i++)
                    MyVisionDirector.MyPxCore.MyPxCrossLines.CrossLinesSet.Add(new PxCrossLinesSet());
            }

            // Each entry carries nine ints, CenterX through CrossLinesAngle, then twelve bytes.
            // There are no field tags, so this order must match _ReadPar and the client exactly.
            for (int i = 0; i < param; i++)
            {
                MyVisionDirector.MyPxCore.MyPxCrossLines.CrossLinesSet[i].CenterX = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
                MyVisionDirector.MyPxCore.MyPxCrossLines.CrossLinesSet[i].CenterY = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
                MyVisionDirector.MyPxCore.MyPxCrossLines.CrossLinesSet[i].Width = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
                MyVisionDirector.MyPxCore.MyPxCrossLines.CrossLinesSet[i].Height = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
                MyVisionDirector.MyPxCore.MyPxCrossLines.CrossLinesSet[i].MinAreaClean = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
                MyVisionDirector.MyPxCore.MyPxCrossLines.CrossLinesSet[i].LineDefinition = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
                MyVisionDirector.MyPxCore.MyPxCrossLines.CrossLinesSet[i].GripStep = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
                MyVisionDirector.MyPxCore.MyPxCrossLines.CrossLinesSet[i].LineNearCrossPoint = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();

                MyVisionDirector.MyPxCore.MyPxCrossLines.CrossLinesSet[i].CrossLinesAngle = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
                MyVisionDirector.MyPxCore.MyPxCrossLines.CrossLinesSet[i].LineAngleTolerance = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
                MyVisionDirector.MyPxCore.MyPxCrossLines.CrossLinesSet[i].LineDuplicateCrossPointTolerance = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
                MyVisionDirector.MyPxCore.MyPxCrossLines.CrossLinesSet[i].LineCrossPointDistanceTolerance = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
                MyVisionDirector.MyPxCore.MyPxCrossLines.CrossLinesSet[i].Step = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();

                // Flags are bytes where any nonzero value means true; e.g. 2 gives true and is
                // read back as 1.
                byte bet = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
                if (bet == 0) MyVisionDirector.MyPxCore.MyPxCrossLines.CrossLinesSet[i].EnableLine1 = false;
                else MyVisionDirector.MyPxCore.MyPxCrossLines.CrossLinesSet[i].EnableLine1 = true;

                bet = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
                if (bet == 0) MyVisionDirector.MyPxCore.MyPxCrossLines.CrossLinesSet[i].EnableLine2 = false;
                else MyVisionDirector.MyPxCore.MyPxCrossLines.CrossLinesSet[i].EnableLine2 = true;

                MyVisionDirector.MyPxCore.MyPxCrossLines.CrossLinesSet[i].Noise = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
                MyVisionDirector.MyPxCore.MyPxCrossLines.CrossLinesSet[i].ProbeStep = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
                MyVisionDirector.MyPxCore.MyPxCrossLines.CrossLinesSet[i].ProbeAngleTolerance = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
                MyVisionDirector.MyPxCore.MyPxCrossLines.CrossLinesSet[i].ModeSearch = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();

                bet = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
                if (bet == 0) MyVisionDirector.MyPxCore.MyPxCrossLines.CrossLinesSet[i].Dark = false;
                else MyVisionDirector.MyPxCore.MyPxCrossLines.CrossLinesSet[i].Dark = true;

                MyVisionDirector.MyPxCore.MyPxCrossLines.CrossLinesSet[i].GrayValue = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();

            }


            // The acknowledgement is the 5-byte header with command 24 and no payload.
            MyVisionDirector.MyPxEthServer.SendMessage[4] = 24;
            MyVisionDirector.MyPxEthServer.MyCommandManager.Send(5);
            MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Cross Lines Set Par");
        }

        private void _ReadPar()   //Read parameter
        {
            // The count is cast to byte, so 300 entries would become 44 and only the first 44
            // would be written.
            byte n = (byte)MyVisionDirector.MyCrossLines.CrossLinesNumber;
            MyVisionDirector.MyPxEthServer.SendMessage[4] = 24;
            // The layout matches what _SetPar reads after its mode byte: a count byte at offset 5,
            // then each entry's nine ints and twelve bytes.
            MyVisionDirector.MyPxEthServer.BufferPointer = 5;
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(n);
            // With no entries only the count byte is sent, and no CommandReceived notification is
            // raised.
            if (n == 0)
            {
                MyVisionDirector.MyPxEthServer.MyCommandManager.Send(MyVisionDirector.MyPxEthServer.BufferPointer);
            }
            else
            {
                for (int i = 0; i < n; i++)
                {
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)MyVisionDirector.MyPxCore.MyPxCrossLines.CrossLinesSet[i].CenterX);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)MyVisionDirector.MyPxCore.MyPxCrossLines.CrossLinesSet[i].CenterY);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)MyVisionDirector.MyPxCore.MyPxCrossLines.CrossLinesSet[i].Width);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)MyVisionDirector.MyPxCore.MyPxCrossLines.CrossLinesSet[i].Height);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxCrossLines.CrossLinesSet[i].MinAreaClean);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxCrossLines.CrossLinesSet[i].LineDefinition);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxCrossLines.CrossLinesSet[i].GripStep);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxCrossLines.CrossLinesSet[i].LineNearCrossPoint);

                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)MyVisionDirector.MyPxCore.MyPxCrossLines.CrossLinesSet[i].CrossLinesAngle);

                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyPxCrossLines.CrossLinesSet[i].LineAngleTolerance);

                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyPxCrossLines.CrossLinesSet[i].LineDuplicateCrossPointTolerance);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyPxCrossLines.CrossLinesSet[i].LineCrossPointDistanceTolerance);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyPxCrossLines.CrossLinesSet[i].Step);

                    // Booleans are sent as 0 or 1, matching the nonzero test used in _SetPar.
                    if (MyVisionDirector.MyPxCore.MyPxCrossLines.CrossLinesSet[i].EnableLine1 == false)
                        MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(0);
                    else
                        MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(1);

                    if (MyVisionDirector.MyPxCore.MyPxCrossLines.CrossLinesSet[i].EnableLine2 == false)
                        MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(0);
                    else
                        MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(1);

                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(MyVisionDirector.MyPxCore.MyPxCrossLines.CrossLinesSet[i].Noise);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(MyVisionDirector.MyPxCore.MyPxCrossLines.CrossLinesSet[i].ProbeStep);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(MyVisionDirector.MyPxCore.MyPxCrossLines.CrossLinesSet[i].ProbeAngleTolerance);
                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(MyVisionDirector.MyPxCore.MyPxCrossLines.CrossLinesSet[i].ModeSearch);

                    if (MyVisionDirector.MyPxCore.MyPxCrossLines.CrossLinesSet[i].Dark == false)
                        MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(0);
                    else
                        MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(1);

                    MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(MyVisionDirector.MyPxCore.MyPxCrossLines.CrossLinesSet[i].GrayValue);
                }
                MyVisionDirector.MyPxEthServer.MyCommandManager.Send(MyVisionDirector.MyPxEthServer.BufferPointer);
                // The notification is raised only after the reply has been handed to Send.
                MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Cross Lines Read Par");
            }
        }

    }
}
