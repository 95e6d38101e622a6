/*
 * Models a tool that finds two crossing lines and reports where they meet. PcrossLinesCut gives a
 * detected segment a fixed direction for a reference angle and tests its angle against a range.
 * PcrossLines sorts segments into two angle groups, pointing each away from a reference point.
 * PxCrossLinesSet holds the search settings, the rectangle and its handles, and the latest cross
 * point and line angles. Each valid result widens a min/max span that is used for deviation
 * reporting. ResetData clears those spans, and setting GetOk to false marks the current results
 * with the double.MinValue sentinel.
 */
using System;
using System.Drawing;
using Emgu.CV.Structure;
using PxVisionUtility;

namespace NorreVo
{
  /// <summary>
  /// Mutable point with double coordinates, used as the reference point that PcrossLines.AddLines
  /// orients segments against.
  /// </summary>
  public class PointD
  {
    public PointD() { }

    public PointD(double _X, double _Y)
    {
      X = _X; Y = _Y;
    }
    public double X { get; set; }
    public double Y { get; set; }
  }

  internal class PcrossLinesCut
  {
    /// <summary>
    /// Swaps the endpoints, so the segment keeps its geometry but its direction reverses.
    /// </summary>
    private LineSegment2D _InvertPoints(LineSegment2D _Line)
    {
      return new LineSegment2D
      {
        P1 = _Line.P2,
        P2 = _Line.P1
      };
    }

    /// <summary>
    /// Orients the segment for one of the four reference angles: pass 0 orders the endpoints by Y
    /// and any other pass orders them by X. For example, with angle 0 and pass 0, P1 ends up with
    /// the smaller Y; with 90 and pass 0, P1 has the larger Y. Equal coordinates take the swap
    /// branch, and any other angle returns the line unchanged.
    /// </summary>
    private LineSegment2D _CorrectLine(LineSegment2D _Line, int _AngleRef, int _Pass)
    {
      switch (_AngleRef) {
        case 0:
          if (_Pass == 0) {
            if (_Line.P1.Y < _Line.P2.Y)
              return _Line;
            else
              return _InvertPoints(_Line);
          }
          else {
            if (_Line.P1.X > _Line.P2.X)
              return _Line;
            else
              return _InvertPoints(_Line);
          }

        case 90:
          if (_Pass == 0) {
            if (_Line.P1.Y > _Line.P2.Y)
              return _Line;
            else
              return _InvertPoints(_Line);
          }
          else {
            if (_Line.P1.X > _Line.P2.X)
              return _Line;
            else
              return _InvertPoints(_Line);
          }

        case 180:
          if (_Pass == 0) {
            if (_Line.P1.Y > _Line.P2.Y)
              return _Line;
            else
              return _InvertPoints(_Line);
          }
          else {
            if (_Line.P1.X < _Line.P2.X)
              return _Line;
            else
              return _InvertPoints(_Line);
          }

        case 270:
          if (_Pass == 0) {
            if (_Line.P1.Y < _Line.P2.Y)
              return _Line;
            else
              return _InvertPoints(_Line);
          }
          else {
            if (_Line.P1.X < _Line.P2.X)
              return _Line;
            else
              return _InvertPoints(_Line);
          }
      }

      return _Line;
    }

    /// <summary>
    /// Orients the line first so its angle from PxGeometry.GetAngle0to360 is read in a consistent
    /// direction. AngleLine and Line are stored before the range test, so they stay readable after
    /// a false return. The test is inclusive: 92 passes with a min of 80 and a max of 100, and so
    /// does exactly 100.
    /// </summary>
    internal bool AddLine(LineSegment2D _Line, double _AngleMin, double _AngleMax, int _AngleRef, int _Pass)
    {
      _Line = _CorrectLine(_Line, _AngleRef, _Pass);
      double angle = PxGeometry.GetAngle0to360(_Line.P1.X, _Line.P1.Y, _Line.P2.X, _Line.P2.Y, true);
      AngleLine = angle;
      Line = _Line;
      if (angle < _AngleMin || angle > _AngleMax)
        return false;
      return true;
    }

    internal double AngleLine { get; private set; }
    internal LineSegment2D Line { get; private set; }
  }

  /// <summary>
  /// Splits segments into two families by direction, keeping a parallel angle list for each family.
  /// </summary>
  internal class PcrossLines
  {
    internal System.Collections.Generic.List<PointD> CrossPoints;
    private System.Collections.Generic.List<LineSegment2D> _Lines1;
    private System.Collections.Generic.List<LineSegment2D> _Lines2;
    internal double FinalLines1Len;
    internal double FinalLines2Len;
    internal double NearLines1Len;
    internal double NearLines2Len;
    internal double FarLines1Len;
    internal double FarLines2Len;
    internal Point FarPointLines1;
    internal Point FarPointLines2;
    internal Point NearPointLines1;
    internal Point NearPointLines2;

    internal PcrossLines()
    {
      CrossPoints = new System.Collections.Generic.List<PointD>();
      _Lines1 = new System.Collections.Generic.List<LineSegment2D>();
      _Lines2 = new System.Collections.Generic.List<LineSegment2D>();
      AngleLines1 = new System.Collections.Generic.List<double>();
      AngleLines2 = new System.Collections.Generic.List<double>();
    }

    /// <summary>
    /// Appends only if no entry has the same endpoints in the same order, so a reversed copy counts
    /// as new. A false return lets AddLines skip the angle, which keeps each angle list the same
    /// length as its line list.
    /// </summary>
    private bool _Add(LineSegment2D _Lines, ref System.Collections.Generic.List<LineSegment2D> _List)
    {
      for (int i = 0; i < _List.Count; i++) {
        if (_Lines.P1.X == _List[i].P1.X && _Lines.P1.Y == _List[i].P1.Y && _Lines.P2.X == _List[i].P2.X && _Lines.P2.Y == _List[i].P2.Y)
          return false;
      }
      _List.Add(_Lines);
      return true;
    }

    /// <summary>
    /// Swaps the first entry of both groups, lines and angles together, so group 1 holds the
    /// smaller first angle; both groups must already have an entry.
    /// </summary>
    private void _InvertLines()
    {
      double angle = AngleLines1[0];
      AngleLines1[0] = AngleLines2[0];
      AngleLines2[0] = angle;
      LineSegment2D temp = new LineSegment2D(_Lines1[0].P1, _Lines1[0].P2);
      _Lines1[0] = new LineSegment2D(_Lines2[0].P1, _Lines2[0].P2);
      _Lines2[0] = new LineSegment2D(temp.P1, temp.P2);
    }

    /// <summary>
    /// Points the segment away from _Ptd by making P1 the nearer endpoint; ties keep the given
    /// order.
    /// </summary>
    internal void AddLines(LineSegment2D _Lines, PointD _Ptd)
    {
      double maxDif = 2.0;
      double p1 = PxGeometry.GetLineLength(_Ptd.X, _Ptd.Y, _Lines.P1.X, _Lines.P1.Y);
      double p2 = PxGeometry.GetLineLength(_Ptd.X, _Ptd.Y, _Lines.P2.X, _Lines.P2.Y);
      if (p2 < p1) {
        Point p = _Lines.P1;
        _Lines.P1 = _Lines.P2;
        _Lines.P2 = p;
      }
      double linesAngle = PxGeometry.GetAngle0to360(_Lines.P1.X, _Lines.P1.Y, _Lines.P2.X, _Lines.P2.Y, true);
      // The first segment seeds group 1 and the second seeds group 2; the swap keeps
      // AngleLines1[0] no larger than AngleLines2[0].
      if (_Lines1.Count == 0) {
        _Lines1.Add(_Lines);
        AngleLines1.Add(linesAngle);
      }
      else if (_Lines2.Count == 0) {
        _Lines2.Add(_Lines);
        AngleLines2.Add(linesAngle);
        if (linesAngle < AngleLines1[0])
          _InvertLines();
      }
      else {
        // Later segments are compared only to each group's first line. With seeds at 10 and 100, a
        // line at 12 joins group 1 (the 2-degree limit is inclusive). A line at 101.9 joins group
        // 2, whose limit is strict, and a line at 50 is dropped.
        double ang1, difAng;
        ang1 = PxGeometry.GetAngle0to360(_Lines1[0].P1.X, _Lines1[0].P1.Y, _Lines1[0].P2.X, _Lines1[0].P2.Y, true);
        difAng = Math.Abs(linesAngle - ang1);
        if (difAng <= (double)maxDif) {
          if (!_Add(_Lines, ref _Lines1)) return;
          AngleLines1.Add(linesAngle);
        }
        else {
          ang1 = PxGeometry.GetAngle0to360(_Lines2[0].P1.X, _Lines2[0].P1.Y, _Lines2[0].P2.X, _Lines2[0].P2.Y, true);
          difAng = Math.Abs(linesAngle - ang1);
          if (difAng < 2) {
            if (!_Add(_Lines, ref _Lines2)) return;
            AngleLines2.Add(linesAngle);
          }
        }
      }
    }

    internal System.Collections.Generic.List<double> AngleLines1 { get; private set; }
    internal System.Collections.Generic.List<double> AngleLines2 { get; private set; }
    internal System.Collections.Generic.List<LineSegment2D> Lines1 { get { return _Lines1; } }
    internal System.Collections.Generic.List<LineSegment2D> Lines2 { get { return _Lines2; } }
  }

  internal class FalseAngles
  {
    internal System.Collections.Generic.List<int> Index;
    internal FalseAngles()
    {
      Index = new System.Collections.Generic.List<int>();
    }
  }

  internal class ListDrg
  {
    internal System.Collections.Generic.List<double> Data = new System.Collections.Generic.List<double>();
    internal System.Collections.Generic.List<Point> Points = new System.Collections.Generic.List<Point>();
  }

  public class PxCrossLinesSet
  {
    bool _GetOk;

    byte _ModeSearch;
    byte _ProbeStep;
    byte _ProbeAngleTolerance;

    double _AngMin1;
    double _AngMax1;
    double _AngMin2;
    double _AngMax2;

    double _AngleDrgLine1;
    double _AngleDrgLine2;

    int _GripStep;
    int _AngleMax;
    int _Step;

    int _MinAreaClean;
    int _LineNearCrossPoint;

    double _CrossLinesAngle;

    double _CrossPointX;
    double _CrossPointY;

    double _CrossPointXMin;
    double _CrossPointXMax;
    double _CrossPointYMin;
    double _CrossPointYMax;

    int _LineAngleTolerance;
    int _LineDuplicateCrossPointTolerance;
    int _LineCrossPointDistanceTolerance;
    int _LineDefinition;
    /// <summary>
    /// GetOk = false writes the sentinel to the results, and the setters ignore it, so ResetData
    /// can then set the span extremes cleanly. Tolerances not assigned here keep the field default
    /// 0.
    /// </summary>
    public PxCrossLinesSet()
    {
      GetOk = false;
      Step = 1;
      ResetData();
      Dark = true;
      GrayValue = (byte)10;
      EnableLine1 = true;
      EnableLine2 = true;
      GripStep = 50;
      AngleMax = 45;
      MinAreaClean = 0;
      _ModeSearch = 0;
      LineNearCrossPoint = 10;
      LineAngleTolerance = 5;
      LineDefinition = 10;
      CrossLinesAngle = 0.0;
      Noise = (byte)1;
      ProbeStep = (byte)5;
    }
    /// <summary>
    /// Byte and int settings below pass through PxGeneral.LimitValue with the bounds written in
    /// each setter.
    /// </summary>
    public byte ProbeAngleTolerance
    {
      get { return _ProbeAngleTolerance; }
      set { _ProbeAngleTolerance = (byte)PxGeneral.LimitValue(value, 1, 100); }
    }
    public byte ProbeStep
    {
      get { return _ProbeStep; }
      set { _ProbeStep = (byte)PxGeneral.LimitValue(value, 1, 10); }
    }
    public byte Noise { get; set; }
    public byte ModeSearch
    {
      get { return _ModeSearch; }
      set { _ModeSearch = (byte)PxGeneral.LimitValue((int)value, 0, 2); }
    }
    public int LineDefinition
    {
      get { return _LineDefinition; }
      set { _LineDefinition = PxGeneral.LimitValue(value, 5, 300); }
    }
    public int LineCrossPointDistanceTolerance
    {
      get { return _LineCrossPointDistanceTolerance; }
      set { _LineCrossPointDistanceTolerance = PxGeneral.LimitValue(value, 1, 20); }
    }
    public int LineDuplicateCrossPointTolerance
    {
      get { return _LineDuplicateCrossPointTolerance; }
      set { _LineDuplicateCrossPointTolerance = PxGeneral.LimitValue(value, 0, 20); }
    }
    public int LineAngleTolerance
    {
      get { return _LineAngleTolerance; }
      set { _LineAngleTolerance = PxGeneral.LimitValue(value, 0, 20); }
    }
    public int LineNearCrossPoint
    {
      get { return _LineNearCrossPoint; }
      set { _LineNearCrossPoint = PxGeneral.LimitValue(value, 1, 1000); }
    }
    public int MinAreaClean
    {
      get { return _MinAreaClean; }
      set { _MinAreaClean = PxGeneral.LimitValue(value, 0, 1000); }
    }
    public LineSegment2D Lines1 { get; internal set; }
    public LineSegment2D Lines2 { get; internal set; }
    /// <summary>
    /// Takes the magnitude, then bounds it to 45..85: -30 becomes 30 and then 45, and 100 becomes
    /// 85.
    /// </summary>
    internal int AngleMax
    {
      get { return _AngleMax; }
      set
      {
        if (value < 0)
          value = -value;
        if (value < 45)
          value = 45;
        if (value > 85)
          value = 85;
        _AngleMax = value;
      }
    }
    /// <summary>
    /// Snaps any input to 0, 90, 180 or 270, which are the only reference angles _CorrectLine
    /// handles. Negative values give 0, 45 gives 0, 45.5 gives 90, 135 gives 90, 136 gives 180, 225
    /// gives 180 and 226 gives 270. An exact 0 stays 0 because the first band excludes it.
    /// </summary>
    public double CrossLinesAngle
    {
      get { return _CrossLinesAngle; }
      set
      {
        if (value < 0)
          value = 0;
        if (value > 270)
          value = 270;

        if (value > 0.0 && value <= 45)
          value = 0.0;
        if (value > 45.0 && value <= 90)
          value = 90.0;
        if (value > 90.0 && value <= 135)
          value = 90.0;
        if (value > 135.0 && value <= 180)
          value = 180.0;
        if (value > 180.0 && value <= 225)
          value = 180.0;
        if (value > 225.0)
          value = 270.0;
        _CrossLinesAngle = value;
      }
    }
    public byte GrayValue { get; set; }
    public bool Dark { get; set; }
    public int Step
    {
      get { return _Step; }
      set
      {
        _Step = PxGeneral.LimitValue(value, 1, 100);
      }
    }
    public int GripStep
    {
      get { return _GripStep; }
      set { _GripStep = PxGeneral.LimitValue(value, 4, 500); }
    }
    public bool EnableLine2 { get; set; }
    public bool EnableLine1 { get; set; }
    /// <summary>
    /// Stores the value and widens the recorded angle span unless it is the double.MinValue
    /// sentinel. After ResetData, a first value of 30 sets both min and max to 30, and a later 32
    /// raises max so GetDeviationAngle1 gives 2.
    /// </summary>
    public double AngleDrgLine1
    {
      get { return _AngleDrgLine1; }
      internal set
      {
        _AngleDrgLine1 = value;
        if (value == double.MinValue)
          return;
        if (value > _AngMax1)
          _AngMax1 = value;
        if (value < _AngMin1)
          _AngMin1 = value;
      }
    }
    /// <summary>
    /// Same rule as the angle setters: every non-sentinel X widens the X span used by
    /// GetDeviationCrossPointX.
    /// </summary>
    public double CrossPointX
    {
      get { return _CrossPointX; }
      internal set
      {
        _CrossPointX = value;
        if (value == double.MinValue)
          return;
        if (value > _CrossPointXMax)
          _CrossPointXMax = value;
        if (value < _CrossPointXMin)
          _CrossPointXMin = value;
      }
    }
    public double CrossPointY
    {
      get { return _CrossPointY; }
      internal set
      {
        _CrossPointY = value;
        if (value == double.MinValue)
          return;
        if (value > _CrossPointYMax)
          _CrossPointYMax = value;
        if (value < _CrossPointYMin)
          _CrossPointYMin = value;
      }
    }
    public double AngleDrgLine2
    {
      get { return _AngleDrgLine2; }
      internal set
      {
        _AngleDrgLine2 = value;
        if (value == double.MinValue)
          return;
        if (value > _AngMax2)
          _AngMax2 = value;
        if (value < _AngMin2)
          _AngMin2 = value;
      }
    }
    /// <summary>
    /// False marks all four results invalid with the sentinel, which leaves the recorded spans
    /// untouched; true leaves the current values as they are.
    /// </summary>
    public bool GetOk
    {
      get { return _GetOk; }
      internal set
      {
        _GetOk = value;
        if (value == false) {
          AngleDrgLine1 = AngleDrgLine2 = CrossPointY = CrossPointX = double.MinValue;
        }
      }
    }
    /// <summary>
    /// Right edge for 0 and 90, left edge for 180 and 270. Together with StartY the corner is
    /// top-right for 0, bottom-right for 90, bottom-left for 180 and top-left for 270, taking
    /// smaller Y as top.
    /// </summary>
    public double StartX
    {
      get
      {
        if (CrossLinesAngle == 0.0 || CrossLinesAngle == 90.0)
          return CenterX + Width / 2;
        else
          return CenterX - Width / 2;
      }
    }
    /// <summary>
    /// Top edge (smaller Y) for 0 and 270, bottom edge for 90 and 180.
    /// </summary>
    public double StartY
    {
      get
      {
        if (CrossLinesAngle == 0.0 || CrossLinesAngle == 270.0)
          return CenterY - Height / 2;
        else
          return CenterY + Height / 2;
      }
    }
    public double CenterX { get; set; }
    public double CenterY { get; set; }
    public double Width { get; set; }
    public double Height { get; set; }
    public int TotalAcqOk { get; internal set; }
    public int TotalAcqErr { get; internal set; }
    /// <summary>
    /// Returns nine handles clockwise from the top-right corner: corners at even indexes 0 to 6,
    /// edge midpoints at odd indexes and the centre at 8, each truncated by the int cast.
    /// DrgReferences sit 15 pixels diagonally outside the four corners. With centre (100,100),
    /// width 40 and height 20, ptH[0] is (120,90) and DrgReferences[0] is (135,75).
    /// </summary>
    public Point[] GetHandlesCoordinates(out Point[] DrgReferences)
    {
      var ptH = new Point[9];
      ptH[0] = new Point((int)(CenterX + Width / 2.0), (int)(CenterY - Height / 2.0));
      ptH[1] = new Point((int)(CenterX + Width / 2.0), (int)CenterY);
      ptH[2] = new Point((int)(CenterX + Width / 2.0), (int)(CenterY + Height / 2.0));
      ptH[3] = new Point((int)CenterX, (int)(CenterY + Height / 2.0));
      ptH[4] = new Point((int)(CenterX - Width / 2.0), (int)(CenterY + Height / 2.0));
      ptH[5] = new Point((int)(CenterX - Width / 2.0), (int)CenterY);
      ptH[6] = new Point((int)(CenterX - Width / 2.0), (int)(CenterY - Height / 2.0));
      ptH[7] = new Point((int)CenterX, (int)(CenterY - Height / 2.0));
      ptH[8] = new Point((int)CenterX, (int)CenterY);
      DrgReferences = new Point[4];
      DrgReferences[0] = new Point(ptH[0].X + 15, ptH[0].Y - 15);
      // ptH[2] and ptH[4] share the bottom Y, so this is the bottom-right corner pushed out.
      DrgReferences[1] = new Point(ptH[2].X + 15, ptH[4].Y + 15);
      DrgReferences[2] = new Point(ptH[4].X - 15, ptH[4].Y + 15);
      DrgReferences[3] = new Point(ptH[6].X - 15, ptH[6].Y - 15);
      return ptH;
    }
    /// <summary>
    /// Span of the recorded X values; before any value is recorded, the sentinels make this
    /// positive infinity, because MinValue minus MaxValue overflows.
    /// </summary>
    public double GetDeviationCrossPointX()
    {
      return Math.Abs(_CrossPointXMax - _CrossPointXMin);
    }
    public double GetDeviationCrossPointY()
    {
      return Math.Abs(_CrossPointYMax - _CrossPointYMin);
    }
    /// <summary>
    /// Spread of line-1 angles since ResetData; it has the same infinity edge case as the cross
    /// point spans.
    /// </summary>
    public double GetDeviationAngle1()
    {
      return Math.Abs(_AngMax1 - _AngMin1);
    }
    public double GetDeviationAngle2()
    {
      return Math.Abs(_AngMax2 - _AngMin2);
    }
    /// <summary>
    /// Zeroes the counters and inverts the extremes so the first recorded value sets both min and
    /// max; the current results themselves are not cleared.
    /// </summary>
    public void ResetData()
    {
      TotalAcqErr = TotalAcqOk = 0;
      _AngMax2 = _AngMax1 = double.MinValue;
      _AngMin2 = _AngMin1 = double.MaxValue;
      _CrossPointYMax = _CrossPointXMax = double.MinValue;
      _CrossPointYMin = _CrossPointXMin = double.MaxValue;
    }
  }
}
