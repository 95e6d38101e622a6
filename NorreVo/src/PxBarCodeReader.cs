/*
 * Decodes a barcode from an Emgu CV Mat with ZXing and returns its text, format name and the
 * metadata entries whose values have one of the accepted primitive types or string. The same
 * BarcodeReader is reused for every call, and its AutoRotate flag is copied from this module's
 * property before each decode. Configuration goes in and out of a "BarCodeReader" XML node holding
 * a camera region, a border and AutoRotate. The constructor registers the instance in
 * MyPxCore.TypesAcq, and SetDefault provides the values used when no configuration has been
 * loaded.
 */
using Emgu.CV;
using PxVisionUtility;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml;
using ZXing;

namespace NorreVo
{
    /// <summary> 提供條碼讀取 </summary>
    public class PxBarCodeReader : PxCore.CfgI
    {
        /// <summary>
        /// Created once in the constructor and shared by all GetBarCode calls.
        /// </summary>
        private readonly BarcodeReader _MyBarCodeReader;
        /// <summary>
        /// Holds the region as returned by PxGeneral.SetRegion; callers only see it after the
        /// CameraRegion getter resolves it.
        /// </summary>
        private Rectangle _CameraRegion;
        private readonly PxCore MyPxCore;

        /// <summary>
        /// Exact value types that GetBarCode copies from metadata; _CreateListType replaces this
        /// initial empty list.
        /// </summary>
        private List<Type> _AcceptTypes = new List<Type>();
        public PxBarCodeReader(PxCore _MyPxCore)
        {
            // 初歸管理物件 和 設定檔強制更新一次
            MyPxCore = _MyPxCore;
            // Defaults are set before the instance is added to TypesAcq, so its properties already
            // hold values once it is registered.
            SetDefault();

            // 此模組加入統一設定檔擷取
            MyPxCore.TypesAcq.Add(this);

            _MyBarCodeReader = new BarcodeReader();
            _CreateListType();
        }

        /// <summary> 自動幫條碼判斷方向 (反白有效) </summary>
        public bool AutoRotate { get; set; }
        /// <summary> 運算時扣除邊緣範圍 </summary>
        public PxBorder Border { get; set; }
        /// <summary> 在Camera上運算區 </summary>
        public Rectangle CameraRegion
        {
            // Each read passes the stored region together with the camera's current frame width
            // and height to PxGeneral.GetRegion, so it needs MyPxCore.MyPxCamera and can return a
            // different rectangle after the frame size changes; GetConfig also saves the value
            // through this getter.
            get => PxGeneral.GetRegion(_CameraRegion, (int)MyPxCore.MyPxCamera.CurrentFrameWidth, (int)MyPxCore.MyPxCamera.CurrentFrameHeight);
            set => _CameraRegion = PxGeneral.SetRegion(value);
        }

        /// <summary>  從設定檔中讀取參數 </summary>
        public PxCore.PxVisionError LoadConfig(XmlNode _All)
        {
            var Nd = _All.SelectSingleNode("BarCodeReader");
            // A configuration without this node returns success and leaves the current values
            // unchanged.
            if (Nd == null) return PxCore.PxVisionError.VisionNoError;    // 沒找到可能舊設定檔沒有包括他

            if (!PxGeneral.LoadRegion(Nd, out Rectangle MaxRegion)) return PxCore.PxVisionError.CfgLoadError;
            CameraRegion = MaxRegion;

            // CameraRegion has already been assigned at this point, so a failed border load
            // returns CfgLoadError with the new region kept and Border and AutoRotate left
            // unchanged.
            if (!MyPxCore.LoadBorder(Nd, out PxBorder _Border)) return PxCore.PxVisionError.CfgLoadError;
            Border = _Border;

            AutoRotate = PxGeneral.GetElementB(Nd, "AutoRotate");

            return PxCore.PxVisionError.VisionNoError;
        }

        /// <summary> 將參數存入設定檔 </summary>
        public XmlElement GetConfig(XmlDocument _Doc)
        {
            // Writes the same three children that LoadConfig reads back: region, border and
            // AutoRotate.
            var RetNd = _Doc.CreateElement("BarCodeReader");
            RetNd.AppendChild(PxGeneral.GetCfgRegion(_Doc, CameraRegion));
            RetNd.AppendChild(MyPxCore.GetCfgBorder(_Doc, Border));
            PxGeneral.CreateElement(_Doc, RetNd, "AutoRotate", AutoRotate);

            return RetNd;
        }

        private void _CreateListType()
        {
            _AcceptTypes = new List<Type>();
            _AcceptTypes.Add(typeof(string));
            _AcceptTypes.Add(typeof(int));
            _AcceptTypes.Add(typeof(long));
            _AcceptTypes.Add(typeof(short));
            _AcceptTypes.Add(typeof(int));
            _AcceptTypes.Add(typeof(byte));
            _AcceptTypes.Add(typeof(sbyte));
            _AcceptTypes.Add(typeof(uint));
            _AcceptTypes.Add(typeof(ushort));
            _AcceptTypes.Add(typeof(uint));
            _AcceptTypes.Add(typeof(ulong));
            _AcceptTypes.Add(typeof(double));
            _AcceptTypes.Add(typeof(float));
            _AcceptTypes.Add(typeof(bool));
        }

        /// <summary>
        /// Matches types exactly, so an enum value is rejected even when its underlying type is
        /// int.
        /// </summary>
        private bool _TestAcceptType(Type _Type)
        {
            for (int i = 0; i < _AcceptTypes.Count; i++)
                if (_Type == _AcceptTypes[i]) return true;
            return false;
        }

        /// <summary>
        /// <para>讀取影像中的條碼, 讀取失敗回傳 null</para>
        /// <para>附加資訊只收錄以下類型：</para>
        /// <para>bool, byte, double, float, int, long, sbyte, short, uint, ulong, ushort</para>
        /// <para>string</para>
        /// </summary>
        public PxBarCodeResult GetBarCode(Mat Source)
        {
            // Copied before every decode, so a change to AutoRotate takes effect on the next call.
            _MyBarCodeReader.AutoRotate = AutoRotate;

            Result _MyResult;
            try
            {
                // The Bitmap is disposed right after Decode; any exception during the conversion
                // or the decode returns null, the same result as when no barcode is found.
                using (var _Bitmap = Source.Bitmap)
                    _MyResult = _MyBarCodeReader.Decode(_Bitmap);
            }
            catch
            {
                return null;
            }

            if (_MyResult == null) return null;

            var ret = new PxBarCodeResult();
            ret.BarCodeFormat = _MyResult.BarcodeFormat.ToString();
            ret.ResultCode = _MyResult.Text;
            ret.TypesName = null;
            ret.TypesValues = null;

            if (_MyResult.ResultMetadata.Count > 0)
            {
                var Names = new List<string>();
                var Values = new List<string>();
                // A dictionary's Keys and Values enumerate in matching order, so index i in both
                // arrays refers to the same entry.
                var Keys = _MyResult.ResultMetadata.Keys.ToArray();
                var Name_Values = _MyResult.ResultMetadata.Values.ToArray();

                for (int i = 0; i < _MyResult.ResultMetadata.Count; i++)
                {
                    // Values of any other type, such as a list or an array, are skipped; each kept
                    // key and value is stored as its ToString text.
                    if (!_TestAcceptType(Name_Values[i].GetType())) continue;

                    Names.Add(Keys[i].ToString());
                    Values.Add(Name_Values[i].ToString());
                }

                // When no entry is accepted, TypesName and TypesValues stay null rather than
                // becoming empty arrays.
                if (Names.Count != 0)
                {
                    ret.TypesName = Names.ToArray();
                    ret.TypesValues = Values.ToArray();
                }
            }
            return ret;
        }

        /// <summary>  強制更新成預設設定值 </summary>
        public void SetDefault()
        {
            CameraRegion = new Rectangle(-1, -1, -1, -1);
            Border = new PxBorder();
            AutoRotate = true;
        }
    }

    /// <summary> 提供條碼讀取結果 </summary>
    public class PxBarCodeResult
    {
        /// <summary> 條碼辨識結果 </summary>
        public string ResultCode { get; internal set; }
        /// <summary> 條碼型式 </summary>
        /// <para>Code39, ITF, UPC A/E,   <br /></para>
        /// <para>EAN8, PDF_417, UPC EAN, <br /></para>
        /// <para>Data Matrix, CODE 128,  <br /></para>
        /// <para>QR Code, CODE 93,       <br /></para>
        public string BarCodeFormat { get; internal set; }
        /// <summary>陣列型式回傳 條碼附加資訊的名稱</summary>
        public string[] TypesName { get; internal set; }
        /// <summary>陣列形式回傳 請自行開啟此陣列查看結果</summary>
        public string[] TypesValues { get; internal set; }
    }
}
