// Stand-in for Emgu.CV.OCR's Tesseract, over OpenCvSharp.Text.OCRTesseract (the tessdata of
// Debian's tesseract-ocr packages).
using System;
using System.Drawing;
using System.Linq;
using Cv = OpenCvSharp;

namespace Emgu.CV.OCR
{
    public enum OcrEngineMode { TesseractOnly = 0, LstmOnly = 1, TesseractLstmCombined = 2, Default = 3 }

    public partial class Tesseract : IDisposable
    {
        public struct Character
        {
            public string Text;
            public float Cost;
            public Rectangle Region;
        }

        readonly Cv.Text.OCRTesseract _Ocr;
        Cv.Mat _Image;
        string _Text = "";
        Cv.Rect[] _Boxes = new Cv.Rect[0];
        string[] _Words = new string[0];
        float[] _Confidences = new float[0];

        /// <summary>dataPath is the folder that holds the language's .traineddata file.</summary>
        public Tesseract(string dataPath, string language, OcrEngineMode mode, string whiteList = null, bool enforceLocale = true)
        {
            string path = CvTypes.NativePath(dataPath).TrimEnd('/', '\\');
            string file = System.IO.Path.Combine(path, language + ".traineddata");
            // Tesseract itself aborts the process on missing data, or on a mode the data lacks the
            // components for: fail as a managed exception instead.
            if (!System.IO.File.Exists(file) || !_Serves(file, mode))
                throw new ArgumentException("Unable to create ocr model using Path " + dataPath + " and language " + language);
            _Ocr = Cv.Text.OCRTesseract.Create(path, language, whiteList, (int)mode);
        }

        /// <summary>
        /// Reads the file's table of components (an int32 count, then an int64 offset per tessdata
        /// type, -1 when absent): modes 0 and 2 need the legacy classifier (inttemp, pffmtable,
        /// normproto: types 3 to 5), 1 and 2 the LSTM model (type 17), 3 either.
        /// </summary>
        static bool _Serves(string file, OcrEngineMode mode)
        {
            using (var reader = new System.IO.BinaryReader(System.IO.File.OpenRead(file)))
            {
                long[] offsets = new long[reader.ReadInt32()];
                for (int i = 0; i < offsets.Length; i++) offsets[i] = reader.ReadInt64();
                bool legacy = offsets.Length > 5 && offsets[3] >= 0 && offsets[4] >= 0 && offsets[5] >= 0;
                bool lstm = offsets.Length > 17 && offsets[17] >= 0;
                if (mode == OcrEngineMode.Default) return legacy || lstm;
                return (legacy || mode == OcrEngineMode.LstmOnly) && (lstm || mode == OcrEngineMode.TesseractOnly);
            }
        }

        public void SetImage(IInputArray image) { _Image = image.GetInputMat().Clone(); }

        public int Recognize()
        {
            _Ocr.Run(_Image, out _Text, out _Boxes, out _Words, out _Confidences, Cv.Text.ComponentLevels.Word);
            return 0;
        }

        public string GetUTF8Text() { return _Text; }

        public Character[] GetCharacters()
        {
            return _Boxes.Select((b, i) => new Character { Text = _Words[i], Cost = _Confidences[i], Region = CvTypes.Rc(b) }).ToArray();
        }

        /// <summary>Tesseract's TSV layout: 12 tab-separated columns, the confidence in the 11th.</summary>
        public string GetTSVText(int pageNumber = 0)
        {
            return string.Join("\n", _Boxes.Select((b, i) => string.Join("\t", 5, pageNumber + 1, 1, 1, 1, i + 1, b.X, b.Y, b.Width, b.Height, (int)_Confidences[i], _Words[i])));
        }

        public void Dispose() { _Ocr.Dispose(); }
    }
}
