/*
 * Configures and polls an area-based object detector through GetClient. It uses the same request
 * and reply sequence as the colour detector, but with the CMD_OBJECTS_AREA_DETECTOR command and a
 * shorter parameter record. SetPar writes one record per region after a one-byte count, and
 * ReadPar decodes records in that same order. The Get overloads share _Get, which reads a scale
 * factor, per-region object lists built from ObjectsDetected, and an optional trailing image into
 * the static _ImageOut. ObjectsAreaDetectorPar and ObjectsAreaDetectorDataGet are plain holders
 * for those values.
 */
using PxEthClientLib;
using PxEthClientLib.DataClient;
using System.Collections.Generic;
using System.Windows;
using static PxEthClientLib.PxEthClient;
using System.Windows.Media;

namespace PxDetector
{
    public static class ObjectsAreaDetector
    {
        /// <summary>
        /// Holds the last image fetched by _Get. It is overwritten only when an image was requested
        /// and the reply parsed fully or named no detectors, so after a failed call it still holds
        /// the previous image.
        /// </summary>
        static ImageSource _ImageOut;

        /// <summary>
        /// Set Objects Area Detector Parameter
        /// </summary>
        /// <param name="Par"></param>
        /// <returns></returns>
        public static PxEthClientResult SetPar(ObjectsAreaDetectorPar[] Par)
        {
            // Null and empty arrays both return NoObjectsConfigured without sending anything.
            if (Par == null)
                return PxEthClientResult.NoObjectsConfigured;

            if (Par.Length == 0)
                return PxEthClientResult.NoObjectsConfigured;

            // Header is the command, SET, then the count as a single byte, so at most 255 records.
            // Records begin at offset 3, where DataPointer starts the writes.
            GetClient.DataSend[0] = (byte)PXLCOMMANDS.CMD_OBJECTS_AREA_DETECTOR;
            GetClient.DataSend[1] = (byte)PXLDETECTORCMD.SET;
            GetClient.DataSend[2] = (byte)Par.Length;
            GetClient.DataPointer = 3;
            for (int i = 0; i < Par.Length; i++)
            {
                // Wire layout per record is thirteen ints (region, borders, area limits, shape
                // sizes) then seven bytes, with the border colour as blue, green, red. ReadPar
                // must read in exactly this order.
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
                GetClient.SetByte(Par[i].BorderColorBlue);
                GetClient.SetByte(Par[i].BorderColorGreen);
                GetClient.SetByte(Par[i].BorderColorRed);
                GetClient.SetByte(Par[i].RectWidthTolerance);
                GetClient.SetByte(Par[i].RectHeightTolerance);
                GetClient.SetByte(Par[i].DiameterTolerance);
                GetClient.SetByte(Par[i].AreaType);
            }
            // A SendEth failure gives SendError and a ReadEth result of -1 gives ReceiveError.
            // Success only means the reply echoed the area detector command.
            if (!GetClient.SendEth(GetClient.DataSend, GetClient.DataPointer))
                return PxEthClientResult.SendError;
            int Err = GetClient.ReadEth();
            if (Err == -1)
                return PxEthClientResult.ReceiveError;
            if (GetClient.DataReceived[(int)GetClient.EthDataPosition.Command] != (byte)PXLCOMMANDS.CMD_OBJECTS_AREA_DETECTOR)
                return PxEthClientResult.CommandError;
            return PxEthClientResult.CommandOk;
        }

        /// <summary>
        /// Read Objects Area Detector Parameter
        /// </summary>
        /// <param name="Par"></param>
        /// <returns></returns>
        public static PxEthClientResult ReadPar(out ObjectsAreaDetectorPar[] Par)
        {
            // Par remains null unless records were actually decoded.
            Par = null;

            GetClient.DataSend[0] = (byte)PXLCOMMANDS.CMD_OBJECTS_AREA_DETECTOR;
            GetClient.DataSend[1] = (byte)PXLDETECTORCMD.READ;
            if (!GetClient.SendEth(GetClient.DataSend, 2))
                return PxEthClientResult.SendError;
            int Err = GetClient.ReadEth();
            if (Err == -1)
                return PxEthClientResult.ReceiveError;
            if (GetClient.DataReceived[(int)GetClient.EthDataPosition.Command] != (byte)PXLCOMMANDS.CMD_OBJECTS_AREA_DETECTOR)
                return PxEthClientResult.CommandError;
            // The count byte sits at offset 5 of the reply. Zero means no regions are configured,
            // and Par stays null.
            GetClient.DataPointer = 5;
            byte Config = GetClient.GetByte();
            if (Config == 0)
                return PxEthClientResult.NoObjectsConfigured;
            // Records are consumed back to back; for example, a count of 2 reads 26 ints and 14
            // bytes in total.
            Par = new ObjectsAreaDetectorPar[Config];
            for (int i = 0; i < Config; i++)
            {
                Par[i] = new ObjectsAreaDetectorPar();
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
        /// Get data from Objects Area Detector 
        /// </summary>
        /// <param name="Data">Data model returned</param>
        /// <param name="ScaleFactor">Scale factor returned</param>
        /// <returns></returns>
        public static PxEthClientResult Get(out ObjectsAreaDetectorDataGet[] Data, out double ScaleFactor)
        {
            // Mode 0 requests no image, so _ImageOut keeps its previous value.
            return _Get(out Data, out ScaleFactor, 0);
        }

        /// <summary>
        /// Get data from Objects Area Detector 
        /// </summary>
        /// <param name="Data">Data model returned</param>
        /// <param name="ScaleFactor">Scale factor returned</param>
        /// <param name="CameraImage">Camera image returned</param>
        /// <param name="PrintData">True if print data on the image</param>
        /// <returns></returns>
        public static PxEthClientResult Get(out ObjectsAreaDetectorDataGet[] Data, out double ScaleFactor, out ImageSource CameraImage, bool PrintData)
        {
            PxEthClientResult TempPxEthClientResult;
            // Mode 2 asks the device to print data on the image; mode 1 asks for the plain image.
            if (PrintData)
                TempPxEthClientResult = _Get(out Data, out ScaleFactor, 2);
            else
                TempPxEthClientResult = _Get(out Data, out ScaleFactor, 1);
            // Returned regardless of the result, so a failed call hands back the previously stored
            // image.
            CameraImage = _ImageOut;
            return TempPxEthClientResult;
        }

        /// <summary>
        /// Get data from Objects Area Detector 
        /// </summary>
        /// <param name="_Data">Data model returned</param>
        /// <param name="_ScaleFactor">Scale factor returned</param>
        /// <param name="_GetImage">0 - Don't get image   1: Get Image  2: Get image and position/angle</param>
        /// <returns></returns>
        static PxEthClientResult _Get(out ObjectsAreaDetectorDataGet[] _Data, out double _ScaleFactor, int _GetImage)
        {
            // Cleared first so any early return yields null data and a zero scale factor.
            _Data = null;
            _ScaleFactor = 0.0;

            GetClient.DataSend[0] = (byte)PXLCOMMANDS.CMD_OBJECTS_AREA_DETECTOR;
            GetClient.DataSend[1] = (byte)PXLDETECTORCMD.GET;
            // The image mode byte (0, 1 or 2) is the third request byte.
            GetClient.DataSend[2] = (byte)_GetImage;
            if (!GetClient.SendEth(GetClient.DataSend, 3))
                return PxEthClientResult.SendError;
            int Err = GetClient.ReadEth();
            if (Err == -1)
                return PxEthClientResult.ReceiveError;
            if (GetClient.DataReceived[(int)GetClient.EthDataPosition.Command] != (byte)PXLCOMMANDS.CMD_OBJECTS_AREA_DETECTOR)
                return PxEthClientResult.CommandError;
            GetClient.DataPointer = 5;
            byte Config = GetClient.GetByte();
            // When no regions exist, the image follows the count byte immediately, so it is read
            // here before the early return.
            if (Config == 0 && _GetImage > 0) _ImageOut = GetClient.GetImage();
            if (Config == 0)
                return PxEthClientResult.NoObjectsConfigured;
            _Data = new ObjectsAreaDetectorDataGet[Config];
            // One scale factor per reply precedes all region blocks, decoded by GetIntD with the
            // argument 100000000.
            _ScaleFactor = GetClient.GetIntD(100000000);
            for (int i = 0; i < Config; i++)
            {
                _Data[i] = new ObjectsAreaDetectorDataGet();
                // A region block is an object count followed by that many object records. A zero
                // count leaves ObjectsDetected null, not empty.
                int NObjects = GetClient.GetInt();
                if (NObjects == 0)
                    _Data[i].ObjectsDetected = null;
                else
                {
                    _Data[i].ObjectsDetected = new List<ObjectsDetected>();
                    for (int j = 0; j < NObjects; j++)
                    {
                        _Data[i].ObjectsDetected.Add(new ObjectsDetected());
                        // The object record matches the colour detector's: bounding box, four
                        // corner points, eight centre values, area, then the angle through GetIntD
                        // with 100.
                        _Data[i].ObjectsDetected[j].BoundingX = GetClient.GetInt();
                        _Data[i].ObjectsDetected[j].BoundingY = GetClient.GetInt();
                        _Data[i].ObjectsDetected[j].BoundingWidth = GetClient.GetInt();
                        _Data[i].ObjectsDetected[j].BoundingHeight = GetClient.GetInt();
                        // Four corners come from the ObjectsDetected constructor, so eight ints
                        // are read. Assigning .X on an array element updates the stored Point
                        // struct directly.
                        for (int t = 0; t < _Data[i].ObjectsDetected[j].MinRectPoints.Length; t++)
                        {
                            _Data[i].ObjectsDetected[j].MinRectPoints[t].X = (double)GetClient.GetInt();
                            _Data[i].ObjectsDetected[j].MinRectPoints[t].Y = (double)GetClient.GetInt();
                        }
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

            // The image comes last in the reply, after every region block, so it must be read
            // after the loop.
            if (_GetImage > 0)
                _ImageOut = GetClient.GetImage();

            return PxEthClientResult.CommandOk;
        }
    }

    /// <summary>
    /// Per-region result of the area detector, in reply order. ObjectsDetected is null when nothing
    /// was found.
    /// </summary>
    public class ObjectsAreaDetectorDataGet
    {
        public List<ObjectsDetected> ObjectsDetected;

        public ObjectsAreaDetectorDataGet()
        {

        }
    }

    /// <summary>
    /// Area detector parameters: the colour detector's record without the colour thresholds and
    /// DetectionMode. Byte fields are sent as single bytes, so they hold 0 to 255.
    /// </summary>
    public class ObjectsAreaDetectorPar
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
        public byte RectWidthTolerance;
        public byte RectHeightTolerance;
        public byte DiameterTolerance;
        public byte AreaType;
        public byte BorderColorRed;
        public byte BorderColorGreen;
        public byte BorderColorBlue;

        public ObjectsAreaDetectorPar()
        {
        }

    }

}
