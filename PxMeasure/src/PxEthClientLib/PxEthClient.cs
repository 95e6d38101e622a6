using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace PxEthClientLib
{
    /// <summary>
    /// Results of the client calls.
    /// </summary>
    public static class PxEthClient
    {
        public enum PxEthClientResult
        {
            CommandOk,
            SendError,
            ReceiveError,
            CommandError,
            NoObjectsConfigured,
            ParametersError
        }
    }

    /// <summary>
    /// Command numbers of the measure tools that name them (byte 0 of a request).
    /// </summary>
    public enum ClientCommands
    {
        CROSSSECTION = 8,   //gap cross section
        FITLINE = 12,
        FITCIRCLE = 13
    }

    /// <summary>
    /// Sub-operations of the measure tools (byte 1 of a request).
    /// </summary>
    public enum ClientCommandsParms
    {
        GET = 0,            //read parameters
        SET = 1,            //set parameters
        ACQ = 2             //get results
    }

    /// <summary>
    /// Command numbers of the objects detectors, the same the server uses.
    /// </summary>
    public enum PXLCOMMANDS
    {
        CMD_OBJECTS_AREA_DETECTOR = 17,
        CMD_OBJECTS_COLOR_DETECTOR = 18
    }

    /// <summary>
    /// Sub-operations of the objects detectors.
    /// </summary>
    public enum PXLDETECTORCMD
    {
        READ = 0,
        SET = 1,
        GET = 2
    }

    public static class Utiltiy
    {
        /// <summary>
        /// Renders the visual (which draws the image at its pixel size first) into a new image of
        /// the same pixel size.
        /// </summary>
        public static ImageSource DrawInImage(BitmapSource Image, DrawingVisual Visual)
        {
            RenderTargetBitmap Bmp = new RenderTargetBitmap(Image.PixelWidth, Image.PixelHeight, 96, 96, PixelFormats.Pbgra32);
            Bmp.Render(Visual);
            Bmp.Freeze();
            return Bmp;
        }
    }
}
