/*
 * Builds and wires the vision system: one director owns the core, the camera, every measuring,
 * detecting and reading tool, the Ethernet server and the job store, and passes itself to each of
 * them. Configuration lives in one XML file under a PxVisionConfig root. The public InitPxVision
 * overloads resolve a file name against the current directory, write a default file if none
 * exists, then load each component's section in turn. SavePxVisionCfg writes the same sections
 * back. The image helpers crop a source to a camera region with an optional border, and run the
 * configured filter chain.
 */
using BarCode;
using Emgu.CV;
using Emgu.CV.Structure;
using Ocr;
using PxCameraManager;
using PxContours;
using PxDetector;
using PxFileExport;
using PxGenericDetector;
using PxMarkerDetection;
using PxMeasures;
using PxObjectsDetector;
using PxProbe;
using NorreVo;
using System;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Diagnostics;
using PxVisionUtility;


namespace PxVisionDirector
{
    public class PxDirector
    {
        public PxCore MyPxCore;
        public PxCamera MyPxCamera;
        public BrightnessDetector MyBrightnessDetector;
        public ContrastDetector MyContrastDetector;
        public GrayDetector MyGrayDetector;
        public Calliper MyCalliper;
        public CrossSection MyCrossSection;
        public FitCircle MyFitCircle;
        public FitLine MyFitLine;
        public GapCrossSection MyGapCrossSection;
        public CrossLines MyCrossLines;
        public FindContours MyFindContours;
        public FindMatch MyFindMatch;
        public Hole MyHole;
        public MarkerCircle MyMarkerCircle;
        public MarkerType1 MyMarkerType1;
        public Squares MySquares;
        public ObjectsAreaDetector MyObjectsAreaDetector;
        public ObjectsColorDetector MyObjectsColorDetector;
        public ProbeLine MyProbeLine;
        public ProbeAngle MyProbeAngle;
        public GenericLinesDetector MyGenericLinesDetector;
        public GenericCirclesDetector MyGenericCirclesDetector;
        public ProbeSinglePoint MyProbeSinglePoint;
        public PxGenericProbe MyPxGenericProbe;
        public BarCodeReader MyBarCodeReader;
        public OcrReader MyOcrReader;
        public PxEthServer MyPxEthServer;
        public ImageMask MyImageMask;
        public PxVisionJobs MyPxVisionJobs;

        internal ServerCamera MyServerCamera;
        internal string JobsFolderPath { get; set; }

        //-----------------------------------------
        public PxDirector()
        {
            // OpenCL is switched off for Emgu CV before any tool or image is created.
            CvInvoke.UseOpenCL = false;

            _InstanzClass();
            _CreateJobsFolder();
        }
        //-----------------------------------------
        public bool PxVisionInit { get; private set; }
        public string PathPxVisionCfg { get; internal set; }

        //-----------------------------------------
        public void DisconnectAll()
        {
            // The LED is switched off before the camera link is closed, and the Ethernet server is
            // disconnected last.
            MyPxCamera.DecativateLed();
            MyPxCamera.Disconnect();
            MyPxEthServer.Disconnect();
        }

        //-----------------------------------------
        private void _CreateJobsFolder()
        {
            // The jobs folder sits beside the running executable. The default config in
            // InitPxVision is resolved against the current working directory instead, so the two
            // locations can differ.
            JobsFolderPath = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
            JobsFolderPath += "\\PxVisionJobs";
            // An existing folder, and any jobs already in it, is left untouched.
            if (Directory.Exists(JobsFolderPath) == true) return;
            Directory.CreateDirectory(JobsFolderPath);
        }

        //-----------------------------------------
        private void _InstanzClass()
        {
            // Core and camera reference each other, so both objects are created before either link
            // is set.
            MyPxCore = new PxCore();
            MyPxCamera = new PxCamera();
            MyPxCore.MyPxCamera = MyPxCamera;
            MyPxCamera.MyPxCore = MyPxCore;

            // The static reference is published before any tool is constructed. Each new director
            // overwrites it, so it points to the most recently constructed one.
            GetDirector.MyVisionDirector = this;

            MyBrightnessDetector = new BrightnessDetector(this);
            MyContrastDetector = new ContrastDetector(this);
            MyGrayDetector = new GrayDetector(this);
            MyCalliper = new Calliper(this);
            MyCrossSection = new CrossSection(this);
            MyFitCircle = new FitCircle(this);
            MyFitLine = new FitLine(this);
            MyGapCrossSection = new GapCrossSection(this);
            MyCrossLines = new CrossLines(this);
            MyFindContours = new FindContours(this);
            MyFindMatch = new FindMatch(this);
            MyHole = new Hole(this);
            MyMarkerCircle = new MarkerCircle(this);
            MyMarkerType1 = new MarkerType1(this);
            MySquares = new Squares(this);
            MyObjectsAreaDetector = new ObjectsAreaDetector(this);
            MyObjectsColorDetector = new ObjectsColorDetector(this);
            MyProbeLine = new ProbeLine(this);
            MyProbeAngle = new ProbeAngle(this);
            MyGenericLinesDetector = new GenericLinesDetector(this);
            MyGenericCirclesDetector = new GenericCirclesDetector(this);
            MyProbeSinglePoint = new ProbeSinglePoint(this);
            MyPxGenericProbe = new PxGenericProbe(this);
            MyImageMask = new ImageMask(this);
            MyPxVisionJobs = new PxVisionJobs(this);

            MyBarCodeReader = new BarCodeReader(this);
            MyOcrReader = new OcrReader(this);

            MyServerCamera = new ServerCamera(this);
            MyPxEthServer = new PxEthServer(this);
        }

        //-----------------------------------------
        internal PxCore.PxVisionError InitPxVision(string PathCfg, bool InitCamera, bool UseCamera = true)
        {
            // Sections are loaded in a fixed order, and loading stops at the first error.
            // PxVisionInit becomes true only if every step succeeds, so any early return leaves it
            // false. InitCamera false, as used when opening a job, skips the camera and Ethernet
            // server sections, so their current settings stay as they are.
            PxCore.PxVisionError e;

            PxVisionInit = false;

            XmlDocument MyDocument = new XmlDocument();
            // XmlDocument.Load throws on a missing or malformed file and nothing here catches it.
            // The public overloads write a default file first when none exists.
            MyDocument.Load(PathCfg);
            XmlNode MyNodePxDirector = MyDocument.SelectSingleNode("PxVisionConfig");
            e = MyPxCore.LoadConfig(MyNodePxDirector);
            if (e != PxCore.PxVisionError.VisionNoError) return e;

            if (InitCamera && UseCamera)
            {
                e = MyPxCamera.LoadConfig(MyNodePxDirector, true);
                if (e != PxCore.PxVisionError.VisionNoError) return e;
            }

            // Without a real camera, the capture device is replaced by VirtualCapture and the
            // camera section is still read, with false as the second argument. Its returned error
            // does not stop initialization.
            if (UseCamera == false)
            {
                MyPxCamera.CaptureVideo = new VirtualCapture();
                MyPxCamera.LoadConfig(MyNodePxDirector, false);
            }

            e = GcodeExport.LoadConfig(MyNodePxDirector);
            if (e != PxCore.PxVisionError.VisionNoError) return e;

            e = DxfExport.LoadConfig(MyNodePxDirector);
            if (e != PxCore.PxVisionError.VisionNoError) return e;

            if (InitCamera)
            {
                e = MyPxEthServer.LoadConfig(MyNodePxDirector);
                if (e != PxCore.PxVisionError.VisionNoError) return e;
            }

            PxVisionInit = true;

            return PxCore.PxVisionError.VisionNoError;
        }

        //-----------------------------------------
        public PxCore.PxVisionError InitPxVision(bool UseCamera)
        {
            // Two arguments bind to the public (string, bool) overload rather than the internal
            // three-parameter one, so the name is still resolved against the current directory.
            return InitPxVision("PxVision.cfg", UseCamera);
        }

        //-----------------------------------------
        public PxCore.PxVisionError InitPxVision()
        {
            // Binds to the single-string overload, which passes UseCamera true.
            return InitPxVision("PxVision.cfg");
        }

        //-----------------------------------------
        public PxCore.PxVisionError InitPxVision(string PxCfgName)
        {
            return InitPxVision(PxCfgName, true);
        }

        //-----------------------------------------
        public PxCore.PxVisionError InitPxVision(string PxCfgName, bool UseCamera = true)
        {
            // The bare name is appended to the current directory with a backslash separator.
            PathPxVisionCfg = Environment.CurrentDirectory + "\\" + PxCfgName;

            if (File.Exists(PathPxVisionCfg) == false)
            {
                // A missing file is first written from the components' current in-memory settings,
                // so the load that follows finds a file.
                SavePxVisionCfg();
            }
            return InitPxVision(PathPxVisionCfg, true, UseCamera);
        }

        //-----------------------------------------
        public void SavePxVisionCfg(string PathCfg)
        {
            // The root element name matches the node that InitPxVision selects. Sections are then
            // appended in this order: core, camera, camera min/max, G-code, DXF, Ethernet server.
            var MyDocument = new XmlDocument();
            XmlNode MyNodePxVisionCfg = MyDocument.CreateElement("PxVisionConfig");
            MyDocument.AppendChild(MyNodePxVisionCfg);
            XmlElement MyNodeRevision = MyDocument.CreateElement("Revision");
            MyNodeRevision.SetAttribute("Value", "1.0.0.0");
            MyNodePxVisionCfg.AppendChild(MyNodeRevision);

            XmlElement[] E;

            // The core contributes an array of top-level elements, while every other component
            // adds one element each.
            E = MyPxCore.GetCfg(MyDocument);
            for (int i = 0; i < E.Length; i++) MyNodePxVisionCfg.AppendChild(E[i]);

            var node = MyPxCamera.GetCfg(MyDocument);
            MyNodePxVisionCfg.AppendChild(node);
            node = MyPxCamera.GetCfgMinMax(MyDocument);
            MyNodePxVisionCfg.AppendChild(node);

            node = GcodeExport.GetCfg(MyDocument);
            MyNodePxVisionCfg.AppendChild(node);
            node = DxfExport.GetCfg(MyDocument);
            MyNodePxVisionCfg.AppendChild(node);
            node = MyPxEthServer.GetCfg(MyDocument);
            MyNodePxVisionCfg.AppendChild(node);
            MyDocument.Save(PathCfg);
        }

        //-----------------------------------------
        public void SavePxVisionCfg()
        {
            SavePxVisionCfg(PathPxVisionCfg);
        }

        //-----------------------------------------
        internal Mat GetRegionAndBorder(ref Mat Source, Rectangle CameraRegion, PxBorder Border)
        {
            // Source is passed by ref and is replaced by its bordered version whenever a border is
            // applied, so the caller's variable changes too.
            Mat _work;


            if (CameraRegion.Width > 0) // if CameraRegion.Width = 0 then work with all image
            {
                // The region is clipped to the image edge. Example: image width 1600, X 1500 and
                // Width 200 give Width 100.
                if (CameraRegion.X + CameraRegion.Width > Source.Width)
                    CameraRegion.Width = Source.Width - CameraRegion.X;

                if (CameraRegion.Y + CameraRegion.Height > Source.Height)
                    CameraRegion.Height = Source.Height - CameraRegion.Y;

                _work = new Mat(Source, CameraRegion);
            }
            else
            {
                // With no region, the work image and Source are the same object.
                _work = Source;
            }

            // Border.Left of -1 means no border: the cropped image is returned and Source is left
            // as it was.
            if (Border.Left == -1) return (_work);

            // The work image is bordered using the full source size at offset 0,0. Source is
            // bordered using the region's size and offset, or the whole image when no region is
            // set.
            _work = PxGeneral.GetBorderDimension(_work, Border, Source.Width, Source.Height, 0, 0);

            int x, y, w, h;
            if (CameraRegion.Width == 0)
            {
                x = y = 0;
                w = Source.Width;
                h = Source.Height;
            }
            else
            {
                x = CameraRegion.X;
                y = CameraRegion.Y;
                w = CameraRegion.Width;
                h = CameraRegion.Height;
            }

            Source = PxGeneral.GetBorderDimension(Source, Border, w, h, x, y);
            return (_work);
        } //************************************

        public Mat StandardFilter(Mat InputImage)
        {
            // MoveFilter runs before the delegate array is read. Each filter then takes the
            // previous filter's output, so array order is processing order. With an empty array
            // the input comes back unchanged.
            MyPxCore.MyPxFiltering.MoveFilter();
            for (int i = 0; i < MyPxCore.MyPxFiltering.PxFilterDelegate.Length; i++)
                InputImage = MyPxCore.MyPxFiltering.PxFilterDelegate[i].Invoke(InputImage);
            return (InputImage);
        } //************************************
    }

    /// <summary>
    /// Static access point to the director for code that holds no instance. It returns whatever
    /// _InstanzClass stored last.
    /// </summary>
    internal static class GetDirector
    {
        internal static PxDirector MyVisionDirector { get; set; }
    } //************************************
}
