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
            // Tesseract itself aborts the process on missing data: fail as a managed exception instead.
            if (!System.IO.File.Exists(System.IO.Path.Combine(path, language + ".traineddata")))
                throw new ArgumentException("Unable to create ocr model using Path " + dataPath + " and language " + language);
            _Ocr = Cv.Text.OCRTesseract.Create(path, language, whiteList, (int)mode);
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
