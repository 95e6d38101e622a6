/*
 * Reads text from an image with Emgu CV's Tesseract wrapper and checks the result against a
 * confidence threshold. LoadConfig restores the region, border, engine mode, threshold and
 * language, then creates the Tesseract engine, which depends on those settings; GetConfig writes
 * the same elements back. GetOcr runs recognition, averages the per-word confidences from the TSV
 * output, and keeps the text only when that average reaches ScoreOk. Setting InitOcr to true makes
 * the next GetOcr rebuild the engine before reading.
 */
using Emgu.CV;
using Emgu.CV.OCR;
using Emgu.CV.Util;
using PxVisionUtility;
using System;
using System.Drawing;
using System.Xml;
using static NorreVo.PxCore;

namespace NorreVo
{
    /// <summary>
    /// Component for the reading of OCR and text codes within an image
    /// </summary>
    public class PxOcrReader : CfgI
    {
        /// <summary>
        /// Engine built by _InitOcr. GetOcr uses it, so it must first be created by LoadConfig or
        /// through the InitOcr flag.
        /// </summary>
        private Tesseract _MyOcrReader;
        private Rectangle _CameraRegion;
        private readonly PxCore MyPxCore;
        private int _ScoreOk;
        /// <summary>
        /// When true, the next GetOcr recreates the engine with the current Language and
        /// EngineMode, then clears the flag.
        /// </summary>
        public bool InitOcr = false;
        public PxOcrReader(PxCore _MyPxCore)
        {
            MyPxCore = _MyPxCore;
            SetDefault();
            MyPxCore.TypesAcq.Add(this);
        }
        public string Language { get; set; }
        public OcrEngineMode EngineMode { get; set; }
        public PxBorder Border { get; set; }
        /// <summary>
        /// region del la camara
        /// </summary>      
        public Rectangle CameraRegion
        {
            get
            {
                // The stored rectangle is resolved through PxGeneral.GetRegion against the
                // camera's current frame width and height, so the value read can change with the
                // camera's frame size.
                return PxGeneral.GetRegion(_CameraRegion, (int)MyPxCore.MyPxCamera.CurrentFrameWidth, (int)MyPxCore.MyPxCamera.CurrentFrameHeight);
            }
            set
            {
                _CameraRegion = PxGeneral.SetRegion(value);
            }
        }
        /// <summary>
        /// Score Ok Ocr result
        /// </summary>      
        public int ScoreOk
        {
            get
            {
                return _ScoreOk;
            }
            set
            {

                // Kept within 0–100 to match the percentage scale of the averaged confidence.
                _ScoreOk = PxGeneral.LimitValue(value, 0, 100);

            }
        }


        /// <summary>
        /// Inicializar el objeto reader _MyOcrReader
        /// </summary>
        private bool _InitOcr()
        {
            try
            {
                // Trained data is looked up in an OcrTessData folder under the process's current
                // working directory. Any exception, such as one from a missing language file,
                // yields false.
                _MyOcrReader = new Tesseract(Environment.CurrentDirectory + @"\OcrTessData", Language, EngineMode, null, true);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Carga la configuracion tipo OcrReader desde un nodo XML
        /// </summary>
        public PxVisionError LoadConfig(XmlNode _All)
        {
            XmlNode OcrReader = _All.SelectSingleNode("OcrReader");

            // An absent OcrReader node is not an error; the values from SetDefault stay in place.
            if (OcrReader == null)
                return PxVisionError.VisionNoError;
            if (!PxGeneral.LoadRegion(OcrReader, out Rectangle _Region))
                return PxVisionError.CfgLoadError;
            CameraRegion = _Region;

            if (!MyPxCore.LoadBorder(OcrReader, out PxBorder _Border))
                return PxVisionError.CfgLoadError;
            Border = _Border;
            EngineMode = (OcrEngineMode)PxGeneral.GetElementI(OcrReader, "EngineMode");
            ScoreOk = PxGeneral.GetElementI(OcrReader, "ScoreOk");
            Language = PxGeneral.GetElementS(OcrReader, "Language");
            // The engine is created last because it needs the Language and EngineMode read above.
            if (!_InitOcr())
                return PxVisionError.CfgLoadError;
            return PxVisionError.VisionNoError;
        }

        /// <summary>
        /// Genera la configuracion XML tipo OcrReader
        /// </summary>
        public XmlElement GetConfig(XmlDocument _Doc)
        {
            XmlElement OcrEle = _Doc.CreateElement("OcrReader");
            OcrEle.AppendChild(PxGeneral.GetCfgRegion(_Doc, CameraRegion));
            OcrEle.AppendChild(MyPxCore.GetCfgBorder(_Doc, Border));
            PxGeneral.CreateElement(_Doc, OcrEle, "EngineMode", (int)EngineMode);
            PxGeneral.CreateElement(_Doc, OcrEle, "ScoreOk", ScoreOk);
            PxGeneral.CreateElement(_Doc, OcrEle, "Language", Language);
            return OcrEle;
        }
        /// <summary>
        /// Realiza la lectura Ocr de una imagen.
        /// </summary>
        public PxOcrResult GetOcr(Mat Source)
        {
            PxOcrResult _PxOcrResult = new PxOcrResult();
            try
            {

                if (InitOcr)
                {
                    // A failed rebuild returns null and leaves InitOcr true, so the next call
                    // tries again.
                    if (!_InitOcr()) return null;
                    InitOcr = false;
                }
                _MyOcrReader.SetImage(Source);
                _MyOcrReader.Recognize();
                _PxOcrResult.BoundingBox = _GetBoundingBox(_MyOcrReader.GetCharacters());
                _PxOcrResult.ResultOcr = _MyOcrReader.GetUTF8Text();
                // GetTSVText(0) returns Tesseract's tab-separated output, where column index 10 is
                // the confidence. Rows above word level carry -1 there and are skipped.
                string strResult = _MyOcrReader.GetTSVText(0);
                string[] Old = strResult.Split('\n');
                int NroValid = 0;
                double TotalAcurracy = 0;
                for (int i = 0; i < Old.Length; i++)
                {
                    string[] SubString = Old[i].Split('\t');
                    // Rows that cannot be parsed, such as a trailing empty line, are ignored by
                    // the empty catch.
                    try
                    {
                        int Score = int.Parse(SubString[10]);
                        if (Score == -1) continue;
                        TotalAcurracy += Score;
                        NroValid++;
                    }
                    catch { }
                }
                // Average confidence, rounded with ties to even: scores 90 and 89 average 89.5,
                // which becomes 90. With no valid rows the division is 0/0, and Convert.ToInt32
                // throws on NaN, so the outer catch returns null.
                _PxOcrResult.ScorePercentageResult = Convert.ToInt32((TotalAcurracy / NroValid));
                // Below the threshold only the text is dropped; the bounding box and score are
                // still returned.
                if (_PxOcrResult.ScorePercentageResult < ScoreOk)
                    _PxOcrResult.ResultOcr = null;
            }
            catch
            {
                return null;
            }
            return _PxOcrResult;
        }
        /// <summary>
        /// Indica el area donde se detecto el objeto Ocr dentro de una imagen.
        /// </summary>
        private Rectangle _GetBoundingBox(Tesseract.Character[] _Car)
        {
            Rectangle _MyCharRegion;
            _MyCharRegion = new Rectangle();
            // Width -1 marks an empty result, returned when there are no characters or an
            // exception occurs.
            _MyCharRegion.Width = -1;
            int xMin = int.MaxValue, yMin = int.MaxValue, xMax = int.MinValue, yMax = int.MinValue;            
            if (_Car == null) 
                return _MyCharRegion;
            if (_Car.Length == 0)
                return _MyCharRegion;

            try
            {                
                for (int i = 0; i < _Car.Length; i++)
                {
                    // Characters with zero width are left out of the extent.
                    if (_Car[i].Region.Width == 0)
                    {
                    }
                    else
                    {
                        if (_Car[i].Region.Right > xMax) xMax = _Car[i].Region.Right;
                        if (_Car[i].Region.Bottom > yMax) yMax = _Car[i].Region.Bottom;
                        if (_Car[i].Region.Left < xMin) xMin = _Car[i].Region.Left;
                        if (_Car[i].Region.Top < yMin) yMin = _Car[i].Region.Top;
                    }
                }
            }
            catch
            {
                return _MyCharRegion;
            }
            // Offsets by CameraRegion's origin to report the box in camera-frame coordinates. For
            // characters at (10,5,8,12) and (20,6,8,11) with the region at (100,50), the box is
            // (110,55,18,12).
            _MyCharRegion.X = xMin + CameraRegion.X;
            _MyCharRegion.Y = yMin + CameraRegion.Y;
            _MyCharRegion.Width = xMax - xMin;
            _MyCharRegion.Height = yMax - yMin;
            return _MyCharRegion;
        }

        /// <summary>
        /// Establece los valores por defecto
        /// </summary>
        public void SetDefault()
        {
            // Defaults: a region of -1 values, a new PxBorder, the default engine mode, English,
            // and a 90% confidence threshold.
            CameraRegion = new Rectangle(-1, -1, -1, -1);
            Border = new PxBorder();
            EngineMode = OcrEngineMode.Default;
            Language = "eng";
            ScoreOk = 90;
        }
    }
    /// <summary>
    /// Redultado de reconocimiento de Emgu.CV Ocr.
    /// </summary>
    public class PxOcrResult
    {
        /// <summary>
        /// Result de reconocimiento Emgu.CV Ocr.
        /// </summary>
        public string ResultOcr { get; internal set; }
        /// <summary>
        ///Area detectada del rectangulo(x,y,width,height.
        /// </summary>
        public Rectangle BoundingBox { get; internal set; }
        /// <summary>
        /// Resultado de scoring de Emgu.CV Ocr.
        /// </summary>
        public int ScorePercentageResult { get; internal set; }
    }

}
