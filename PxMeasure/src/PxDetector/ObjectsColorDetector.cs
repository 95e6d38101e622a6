/*
 * Configures and polls a colour-based object detector on a device reached through GetClient.
 * SetPar packs one parameter record per detection region into GetClient.DataSend and sends it.
 * ReadPar asks the device for its stored records and decodes them in the same field order. The Get
 * overloads request the objects found per region, optionally with a camera image. Every exchange
 * runs the same path: fill DataSend, call SendEth, call ReadEth, check the echoed command byte,
 * then walk the reply with DataPointer and the GetInt/GetByte readers. ObjectsDetected,
 * ObjectsColorDetectorDataGet and ObjectsColorDetectorPar are the plain field holders these calls
 * fill.
 */
using PxEthClientLib;
using PxEthClientLib.DataClient;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using static PxEthClientLib.PxEthClient;

namespace PxDetector
{
    public static class ObjectsColorDetector
    {
        /// <summary>
        /// Last camera image decoded by _Get, shared by every call. It is replaced only when an
        /// image was requested and the reply got that far, and the data-only Get overload leaves it
        /// as is. After a failed call it still holds the earlier image, or null before the first
        /// one.
        /// </summary>
        static ImageSource _ImageOut;

        /// <summary>
        /// Set Objects Color Detector Parameter
        /// </summary>
        /// <param name="Par"></param>
        /// <returns></returns>
        public static PxEthClientResult SetPar(ObjectsColorDetectorPar[] Par)
        {
            // A null or an empty array is refused before anything is built or sent.
            if (Par == null)
                return PxEthClientResult.NoObjectsConfigured;

            if (Par.Length == 0)
                return PxEthClientResult.NoObjectsConfigured;

            // Request header is the command byte, the SET sub-command, then the record count in
            // one byte, so callers must keep Par.Length at 255 or below. Records start at offset
            // 3.
            GetClient.DataSend[0] = (byte)PXLCOMMANDS.CMD_OBJECTS_COLOR_DETECTOR;
            GetClient.DataSend[1] = (byte)PXLDETECTORCMD.SET;
            GetClient.DataSend[2] = (byte)Par.Length;
            // DataPointer marks where the next SetInt/SetByte writes. After the loop it is the
            // request length handed to SendEth.
            GetClient.DataPointer = 3;
            for (int i = 0; i < Par.Length; i++)
            {
                // This field order is the wire layout and must stay identical to ReadPar's:
                // fifteen ints (region, borders, area limits, shape sizes, H range) followed by
                // eighteen bytes. The border colour goes out as blue, green, red, which differs
                // from the declaration order in ObjectsColorDetectorPar.
                GetClient.SetInt(Par[i].RegionX);
                GetClient.SetInt(Par[i].RegionY);
                GetClient.SetInt(Par[i].RegionWidth);
                GetClient.SetInt(Par[i].RegionHeight);
                GetClient.SetInt(Par[i].BorderLeft);
                GetClient.SetInt(Par[i].BorderRight);
                GetClient.SetInt(Par[i].BorderTop);
                GetClient.SetInt(Par[i].BorderBottom);
                GetClient.SetInt(Par[i].MinAreaDetected);
                GetClient.SetInt(Par[i].MaxAreaDetected);
                GetClient.SetInt(Par[i].RectWidthDetected);
                GetClient.SetInt(Par[i].RectHeightDetected);
                GetClient.SetInt(Par[i].CircleDiameterDetected);
                // The H limits travel as ints, while the S, V and RGB limits below are single
                // bytes.
                GetClient.SetInt(Par[i].HminValue);
                GetClient.SetInt(Par[i].HmaxValue);
                GetClient.SetByte(Par[i].SminValue);
                GetClient.SetByte(Par[i].SmaxValue);
                GetClient.SetByte(Par[i].VminValue);
                GetClient.SetByte(Par[i].VmaxValue);
                GetClient.SetByte(Par[i].DetectionMode);
                GetClient.SetByte(Par[i].RminValue);
                GetClient.SetByte(Par[i].RmaxValue);
                GetClient.SetByte(Par[i].GminValue);
                GetClient.SetByte(Par[i].GmaxValue);
                GetClient.SetByte(Par[i].BminValue);
                GetClient.SetByte(Par[i].BmaxValue);
                GetClient.SetByte(Par[i].BorderColorBlue);
                GetClient.SetByte(Par[i].BorderColorGreen);
                GetClient.SetByte(Par[i].BorderColorRed);
                GetClient.SetByte(Par[i].RectWidthTolerance);
                GetClient.SetByte(Par[i].RectHeightTolerance);
                GetClient.SetByte(Par[i].DiameterTolerance);
                GetClient.SetByte(Par[i].AreaType);
            }
            // The reply is checked only for the echoed command byte; nothing else in it is
            // inspected here.
            if (!GetClient.SendEth(GetClient.DataSend, GetClient.DataPointer))
                return PxEthClientResult.SendError;
            // ReadEth reports a failed receive as -1; any other value is treated as a reply to
            // examine.
            int Err = GetClient.ReadEth();
            if (Err == -1)
                return PxEthClientResult.ReceiveError;
            if (GetClient.DataReceived[(int)GetClient.EthDataPosition.Command] != (byte)PXLCOMMANDS.CMD_OBJECTS_COLOR_DETECTOR)
                return PxEthClientResult.CommandError;
            return PxEthClientResult.CommandOk;
        }

        /// <summary>
        /// Read Objects Color Detector Parameter
        /// </summary>
        /// <param name="Par"></param>
        /// <returns></returns>
        public static PxEthClientResult ReadPar(out ObjectsColorDetectorPar[] Par)
        {
            // Par stays null on every failure path, and also when the device reports zero
            // configured records.
            Par = null;

            GetClient.DataSend[0] = (byte)PXLCOMMANDS.CMD_OBJECTS_COLOR_DETECTOR;
            GetClient.DataSend[1] = (byte)PXLDETECTORCMD.READ;
            // The READ request is just the two header bytes.
            if (!GetClient.SendEth(GetClient.DataSend, 2))
                return PxEthClientResult.SendError;
            int Err = GetClient.ReadEth();
            if (Err == -1)
                return PxEthClientResult.ReceiveError;
            if (GetClient.DataReceived[(int)GetClient.EthDataPosition.Command] != (byte)PXLCOMMANDS.CMD_OBJECTS_COLOR_DETECTOR)
                return PxEthClientResult.CommandError;
            // The reply payload starts at offset 5 with a one-byte record count. The records that
            // follow use the layout SetPar writes.
            GetClient.DataPointer = 5;
            byte Config = GetClient.GetByte();
            if (Config == 0)
                return PxEthClientResult.NoObjectsConfigured;
            // One record is allocated per reported entry; for example, a count of 3 yields Par[0],
            // Par[1] and Par[2], read back to back.
            Par = new ObjectsColorDetectorPar[Config];
            for (int i = 0; i < Config; i++)
            {
                Par[i] = new ObjectsColorDetectorPar();
                Par[i].RegionX = GetClient.GetInt();
                Par[i].RegionY = GetClient.GetInt();
                Par[i].RegionWidth = GetClient.GetInt();
                Par[i].RegionHeight = GetClient.GetInt();
                Par[i].BorderLeft = GetClient.GetInt();
                Par[i].BorderRight = GetClient.GetInt();
                Par[i].BorderTop = GetClient.GetInt();
                Par[i].BorderBottom = GetClient.GetInt();
                Par[i].MinAreaDetected = GetClient.GetInt();
                Par[i].MaxAreaDetected = GetClient.GetInt();
                Par[i].RectWidthDetected = GetClient.GetInt();
                Par[i].RectHeightDetected = GetClient.GetInt();
                Par[i].CircleDiameterDetected = GetClient.GetInt();
                Par[i].HminValue = GetClient.GetInt();
                Par[i].HmaxValue = GetClient.GetInt();
                Par[i].SminValue = GetClient.GetByte();
                Par[i].SmaxValue = GetClient.GetByte();
                Par[i].VminValue = GetClient.GetByte();
                Par[i].VmaxValue = GetClient.GetByte();
                Par[i].DetectionMode = GetClient.GetByte();
                Par[i].RminValue = GetClient.GetByte();
                Par[i].RmaxValue = GetClient.GetByte();
                Par[i].GminValue = GetClient.GetByte();
                Par[i].GmaxValue = GetClient.GetByte();
                Par[i].BminValue = GetClient.GetByte();
                Par[i].BmaxValue = GetClient.GetByte();
                Par[i].BorderColorBlue = GetClient.GetByte();
                Par[i].BorderColorGreen = GetClient.GetByte();
                Par[i].BorderColorRed = GetClient.GetByte();
                Par[i].RectWidthTolerance = GetClient.GetByte();
                Par[i].RectHeightTolerance = GetClient.GetByte();
                Par[i].DiameterTolerance = GetClient.GetByte();
                Par[i].AreaType = GetClient.GetByte();

            }
            return PxEthClientResult.CommandOk;
        }

        /// <summary>
        /// Get data from Objects Color Detector 
        /// </summary>
        /// <param name="Data">Data model returned</param>
        /// <param name="ScaleFactor">Scale factor returned</param>
        /// <returns></returns>
        public static PxEthClientResult Get(out ObjectsColorDetectorDataGet[] Data, out double ScaleFactor)
        {
            // Mode 0 asks for data only, so _ImageOut is not touched.
            return _Get(out Data, out ScaleFactor, 0);
        }

        /// <summary>
        /// Get data from Objects Color Detector 
        /// </summary>
        /// <param name="Data">Data model returned</param>
        /// <param name="ScaleFactor">Scale factor returned</param>
        /// <param name="CameraImage">Camera image returned</param>
        /// <param name="PrintData">True if print data on the image</param>
        /// <returns></returns>
        public static PxEthClientResult Get(out ObjectsColorDetectorDataGet[] Data, out double ScaleFactor, out ImageSource CameraImage, bool PrintData)
        {
            PxEthClientResult TempPxEthClientResult;
            // PrintData selects mode 2 (image with printed data) instead of mode 1 (plain image).
            if (PrintData)
                TempPxEthClientResult = _Get(out Data, out ScaleFactor, 2);
            else
                TempPxEthClientResult = _Get(out Data, out ScaleFactor, 1);
            // CameraImage is taken from the shared field after _Get returns, whatever the result.
            // On an error it is therefore the previous image rather than null.
            CameraImage = _ImageOut;
            return TempPxEthClientResult;
        }

        /// <summary>
        /// Get data from Objects Color Detector 
        /// </summary>
        /// <param name="_Data">Data model returned</param>
        /// <param name="_ScaleFactor">Scale factor returned</param>
        /// <param name="_GetImage">0 - Don't get image   1: Get Image  2: Get image and position/angle</param>
        /// <returns></returns>
        static PxEthClientResult _Get(out ObjectsColorDetectorDataGet[] _Data, out double _ScaleFactor, int _GetImage)
        {
            // Outputs are reset first so that every early return leaves Data null and ScaleFactor
            // at 0.
            _Data = null;
            _ScaleFactor = 0.0;

            GetClient.DataSend[0] = (byte)PXLCOMMANDS.CMD_OBJECTS_COLOR_DETECTOR;
            GetClient.DataSend[1] = (byte)PXLDETECTORCMD.GET;
            // The third request byte carries the image mode: 0, 1 or 2.
            GetClient.DataSend[2] = (byte)_GetImage;
            if (!GetClient.SendEth(GetClient.DataSend, 3))
                return PxEthClientResult.SendError;
            int Err = GetClient.ReadEth();
            if (Err == -1)
                return PxEthClientResult.ReceiveError;
            if (GetClient.DataReceived[(int)GetClient.EthDataPosition.Command] != (byte)PXLCOMMANDS.CMD_OBJECTS_COLOR_DETECTOR)
                return PxEthClientResult.CommandError;
            GetClient.DataPointer = 5;
            byte Config = GetClient.GetByte();
            // With no configured regions, the image (if requested) follows the count byte
            // directly. It is decoded before returning NoObjectsConfigured, so the image overload
            // still receives a new frame.
            if (Config == 0 && _GetImage > 0) _ImageOut = GetClient.GetImage();
            if (Config == 0)
                return PxEthClientResult.NoObjectsConfigured;
            _Data = new ObjectsColorDetectorDataGet[Config];
            // The scale factor appears once per reply, before the per-region blocks, and is
            // decoded by GetIntD with the argument 100000000.
            _ScaleFactor = GetClient.GetIntD(100000000);
            for (int i = 0; i < Config; i++)
            {
                _Data[i] = new ObjectsColorDetectorDataGet();
                // Each region block starts with its object count. A count of 0 leaves
                // ObjectsDetected null rather than an empty list, so callers must null-check it.
                int NObjects = GetClient.GetInt();
                if (NObjects == 0)
                    _Data[i].ObjectsDetected = null;
                else
                {
                    // Per object, the reply carries 21 ints (4 for the bounding box, 8 for the
                    // corner points, 8 centre coordinates, 1 for the area), then the angle read
                    // through GetIntD with 100.
                    _Data[i].ObjectsDetected = new List<ObjectsDetected>();
                    for (int j = 0; j < NObjects; j++)
                    {
                        _Data[i].ObjectsDetected.Add(new ObjectsDetected());
                        _Data[i].ObjectsDetected[j].BoundingX = GetClient.GetInt();
                        _Data[i].ObjectsDetected[j].BoundingY = GetClient.GetInt();
                        _Data[i].ObjectsDetected[j].BoundingWidth = GetClient.GetInt();
                        _Data[i].ObjectsDetected[j].BoundingHeight = GetClient.GetInt();
                        // MinRectPoints always has four entries from the ObjectsDetected
                        // constructor, so eight ints are read here. Setting .X on an element works
                        // because array elements of the Point struct are modified in place.
                        for (int t = 0; t < _Data[i].ObjectsDetected[j].MinRectPoints.Length; t++)
                        {
                            _Data[i].ObjectsDetected[j].MinRectPoints[t].X = (double)GetClient.GetInt();
                            _Data[i].ObjectsDetected[j].MinRectPoints[t].Y = (double)GetClient.GetInt();
                        }
                        // The reply gives the gravity centres origin-first, then
                        // centre-referenced, unlike the field declaration order; keep the reads in
                        // this sequence.
                        _Data[i].ObjectsDetected[j].CenterXrefCameraCenter = GetClient.GetInt();
                        _Data[i].ObjectsDetected[j].CenterYrefCameraCenter = GetClient.GetInt();
                        _Data[i].ObjectsDetected[j].CenterXrefCameraOrigin = GetClient.GetInt();
                        _Data[i].ObjectsDetected[j].CenterYrefCameraOrigin = GetClient.GetInt();
                        _Data[i].ObjectsDetected[j].CenterXGravityrefCameraOrigin = GetClient.GetInt();
                        _Data[i].ObjectsDetected[j].CenterYGravityrefCameraOrigin = GetClient.GetInt();
                        _Data[i].ObjectsDetected[j].CenterXGravityrefCameraCenter = GetClient.GetInt();
                        _Data[i].ObjectsDetected[j].CenterYGravityrefCameraCenter = GetClient.GetInt();
                        _Data[i].ObjectsDetected[j].AreaDetected = GetClient.GetInt();
                        _Data[i].ObjectsDetected[j].Angle = GetClient.GetIntD(100);

                    }
                }
            }

            // The image trails all region data, so it can be decoded only after every block has
            // been consumed.
            if (_GetImage > 0)
                _ImageOut = GetClient.GetImage();

            return PxEthClientResult.CommandOk;
        }
    }
    /// <summary>
    /// Result record for one detected object, filled by both the colour and the area detector.
    /// Every value arrives as a raw int except Angle, which goes through GetIntD.
    /// </summary>
    public class ObjectsDetected
    {
        public int BoundingX;
        public int BoundingY;
        public int BoundingWidth;
        public int BoundingHeight;
        public Point[] MinRectPoints;
        public int CenterXrefCameraCenter;
        public int CenterYrefCameraCenter;
        public int CenterXrefCameraOrigin;
        public int CenterYrefCameraOrigin;
        public int CenterXGravityrefCameraCenter;
        public int CenterYGravityrefCameraCenter;
        public int CenterXGravityrefCameraOrigin;
        public int CenterYGravityrefCameraOrigin;
        public int AreaDetected;
        public double Angle;
        public ObjectsDetected()
        {
            // Fixed at four corners. _Get reads exactly MinRectPoints.Length coordinate pairs, so
            // changing this size changes how many ints are consumed from the reply.
            MinRectPoints = new Point[4];

        }
    }

    /// <summary>
    /// One instance per configured region, in the order the device reports them. ObjectsDetected is
    /// null when the region found nothing.
    /// </summary>
    public class ObjectsColorDetectorDataGet
    {
        public List<ObjectsDetected> ObjectsDetected;

        public ObjectsColorDetectorDataGet()
        {

        }
    }

    /// <summary>
    /// Parameters for one detection region. SetPar and ReadPar carry each int field as an int and
    /// each byte field as one byte, so byte fields hold 0 to 255.
    /// </summary>
    public class ObjectsColorDetectorPar
    {
        public int RegionX;
        public int RegionY;
        public int RegionWidth;
        public int RegionHeight;
        public int BorderLeft;
        public int BorderRight;
        public int BorderTop;
        public int BorderBottom;
        public int MinAreaDetected;
        public int MaxAreaDetected;
        public int RectWidthDetected;
        public int RectHeightDetected;
        public int CircleDiameterDetected;
        public int HminValue;
        public int HmaxValue;
        public byte SminValue;
        public byte SmaxValue;
        public byte VminValue;
        public byte VmaxValue;
        public byte RectWidthTolerance;
        public byte RectHeightTolerance;
        public byte DiameterTolerance;
        public byte AreaType;
        public byte BorderColorRed;
        public byte BorderColorGreen;
        public byte BorderColorBlue;
        public byte DetectionMode;
        public byte RminValue;
        public byte RmaxValue;
        public byte GminValue;
        public byte GmaxValue;
        public byte BminValue;
        public byte BmaxValue;

        public ObjectsColorDetectorPar()
        {
        }
    }

}
