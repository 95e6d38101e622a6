/*
 * Writes contour point lists to a DXF text file and keeps two axis-flip settings in the XML
 * configuration. DxfFileExport starts from a header template read from DxfHeader.cfg in the
 * current directory, adds one LWPOLYLINE entity per contour not marked deleted, and closes with
 * ENDSEC and EOF. Each point is a pixel position, optionally mirrored against the current frame
 * size, then scaled by the camera's ConversionFactorMM. LoadConfig and GetCfg use the same
 * DxfConfig/DxfPar node and attribute names.
 */
using NorreVo;
using PxVisionUtility;
using System;
using System.Collections.Generic;
using System.Xml;

namespace PxFileExport
{
    public static class DxfExport
    {
        /// <summary>
        /// Rebuilt on every export and left holding the last export's entries; an entry can span
        /// several lines through embedded '\n', and WriteAllLines adds a line break after each
        /// entry.
        /// </summary>
        public static List<string> DxfFile;

        private static PxVisionDirector.PxDirector MyVisionDirector => PxVisionDirector.GetDirector.MyVisionDirector;

        public static bool InvertAxisY { get; set; }
        public static bool InvertAxisX { get; set; }

        private static string _GetHeader()
        {
            var AppPath = Environment.CurrentDirectory;
            var DxfHeader = AppPath + "\\DxfHeader.cfg";
            var DxfTemplate = System.IO.File.ReadAllText(DxfHeader);
            return DxfTemplate;
        }

        internal static PxCore.PxVisionError LoadConfig(XmlNode _All)
        {
            var Node = _All.SelectSingleNode("DxfConfig");
            // A configuration without DxfConfig is not an error, and the current flags are kept.
            if (Node == null) return PxCore.PxVisionError.VisionNoError;
            try
            {
                var PxPar = Node.SelectSingleNode("DxfPar");
                InvertAxisX = PxGeneral.GetElementBoolset(PxPar, "InvertAxisX");
                InvertAxisY = PxGeneral.GetElementBoolset(PxPar, "InvertAxisY");
                return PxCore.PxVisionError.VisionNoError;
            }
            catch
            {
                return PxCore.PxVisionError.LoadConfigurationFail;
            }
        }

        internal static XmlElement GetCfg(XmlDocument _Doc)
        {
            XmlElement PrincipalNode = _Doc.CreateElement("DxfConfig");
            XmlElement PxPar = _Doc.CreateElement("DxfPar");
            PxPar.SetAttribute("InvertAxisX", InvertAxisX.ToString());
            PxPar.SetAttribute("InvertAxisY", InvertAxisY.ToString());
            PrincipalNode.AppendChild(PxPar);
            return PrincipalNode;
        }

        public static bool DxfFileExport(string _Path, List<NorreVo.PxPointsContours> MyList)
        {
            DxfFile = new List<string>();

            double ConvFactor = MyVisionDirector.MyPxCamera.ConversionFactorMM;
            double Height = MyVisionDirector.MyPxCamera.CurrentFrameHeight;
            double Width = MyVisionDirector.MyPxCamera.CurrentFrameWidth;
            // The flags are copied once so every point of this export uses the same setting.
            bool MyInvertAxisY = InvertAxisY;
            bool MyInvertAxisX = InvertAxisX;

            try
            {
                var Temp = _GetHeader();
                DxfFile.Add(Temp);

                for (int i = 0; i < MyList.Count; i++)
                {
                    // Deleted contours are skipped; a contour with no points writes nothing,
                    // because the entity header is emitted with its first point.
                    if (MyList[i].IsDeleted == true) continue;

                    double PrevPointX, PrevPointY;
                    bool NewContour = true;


                    for (int j = 0; j < MyList[i].Points.Count; j++)
                    {
                        // Mirroring happens in pixels before scaling and rounding to three
                        // decimals: with Width 640, X 100 and ConvFactor 0.05 the written X is
                        // (640 - 100) * 0.05 = 27.
                        if (MyInvertAxisX) PrevPointX = Width - MyList[i].Points[j].X; else PrevPointX = MyList[i].Points[j].X;
                        PrevPointX = Math.Round(PrevPointX * ConvFactor, 3);
                        if (MyInvertAxisY) PrevPointY = Height - MyList[i].Points[j].Y; else PrevPointY = MyList[i].Points[j].Y;
                        PrevPointY = Math.Round(PrevPointY * ConvFactor, 3);

                        if (NewContour == true)
                        {
                            NewContour = false;
                            Temp = "0" + '\n' +
                                "LWPOLYLINE" + '\n' +
                                "100" + '\n' +
                                "AcDbPolyline";
                            DxfFile.Add(Temp);
                            // Group 90 holds the vertex count, taken from the contour's full point
                            // list.
                            Temp = "90" + '\n' + (MyList[i].Points.Count).ToString();
                            DxfFile.Add(Temp);
                        }
                        // Groups 10 and 20 are the X and Y of one vertex, formatted with
                        // MyPxCore.NewProvider rather than the current culture.
                        Temp = "10" + '\n' + PrevPointX.ToString(MyVisionDirector.MyPxCore.NewProvider) + '\n' + "20" + '\n' + PrevPointY.ToString(MyVisionDirector.MyPxCore.NewProvider);
                        DxfFile.Add(Temp);
                    }
                }

                Temp = "0" + '\n' + "ENDSEC" + '\n' + "0" + '\n' + "EOF";
                DxfFile.Add(Temp);

                System.IO.File.WriteAllLines(_Path, DxfFile.ToArray());

                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
