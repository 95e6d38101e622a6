/*
 * Locates a stored model image inside camera frames using normalized OpenCV template matching.
 * Each hit is reported with a four-edge outline, a centre, a size, a score on a 0..1000 scale and,
 * optionally, a rotation angle found by matching rotated copies of the model. Property setters
 * clamp settings into range, the settings are read and written as a "FindMatchDetection" XML
 * element, and SetDefault restores them. Setting ModelImage reloads ModelImageMat, which every
 * search method needs; with no model loaded they return null or an empty result. GetMatch returns
 * the best position, GetMatchArray returns every position at or above ScoreOk after merging nearby
 * ones, and GetMatch_Old uses KAZE keypoints and a homography instead.
 */
using Emgu.CV;
using Emgu.CV.Structure;
using Emgu.CV.CvEnum;
using Emgu.CV.Util;
using Emgu.CV.Features2D;
using Emgu.CV.Flann;
using PxVisionUtility;
using System.Xml;
using System.IO;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace NorreVo
{
	/// <summary>
	/// Registered with the owning PxCore as one of its configurable acquisition types; the PxCore
	/// also supplies the camera frame size and the Laplacian filtering.
	/// </summary>
	public class PxFindMatchDetection : PxCore.CfgI
	{
        readonly PxCore MyPxCore;

        /// <summary>
        /// Threshold on the 0..1000 score scale used by GetMatchArray; candidates scoring below it
        /// are dropped.
        /// </summary>
        int _ScoreOk;
        int _TypeSearch; // 0=sqDiff, 1=ccoeff, 2=ccorr
        /// <summary>
        /// Half-width in pixels of the square neighbourhood in which GetMatchArray merges
        /// candidates into a single object.
        /// </summary>
        int _MultiObjectsDistanceTolerance;
        int _ValLaplacianFilter;
        /// <summary>
        /// Largest rotation in degrees, tried in both directions by _GetAngle; 0 turns angle
        /// detection off.
        /// </summary>
        int _DetectAngleValue;
        /// <summary>
        /// Degree increment between the rotations tried by _GetAngle.
        /// </summary>
        double _StepAngle;

        System.Drawing.Rectangle _CameraRegion;
        string _ModelImage;

        /// <summary>
        /// Model loaded from ModelImage. It is null whenever the file is not named, absent or
        /// failed to load, and every search method checks that first.
        /// </summary>
        Mat ModelImageMat = null;

        //**************************************************************************************

        public PxFindMatchDetection(PxCore _MyPxCore)
        {
            // _CreatePath must run before SetDefault, because SetDefault assigns ModelImage, whose
            // getter builds its path from PxGeneral.ModelImagesPath. SetDefault does not touch
            // TypeSearch, so a new instance keeps 0 (squared difference) until it is configured.
            MyPxCore = _MyPxCore; 
            _CreatePath();
            SetDefault();
            MyPxCore.TypesAcq.Add(this);
        }

        //**************************************************************************************

        public double StepAngle
        {
            get { return _StepAngle; }
            // Clamped to 0.1..10 degrees, which keeps the division in _GetAngle away from zero.
            set { _StepAngle = PxGeneral.LimitValue(value, 0.1d, 10d); }
        }
        
        public int ValLaplacianFilter
        {
            get { return _ValLaplacianFilter; }
            // Clamped to 0..16 and passed to the Laplacian filtering used by _GetAngle.
            set { _ValLaplacianFilter = PxGeneral.LimitValue(value, 0, 16); }
        }

        public int DetectAngleValue
        {
            get { return _DetectAngleValue; }
            set { _DetectAngleValue = PxGeneral.LimitValue(value, 0, 35); }
        }

        public int MultiObjectsDistanceTolerance
        {
            get { return _MultiObjectsDistanceTolerance; }
            set { _MultiObjectsDistanceTolerance = PxGeneral.LimitValue(value, 0, 100); }
        }

        //**************************************************************************************
        
        public int ScoreOk
        {
            get { return _ScoreOk; }
            set { _ScoreOk = PxGeneral.LimitValue(value, 0, 100000); }
        }

        public int TypeSearch
        {
            get { return _TypeSearch; }
            set { _TypeSearch = PxGeneral.LimitValue(value, 0, 2); }
        }
       
        public System.Drawing.Rectangle CameraRegion
        {
            // The getter passes the stored region and the current camera frame size to
            // PxGeneral.GetRegion, so the region callers see can depend on camera state while the
            // stored one does not.
            get { return PxGeneral.GetRegion(_CameraRegion, (int)MyPxCore.MyPxCamera.CurrentFrameWidth, (int)MyPxCore.MyPxCamera.CurrentFrameHeight); }
            set { _CameraRegion = PxGeneral.SetRegion(value); }
        }

        public string ModelImage
        {
            get 
            {
                // Returns the full path under ModelImagesPath only when the file exists, otherwise
                // an empty string, which is what _SetModelImage tests for.
                string _FullPath = PxGeneral.ModelImagesPath + "\\" + _ModelImage;
                if (File.Exists(_FullPath)) 
                    return _FullPath;
                else
                    return ""; 
            }
            set
            {
                // Only the bare file name is stored. The model is reloaded at once, so assigning
                // the same name again rereads the file.
                _ModelImage = value;
                _SetModelImage();
            }
        }

        void _SetModelImage()
        {
            if (ModelImage == "")
                ModelImageMat = null;
            else
            {
                try
                {
                    // A load exception leaves ModelImageMat null, so later searches return no
                    // result instead of failing.
                    ModelImageMat = CvInvoke.Imread(ModelImage, ImreadModes.AnyColor);
                }
                catch
                {
                    ModelImageMat = null;
                }
            }
        }

        //**************************************************************************************

        void _CreatePath() 
        {
            // Sets a static path on PxGeneral to a ModelImages folder under the current working
            // directory, creating the folder if needed; every instance overwrites the same value.
            PxGeneral.ModelImagesPath = Environment.CurrentDirectory + "\\ModelImages";
            if (!Directory.Exists(PxGeneral.ModelImagesPath))
                Directory.CreateDirectory(PxGeneral.ModelImagesPath);
        }

        //**************************************************************************************

        public void SetDefault()
        {
            // Clearing ModelImage first also clears ModelImageMat. The default ScoreOk of 1000 is
            // the top of the score scale, so GetMatchArray keeps only positions with a perfect
            // normalized result until it is lowered.
            ModelImage = "";
            CameraRegion = new System.Drawing.Rectangle(-1, -1, -1, -1);
            ScoreOk = 1000;
            MultiObjectsDistanceTolerance = 10;
            ValLaplacianFilter = 3;
            DetectAngleValue = 0;
            StepAngle = 1;
        }

        public PxCore.PxVisionError LoadConfig(XmlNode _All)
        {
            // Requires a FindMatchDetection child element, because _Node is used below without a
            // null check.
            XmlNode _Node = _All.SelectSingleNode("FindMatchDetection");

            XmlNode _NodeFile = _Node.SelectSingleNode("ModelImage");
            try 
            {
                // When the element or its Value attribute is missing, only the stored name is
                // cleared; ModelImageMat keeps whatever model it held before.
                ModelImage = _NodeFile.Attributes.GetNamedItem("Value").Value;
            }
            catch
            {
                _ModelImage = "";
            }


            System.Drawing.Rectangle _TempCameraRegion;
            // If the region fails to load, the method returns CfgLoadError and leaves ScoreOk and
            // the later settings at their previous values.
            if (!PxGeneral.LoadRegion(_Node, out _TempCameraRegion))
                return PxCore.PxVisionError.CfgLoadError;
            CameraRegion = _TempCameraRegion;

            // Read outside any try block, so whatever GetElementI does with a missing ScoreOk
            // element reaches the caller.
            ScoreOk = PxGeneral.GetElementI(_Node, "ScoreOk");
            try
            {
                // Both values fall back together. If reading MultiObjectsDistanceTolerance fails
                // after TypeSearch was read, TypeSearch is still reset to 2.
                TypeSearch = PxGeneral.GetElementI(_Node, "TypeSearch");
                MultiObjectsDistanceTolerance = PxGeneral.GetElementI(_Node, "MultiObjectsDistanceTolerance");
            }
            catch
            {
                TypeSearch = 2;
                MultiObjectsDistanceTolerance = 10;
            }
            try
            {
                // Values read before a failure are kept and the others keep their previous values;
                // the empty catch lets configurations without these elements still load.
                StepAngle = PxGeneral.GetElementD(_Node, "StepAngle");
                ValLaplacianFilter = PxGeneral.GetElementI(_Node, "ValLaplacianFilter");
                DetectAngleValue = PxGeneral.GetElementI(_Node, "DetectAngleValue");
            }
            catch
            {
                
            }

            return PxCore.PxVisionError.VisionNoError;
        }

        public XmlElement GetConfig(XmlDocument _Doc)
        {
            XmlElement _Node = _Doc.CreateElement("FindMatchDetection");

            XmlElement _NodeFile = _Doc.CreateElement("ModelImage");
            // Writes the bare file name rather than the full path, so LoadConfig resolves it again
            // against ModelImagesPath.
            _NodeFile.SetAttribute("Value", _ModelImage.ToString());
            _Node.AppendChild(_NodeFile);

            // CameraRegion is written through its getter, that is, after PxGeneral.GetRegion has
            // applied the current frame size.
            _Node.AppendChild(PxGeneral.GetCfgRegion(_Doc, CameraRegion));
            
            PxGeneral.CreateElement(_Doc, _Node, "ScoreOk", ScoreOk);
            PxGeneral.CreateElement(_Doc, _Node, "TypeSearch", TypeSearch);
            PxGeneral.CreateElement(_Doc, _Node, "StepAngle", StepAngle);
            PxGeneral.CreateElement(_Doc, _Node, "ValLaplacianFilter", ValLaplacianFilter);
            PxGeneral.CreateElement(_Doc, _Node, "DetectAngleValue", DetectAngleValue);
            PxGeneral.CreateElement(_Doc, _Node, "MultiObjectsDistanceTolerance", MultiObjectsDistanceTolerance);

            return _Node;
        }

        //**************************************************************************************

        TemplateMatchingType _GetTypeSearch
        {
            get
            {
                // Maps the stored mode to OpenCV's normalized methods. Squared difference and
                // cross-correlation give 0..1, the coefficient method gives -1..1, and the scoring
                // code scales these by 1000.
                switch (TypeSearch)
                {
                    case 0:
                        return TemplateMatchingType.SqdiffNormed;
                    case 1:
                        return TemplateMatchingType.CcoeffNormed;
                    case 2:
                        return TemplateMatchingType.CcorrNormed;
                    default:
                        return TemplateMatchingType.SqdiffNormed;
                }
            }
        }

        /// <summary>
        /// Returns null when no model is loaded; otherwise it returns one PxFindMatch per accepted
        /// object, possibly an empty array. The result map has one cell per top-left position of
        /// the model inside the possibly cropped frame: a 640x480 frame and a 100x50 model give 541
        /// columns by 431 rows.
        /// </summary>
        public PxFindMatch[] GetMatchArray(Mat ObservedImage)
        {
            if (ModelImageMat == null)
                return null;
            // Receives the template-matching score map.
            Mat _HomographyMat = new Mat();

            int _OffX, _OffY;
            ObservedImage = _GetImageInRegion(ObservedImage, out _OffX, out _OffY);

            Image<Bgr, Byte> imgObserve = ObservedImage.ToImage<Bgr, Byte>(false);
            CvInvoke.MatchTemplate(imgObserve.Mat, ModelImageMat, _HomographyMat, _GetTypeSearch);

            var matrix = new Matrix<float>(_HomographyMat.Size);
            // Copied into a Matrix<float> so that single cells can be read by [row, column];
            // MatchTemplate produces 32-bit float results.
            _HomographyMat.CopyTo(matrix);

            List<PxFindMatch> _PxFindMatch = new List<PxFindMatch>();
            List<_ScorePoints> _ListScorePoints = new List<_ScorePoints>();
            double _ScoreVal;
            int _DistanceTolerance = MultiObjectsDistanceTolerance;

            for (int i = 0; i < _HomographyMat.Rows; i++)
            {
                for (int j = 0; j < _HomographyMat.Cols; j++)
                {
                    // For squared difference 0 is a perfect match, so the score is inverted: a
                    // result of 0.05 gives 1000 - 50 = 950. Other modes scale directly, so 0.93
                    // gives 930.
                    if (TypeSearch == 0)
                    {
                        _ScoreVal = matrix[i, j] * 1000;
                        _ScoreVal = 1000 - _ScoreVal;
                    }
                    else
                        _ScoreVal = matrix[i, j] * 1000;
                    if (_ScoreVal >= _ScoreOk)
                    {
                        _ScorePoints _TempScorePoints = new _ScorePoints();
                        // Column j is the X and row i the Y of the model's top-left corner in the
                        // cropped frame.
                        _TempScorePoints._Point = new Point(j, i);
                        _TempScorePoints._Score = _ScoreVal;
                        _ListScorePoints.Add(_TempScorePoints);
                    }
                }
            }


            // Ordina per posizione X e Y 
            // Aggiunge solo gli oggetti con score maggiore e non definiti nel intorno impostato

            List<_ScorePoints> _ListScorePointsOk = new List<_ScorePoints>();
            // Takes one remaining candidate, compares it against the accepted ones and removes it
            // from the candidate list. Setting i to -1 restarts the loop, so it ends only when no
            // candidates remain.
            for (int i = 0; i < _ListScorePoints.Count; i++)
            {
                int _X = Int32.MaxValue;
                int _Y = Int32.MaxValue;
                int _IndexOk = -1;

                // Ottiene il più vicino allorigine
                for (int k = 0; k < _ListScorePoints.Count; k++)
                {
                    // A candidate is taken only if both its X and its Y are smaller than those of
                    // the current pick. Starting from Int32.MaxValue, the first candidate is
                    // always taken, so _IndexOk stays -1 only for an empty list. Example: with
                    // candidates (5,9), (7,2), (3,4), first (5,9) is picked, (7,2) fails on X, and
                    // (3,4) beats both, so (3,4) is processed first.
                    if (_ListScorePoints[k]._Point.X < _X && _ListScorePoints[k]._Point.Y < _Y)
                    {
                        _IndexOk = k;
                        _X = _ListScorePoints[k]._Point.X;
                        _Y = _ListScorePoints[k]._Point.Y;
                    }
                }

                bool _FindPt = false;
                // Verifica se nel intorno cè già un punto con score maggiore
                if (_IndexOk == -1)
                    break;
                // Only the first accepted point within the tolerance square on both axes is
                // considered. A stronger candidate replaces it and a weaker or equal one is
                // discarded. Example with tolerance 10: accepted (100,50) has score 940 and
                // candidate (104,47) has 960, so (100,50) is removed and (104,47) is added.
                for (int j = 0; j < _ListScorePointsOk.Count; j++)
                {
                    if (Math.Abs(_ListScorePointsOk[j]._Point.X - _ListScorePoints[_IndexOk]._Point.X) <= _DistanceTolerance && Math.Abs(_ListScorePointsOk[j]._Point.Y - _ListScorePoints[_IndexOk]._Point.Y) <= _DistanceTolerance)
                    {
                        if (_ListScorePoints[_IndexOk]._Score > _ListScorePointsOk[j]._Score)
                            _ListScorePointsOk.RemoveAt(j);
                        else
                            _FindPt = true;
                        
                        break;
                    }                    
                }
                if (!_FindPt)
                    _ListScorePointsOk.Add(_ListScorePoints[_IndexOk]);
       
                _ListScorePoints.RemoveAt(_IndexOk);
                i = -1;
            }


            for (int i = 0; i < _ListScorePointsOk.Count; i++)
            {
                PxFindMatch _TempPxFindMatch = new PxFindMatch();

                // Rectangle of the model's size at the candidate's top-left corner, in
                // cropped-frame coordinates; the offsets below move the corners back to full-frame
                // coordinates.
                System.Drawing.Rectangle _RectTemp = new System.Drawing.Rectangle(_ListScorePointsOk[i]._Point, ModelImageMat.Size);

                System.Drawing.Point[] _TempRegion = new System.Drawing.Point[4];
                // Corners in the order bottom-left, bottom-right, top-right, top-left in image
                // coordinates (Y grows downward), the same order GetMatch and GetMatch_Old use.
                _TempRegion[0] = new Point(_RectTemp.Left + _OffX, _RectTemp.Bottom + _OffY);
                _TempRegion[1] = new Point(_RectTemp.Right + _OffX, _RectTemp.Bottom + _OffY);
                _TempRegion[2] = new Point(_RectTemp.Right + _OffX, _RectTemp.Top + _OffY);
                _TempRegion[3] = new Point(_RectTemp.Left + _OffX, _RectTemp.Top + _OffY);

                // Centre is the top-left corner plus half the size, using integer division: a
                // 101x50 model at (200,80) with no offset gives Cx 250 and Cy 105.
                _TempPxFindMatch.Cx = _TempRegion[3].X + _RectTemp.Width / 2;
                _TempPxFindMatch.Cy = _TempRegion[3].Y + _RectTemp.Height / 2;

                // Uses the cropped image together with the un-offset rectangle, so both are in the
                // same coordinates.
                double _TempAngle = _GetAngle(ObservedImage, _RectTemp);

                // Four edges closing the outline: corner j joins corner j+1, and the last corner
                // joins back to corner 0.
                for (int j = 0; j < 4; j++)
                {
                    if (j < 3)
                        _TempPxFindMatch.RegionOk[j] = new LineSegment2D(_TempRegion[j], _TempRegion[j + 1]);
                    else
                        _TempPxFindMatch.RegionOk[j] = new LineSegment2D(_TempRegion[j], _TempRegion[0]);
                }

                _TempPxFindMatch.Score = (int)_ListScorePointsOk[i]._Score;
                _TempPxFindMatch.Angle = _TempAngle;
                _TempPxFindMatch.Width = ModelImageMat.Size.Width;
                _TempPxFindMatch.Height = ModelImageMat.Size.Height;
                _PxFindMatch.Add(_TempPxFindMatch);
            }  

            return _PxFindMatch.ToArray();
        }
        /// <summary>
        /// Candidate position and score. It is a value type, so list entries are copies.
        /// </summary>
        struct _ScorePoints
        {
            internal Point _Point;
            internal double _Score;
        }

        /// <summary>
        /// When CameraRegion's width is positive, this crops the frame to that region as a
        /// sub-matrix sharing the frame's data and returns the region's origin as offsets to add to
        /// result coordinates. Otherwise it returns the frame unchanged with zero offsets.
        /// </summary>
        Mat _GetImageInRegion(Mat _ObservedImage, out int _OffX, out int _OffY)
        {
            _OffX = _OffY = 0;
            if (CameraRegion.Width > 0)
            {
                _ObservedImage = new Mat(_ObservedImage, CameraRegion);
                _OffX = CameraRegion.X;
                _OffY = CameraRegion.Y;
            }
            return _ObservedImage;
        }

        //**************************************************************************************

        public PxFindMatch GetMatch(Mat ObservedImage)
        {
            // With no model loaded this returns a default PxFindMatch (score 0, empty edges, Angle
            // double.MinValue) rather than null.
            PxFindMatch _PxFindMatch = new PxFindMatch();

            if (ModelImageMat == null)
                return _PxFindMatch;
            Mat _HomographyMat = new Mat();
            
            int _OffX, _OffY;
            ObservedImage = _GetImageInRegion(ObservedImage, out _OffX, out _OffY);

            Image<Bgr, Byte> imgObserve = ObservedImage.ToImage<Bgr, Byte>(false);
            CvInvoke.MatchTemplate(imgObserve.Mat, ModelImageMat, _HomographyMat, _GetTypeSearch);

            double minval = 0, maxval = 0;
            System.Drawing.Point minloc = new Point(), maxloc = new Point();
            // Only the single best position is used, with no ScoreOk threshold: the minimum for
            // squared difference, the maximum for the correlation modes.
            CvInvoke.MinMaxLoc(_HomographyMat, ref minval, ref maxval, ref minloc, ref maxloc);
            System.Drawing.Rectangle _RectResult;
            if (TypeSearch > 0)
                _RectResult = new System.Drawing.Rectangle(maxloc, ModelImageMat.Size);
            else
                _RectResult = new System.Drawing.Rectangle(minloc, ModelImageMat.Size);

            System.Drawing.Point[] _Region = new System.Drawing.Point[4];
            _Region[0] = new Point(_RectResult.Left + _OffX, _RectResult.Bottom + _OffY);
            _Region[1] = new Point(_RectResult.Right + _OffX, _RectResult.Bottom + _OffY);
            _Region[2] = new Point(_RectResult.Right + _OffX, _RectResult.Top + _OffY);
            _Region[3] = new Point(_RectResult.Left + _OffX, _RectResult.Top + _OffY);

            _PxFindMatch.Cx = _Region[3].X + _RectResult.Width / 2;
            _PxFindMatch.Cy = _Region[3].Y + _RectResult.Height / 2;

            // Only the angle is measured; the position and outline stay aligned with the unrotated
            // model.
            double _Angle = _GetAngle(ObservedImage, _RectResult);            

            for (int i = 0; i < 4; i++)
            {
                if (i < 3)
                    _PxFindMatch.RegionOk[i] = new LineSegment2D(_Region[i], _Region[i + 1]);
                else
                    _PxFindMatch.RegionOk[i] = new LineSegment2D(_Region[i], _Region[0]);
            }

            double _ScoreVal;
            if (TypeSearch == 0)
            {
                _ScoreVal = minval * 1000;
                _ScoreVal = 1000 - _ScoreVal;
            }
            else
                _ScoreVal = maxval * 1000;

            _PxFindMatch.Score = (int)_ScoreVal;
            _PxFindMatch.Width = ModelImageMat.Size.Width;
            _PxFindMatch.Height = ModelImageMat.Size.Height;
            _PxFindMatch.Angle = _Angle;

            return _PxFindMatch;
        }

        /// <summary>
        /// Returns double.MinValue when detection is off, the same value PxFindMatch uses for "no
        /// angle". Otherwise it compares the region cut from the frame with rotated copies of the
        /// model and returns the angle with the best score.
        /// </summary>
        double _GetAngle(Mat _ObservedImage, System.Drawing.Rectangle _RectRegion)
        {
            if (DetectAngleValue == 0)
                return double.MinValue;
            Mat _HomographyMat = new Mat();
            
            // The region has the model's size, and each rotated model is warped into that same
            // size, so every MatchTemplate in the loop yields a single value; corners rotated
            // outside the model frame are cut off. Both sides pass through the same Laplacian
            // filter, the model once before the loop.
            Mat _ObservedImageTemp = new Mat(_ObservedImage, _RectRegion);
            _ObservedImageTemp = MyPxCore.MyPxFiltering.GetLaplacianImage(_ObservedImageTemp, _ValLaplacianFilter);
            Image<Bgr, Byte> imgObserveTemp = _ObservedImageTemp.ToImage<Bgr, Byte>(false);

            // laplacianFilter
            Mat _ModelImageMat = MyPxCore.MyPxFiltering.GetLaplacianImage(ModelImageMat, _ValLaplacianFilter);

            // matchTemplateResizeAngle
            double minval = 0, maxval = 0;
            System.Drawing.Point minloc = new Point(), maxloc = new Point();
            Point center = new Point();
            PointF center2f = new PointF();
            center.X = ModelImageMat.Cols / 2;
            center.Y = ModelImageMat.Rows / 2;
            center2f.X = (float)center.X;
            center2f.Y = (float)center.Y;

            double _DetectAngleMin = -(double)DetectAngleValue;
            double _Angle = _DetectAngleMin;
            double _BestScore = 0;
            double _BestAngle = 0;
            // Number of rotations tried, truncated toward zero: DetectAngleValue 10 with StepAngle
            // 1 gives 20 rotations at -10, -9, ..., +9, while StepAngle 3 gives (int)6.67 = 6
            // rotations at -10, -7, -4, -1, 2, 5.
            double _NumRotazioni = ((double)(DetectAngleValue) * 2) / StepAngle ;
            int _NumRotInt = (int)_NumRotazioni;
            for (int i = 0; i < _NumRotInt; i++)
            {
                Mat _RotateMatrixComp = new Mat();
                Mat _NextCompNormalized_ROI = new Mat();
                CvInvoke.GetRotationMatrix2D(center2f, _Angle, 1, _RotateMatrixComp);
                CvInvoke.WarpAffine(_ModelImageMat, _NextCompNormalized_ROI, _RotateMatrixComp, new System.Drawing.Size(ModelImageMat.Cols, ModelImageMat.Rows));

                // get error
                CvInvoke.MatchTemplate(imgObserveTemp, _NextCompNormalized_ROI, _HomographyMat, _GetTypeSearch);
                CvInvoke.MinMaxLoc(_HomographyMat, ref minval, ref maxval, ref minloc, ref maxloc);

                double _ScoreVal;
                if (TypeSearch == 0)
                {
                    _ScoreVal = minval * 1000;
                    _ScoreVal = 1000 - _ScoreVal;
                }
                else
                    _ScoreVal = maxval * 1000;

                // _BestScore starts at 0, so when no rotation scores above 0 the method returns 0.
                // On equal scores the earlier, more negative angle is kept.
                if (_ScoreVal > _BestScore)
                {
                    _BestScore = _ScoreVal;
                    _BestAngle = _Angle;
                }
                _Angle += StepAngle;
            }

            return _BestAngle;
        }


        /// <summary>
        /// Finds KAZE keypoints in the model and the frame, and when a homography is found,
        /// projects the model's corners into the frame to form the outline. Only RegionOk and Score
        /// are set; centre, size and angle keep their defaults.
        /// </summary>
        public PxFindMatch GetMatch_Old(Mat ObservedImage)
        {
            if (ModelImageMat == null)
                return new PxFindMatch();

            if (CameraRegion.Width != -1)
                ObservedImage = new Mat(ObservedImage, CameraRegion);


            VectorOfVectorOfDMatch matches = new VectorOfVectorOfDMatch();
            VectorOfKeyPoint modelKeyPoints;
            VectorOfKeyPoint observedKeyPoints;
            Mat mask;
            Mat homography; //modello dell'oggetto su una lista di oggetti
            int _Score;
            _FindMatch(ModelImageMat, ObservedImage, out modelKeyPoints, out observedKeyPoints, matches, out mask, out homography, out _Score);
            PxFindMatch _PxFindMatch = new PxFindMatch();

            // Without a homography, because of too few consistent matches or an exception in
            // _FindMatch, the default zero-score result is returned.
            if (homography != null)    // trasformazioni prospettiche di un array di punti : 
            {                          // ottiene il quadrato dell'immagine di partenza e le applica la matrice per ottenere il quadrato dell'
                                       //oggetto trovato all'interno della frame della camera
                Rectangle rect = new Rectangle(System.Drawing.Point.Empty, ModelImageMat.Size);
                PointF[] pts = new PointF[] {
                      new PointF(rect.Left, rect.Bottom),
                      new PointF(rect.Right, rect.Bottom),
                      new PointF(rect.Right, rect.Top),
                      new PointF(rect.Left, rect.Top)
                };
                pts = CvInvoke.PerspectiveTransform(pts, homography);  //Crea i 4 lati dell'oggetto e mi trova l'oggetto all'interno della frame
                                                                       // le coordinate verranno salvate in pts
                System.Drawing.Point[] _Region = new System.Drawing.Point[pts.Length];
                for (int i = 0; i < _Region.Length; i++)
                {
                    // Shifts the projected corners by CameraRegion's origin into full-frame
                    // coordinates, then rounds them to pixels.
                    pts[i].X += CameraRegion.X;
                    pts[i].Y += CameraRegion.Y;
                    _Region[i] = System.Drawing.Point.Round(pts[i]);
                }
                for (int i = 0; i < 4; i++)
                {
                    if (i < 3)
                        _PxFindMatch.RegionOk[i] = new LineSegment2D(_Region[i], _Region[i + 1]);
                    else
                        _PxFindMatch.RegionOk[i] = new LineSegment2D(_Region[i], _Region[0]);
                }
                _PxFindMatch.Score = _Score;
            }
            return _PxFindMatch;
           
        }

        /// <summary>
        /// Fills the keypoints, matches, mask and homography, and sets Score to the count of
        /// matches kept by the uniqueness vote. Any exception resets all out parameters to null and
        /// Score to 0.
        /// </summary>
        void _FindMatch(Mat _ModelImage, Mat _ObservedImage, out VectorOfKeyPoint _ModelKeyPoints, out VectorOfKeyPoint _ObservedKeyPoints,
                    VectorOfVectorOfDMatch _Matches, out Mat _Mask, out Mat _Homography, out int Score)
        {
            try
            {
                // Two nearest model descriptors per frame descriptor, which the ratio vote in
                // VoteForUniqueness needs.
                int k = 2;
                double uniquenessThreshold = 0.8;
                _Homography = null;
                _ModelKeyPoints = new VectorOfKeyPoint();
                _ObservedKeyPoints = new VectorOfKeyPoint();

                UMat uModelImage = _ModelImage.GetUMat(AccessType.Read);
                UMat uObservedImage = _ObservedImage.GetUMat(AccessType.Read);

                // KAZE with extended and upright off, threshold 0.001, 4 octaves, 4 layers per
                // octave and the PmG2 diffusivity.
                KAZE featureDetector = new KAZE(false, false, 0.001f, 4, 4, KAZE.Diffusivity.PmG2);

                Mat modelDescriptors = new Mat(); // matrice dei discrittori del modello
                featureDetector.DetectAndCompute(uModelImage, null, _ModelKeyPoints, modelDescriptors, false);
                Mat observedDescriptors = new Mat();
                featureDetector.DetectAndCompute(uObservedImage, null, _ObservedKeyPoints, observedDescriptors, false);


                // Linear (exhaustive) index searched through FLANN with 32 checks.
                LinearIndexParams ip = new LinearIndexParams();
                SearchParams sp = new SearchParams(32);

                // matching model image key points and scene image key points
                DescriptorMatcher matcher = new FlannBasedMatcher(ip, sp);

                // The model descriptors form the matcher's training set, and each frame descriptor
                // is matched against them.
                matcher.Add(modelDescriptors);   // matcher viene trainato: aggiungo la matrice dei discrittori 
                                                 // del modello all'algoritmo di matching!
                matcher.KnnMatch(observedDescriptors, _Matches, k, null, false); // ci restituisce il parametro mathces (il paramentro matches viene
                                                                                 // dato per riferimento alle funzioni)
                                                                                 //verifica match duplicati: 

                _Mask = new Mat(_Matches.Size, 1, DepthType.Cv8U, 1);
                // Every match row starts as valid (255); the votes below zero out the rows they
                // reject.
                _Mask.SetTo(new MCvScalar(255));
                // Keeps a row only when its nearest distance is small enough relative to the
                // second-nearest (ratio 0.8); ambiguous rows get 0.
                Features2DToolbox.VoteForUniqueness(_Matches, uniquenessThreshold, _Mask);


                Score = 0;

                System.Array _MaskArray = _Mask.GetData(true);

                // Counts every DMatch in each surviving row, so with k = 2 a kept row usually adds
                // 2 and Score is about twice the number of kept rows.
                for (int i = 0; i < _Matches.Size; i++)
                {
                    if ((byte)_MaskArray.GetValue(i, 0) == 0)  // skippa match con basso score
                        continue;
                    foreach (MDMatch dMatch in _Matches[i].ToArray())
                        Score++;
                }

                int nonZeroCount = CvInvoke.CountNonZero(_Mask); // numero di match significativi

                if (nonZeroCount >= 4)
                {
                    // A homography needs at least four correspondences. VoteForSizeAndOrientation
                    // then drops matches whose scale and rotation disagree with the majority
                    // (scale step 1.5, 20 rotation bins). The count is checked again before the
                    // homography is computed with a reprojection threshold of 2 pixels.
                    nonZeroCount = Features2DToolbox.VoteForSizeAndOrientation(_ModelKeyPoints, _ObservedKeyPoints, _Matches, _Mask, 1.5, 20);
                    // se ci troviamo con meno di 4 keypoints non riusciamo a calcolare la matrice perchè non esiste
                    // soluzione di omografia possibile con solo 4 punti
                    if (nonZeroCount >= 4)
                        _Homography = Features2DToolbox.GetHomographyMatrixFromMatchedFeatures(
                           _ModelKeyPoints, _ObservedKeyPoints, _Matches, _Mask, 2);
                }
            }
            catch
            {
                _ModelKeyPoints = null;
                _ObservedKeyPoints = null;
                _Mask = null;
                _Homography = null;
                Score = 0;
            }
        }

    }

    /// <summary>
    /// Result of one search; its setters are internal, so only this assembly fills it. Angle
    /// double.MinValue means no angle was measured, and a default instance is what searches return
    /// when no model is loaded or nothing is found.
    /// </summary>
    public class PxFindMatch
    {
        public PxFindMatch()
        {
            Score = 0;
            RegionOk = new LineSegment2D[4];
            for (int i = 0; i < 4; i++) RegionOk[i] = new LineSegment2D();
                       
            Cx = 0;
            Cy = 0;

            Width = 0;
            Height = 0;
            Angle = double.MinValue;
        }

        public double Height { get; internal set; }
        public double Width { get; internal set; }
        public int Score { get; internal set; }
        /// <summary>
        /// Four edges of the found outline, each ending where the next begins, with the last
        /// closing back to the first.
        /// </summary>
        public LineSegment2D[] RegionOk { get; internal set; }
        public double Cx { get; internal set; }
        public double Cy { get; internal set; }

        public double Angle { get; internal set; }
    }

}
