using PxCameraManager;
using PxVisionUtility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using static NorreVo.PxCore;

namespace PxFileExport
{
    public static class GcodeExport
    {
        #region Property
        private static PxVisionDirector.PxDirector MyVisionDirector => PxVisionDirector.GetDirector.MyVisionDirector;
        
        /// <summary>
        /// return or set the Y axys inside Gcode
        /// </summary>
        public static bool InvertAxisY { get; set; }

        /// <summary>
        /// return or set the X axys inside Gcode
        /// </summary>
        public static bool InvertAxisX { get; set; }

        private static string[] _GcodeStart;
        /// <summary>
        /// return or set the Gcode between the activation of the camera and the beginning of the G1 command
        /// </summary>
        public static string[] GcodeStart
        {
            get => _GcodeStart; 
            set => _GcodeStart = value;
        }

        private static string[] _GcodeEnd;
        /// <summary>
        /// return or set the Gcode between the last G1 command and the camera release command
        /// </summary>
        public static string[] GcodeEnd
        {
            get => _GcodeEnd;
            set => _GcodeEnd = value;
        }

        private static string[] _GcodeToolUp;
        /// <summary>
        /// return or set the command set whit the tool to the up position
        /// </summary>
        public static string[] GcodeToolUp
        {
            get => _GcodeToolUp;
            set => _GcodeToolUp = value;
        }

        private static string[] _GcodeToolDown;
        /// <summary>
        /// return or set the command set whit the tool to the down position
        /// </summary>
        public static string[] GcodeToolDown
        {
            get => _GcodeToolDown;
            set => _GcodeToolDown = value;
        }

        public static List<String> GcodeFile;
        #endregion Property
        #region Method
        /// <summary>
        /// Read the inner text of the sets inside an XmlNodeList and put it in an array of string
        /// </summary>
        /// <param name="_Set">XmlNodeList</param>
        /// <returns>single dimension array of string</returns>
        private static string[] _GetInnerText(XmlNodeList _Set)
        {
            if (_Set == null) return null;
            if (_Set.Count == 0) return null;

            string[] _Ret = new string[_Set.Count];

            for (int i=0;i<_Set.Count;i++) _Ret[i] = _Set[i].InnerText;
            return _Ret;
        }

        /// <summary>
        /// Read the configuration of the Gcode export
        /// </summary>
        /// <param name="_All">The whole node xml</param>
        /// <returns>PxVisionError</returns>
        internal static PxVisionError LoadConfig(XmlNode _All)
        {
            XmlNode _Config = _All.SelectSingleNode("GcodeConfig");
            if (_Config == null) return PxVisionError.VisionNoError;
            try
            {
                XmlNode _Set= _Config.SelectSingleNode("GcodePar");
                InvertAxisX = PxGeneral.GetElementBoolset(_Set, "InvertAxisX");
                InvertAxisY = PxGeneral.GetElementBoolset(_Set, "InvertAxisY");

                XmlNode _Xml = _Config.SelectSingleNode("GcodeStart");
                XmlNodeList _XmlList = _Xml.SelectNodes("Set");
                GcodeStart = _GetInnerText(_XmlList);

                _Xml = _Config.SelectSingleNode("GcodeEnd");
                _XmlList = _Xml.SelectNodes("Set");
                GcodeEnd = _GetInnerText(_XmlList);

                _Xml = _Config.SelectSingleNode("GcodeToolUp");
                _XmlList = _Xml.SelectNodes("Set");
                GcodeToolUp = _GetInnerText(_XmlList);

                _Xml = _Config.SelectSingleNode("GcodeToolDown");
                _XmlList = _Xml.SelectNodes("Set");
                GcodeToolDown = _GetInnerText(_XmlList);

                return PxVisionError.VisionNoError;
            }
            catch
            {
                return PxVisionError.ConfigLoadError;
            }
        }

        /// <summary>
        /// Write XmlElement configuration
        /// </summary>
        /// <param name="_Doc">Xml Document</param>
        /// <returns>Element to read</returns>
        internal static XmlElement GetCfg(XmlDocument _Doc)
        {
            XmlElement _Ret = _Doc.CreateElement("GcodeConfig");

            XmlElement _Filter = _Doc.CreateElement("GcodePar");
            _Filter.SetAttribute("InvertAxisX", InvertAxisX.ToString());
            _Filter.SetAttribute("InvertAxisY", InvertAxisY.ToString());

            _Ret.AppendChild(_Filter);

            XmlElement _Element = _Doc.CreateElement("GcodeStart");
            for (int i=0;GcodeStart != null && i < GcodeStart.Length;i++)
            {
                XmlElement _Set = _Doc.CreateElement("Set");
                _Set.InnerText = GcodeStart[i];
                _Element.AppendChild(_Set);
            }
            _Ret.AppendChild(_Element);

            _Element = _Doc.CreateElement("GcodeEnd");
            for (int i = 0; GcodeEnd != null && i < GcodeEnd.Length; i++)
            {
                XmlElement _Set = _Doc.CreateElement("Set");
                _Set.InnerText = GcodeEnd[i];
                _Element.AppendChild(_Set);
            }
            _Ret.AppendChild(_Element);

            _Element = _Doc.CreateElement("GcodeToolUp");
            for (int i = 0; GcodeToolUp != null && i < GcodeToolUp.Length; i++)
            {
                XmlElement _Set = _Doc.CreateElement("Set");
                _Set.InnerText = GcodeToolUp[i];
                _Element.AppendChild(_Set);
            }
            _Ret.AppendChild(_Element);

            _Element = _Doc.CreateElement("GcodeToolDown");
            for (int i = 0; GcodeToolDown != null && i < GcodeToolDown.Length; i++)
            {
                XmlElement _Set = _Doc.CreateElement("Set");
                _Set.InnerText = GcodeToolDown[i];
                _Element.AppendChild(_Set);
            }
            _Ret.AppendChild(_Element);

            return _Ret;
        }

        /// <summary>
        /// from an array of string if not null add it to the GcodeFile
        /// </summary>
        /// <param name="_Val">Gcode</param>
        private static void _AddInGcode(string[] _Val)
        {
            if (_Val == null) return;
            for (int i = 0; i < _Val.Length;i++) GcodeFile.Add(_Val[i]);
        }

        /// <summary>
        /// Export the detavted contourn to a Gcode file
        /// </summary>
        /// <param name="MyList">Lst of points</param>
        /// <returns>True if OK</returns>
        public static bool GcodeFileExport(string _Path, List<NorreVo.PxPointsContours> MyList)
        {
            GcodeFile = new List<string>();
            try
            {
                _AddInGcode(GcodeStart);
                string _Tmp;
                double _X,_Y;
                bool _Entrance;
                double _Factor = MyVisionDirector.MyPxCamera.ConversionFactorMM;
                double _Hi = MyVisionDirector.MyPxCamera.CurrentFrameHeight;
                double _Wi = MyVisionDirector.MyPxCamera.CurrentFrameWidth;
                bool _Ay = InvertAxisY;
                bool _Ax = InvertAxisX;
                for (int i=0; i<MyList.Count;i++)
                {
                    if (MyList[i].IsDeleted) continue;
                    _Entrance = true;
                    for (int e = 0; e < MyList[i].Points.Count; e++)
                    {
                        if (_Ax) _X = _Wi - MyList[i].Points[e].X;
                        else _X = MyList[i].Points[e].X;
                        _X = Math.Round(_X * _Factor, 3);
                        if (_Ay) _Y = _Hi - MyList[i].Points[e].Y;
                        else _Y = MyList[i].Points[e].Y;
                        _Y = Math.Round(_Y * _Factor, 3);
                        if (_Entrance)
                        {
                            _Entrance = false;
                            _AddInGcode(GcodeToolUp);
                            _Tmp = "G0 X" + _X.ToString(MyVisionDirector.MyPxCore.NewProvider) + " Y" + _Y.ToString(MyVisionDirector.MyPxCore.NewProvider);
                            GcodeFile.Add(_Tmp);
                            _AddInGcode(GcodeToolDown);
                        }
                        else
                        {
                            _Tmp = "G1 X" + _X.ToString(MyVisionDirector.MyPxCore.NewProvider) + " Y" + _Y.ToString(MyVisionDirector.MyPxCore.NewProvider);
                            GcodeFile.Add(_Tmp);
                        }
                    }
                }
                _AddInGcode(GcodeEnd);
                File.WriteAllLines(_Path, GcodeFile.ToArray());
                return true;
            }
            catch
            {
                return false;
            }
        }
        #endregion Method
    }
}
