/*
 * Builds an RGB range picker inside four existing WPF grids: each channel grid gets a gradient of
 * that channel plus two draggable gray bars marking a minimum and a maximum, and the result grid
 * gets 256 vertical lines showing the blend from the three minimums to the three maximums. The min
 * and max text boxes are the only store of the range; the value properties read and normalize
 * them, and every bar move writes back to them. Dragging, pressing Enter in a box, the Set buttons
 * and SetRPos/SetGPos/SetBPos all end in _MoveBar, which repaints the result and raises
 * DataChanged. The grids must already be laid out, because all geometry is computed once from
 * ActualWidth and ActualHeight.
 */
using System;
using Application = System.Windows.Application;
using Control = System.Windows.Controls.Control;
using Grid = System.Windows.Controls.Grid;
using Image = System.Windows.Controls.Image;
using System.Drawing;
using System.Windows;
using PxCameraManager;
using PxVisionDirector;
using Color = System.Windows.Media.Color;
using SolidColorBrush = System.Windows.Media.SolidColorBrush;
using System.Windows.Threading;
using IO = System.IO;
using System.Windows.Shapes;
using Emgu.CV.Features2D;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace SyleLix
{
    internal class RgbColors
    {
        /// <summary>
        /// The three channel grids and the result grid passed to the constructor; every shape and
        /// control created here is added to their Children.
        /// </summary>
        readonly Grid GridR, GridG, GridB, GridRGBresult;
        /// <summary>
        /// Min and max text boxes for each channel; they exist even when the constructor places no
        /// labels, and the value properties still read from them.
        /// </summary>
        readonly TextBox TxtRMin = new TextBox(), TxtRMax = new TextBox();
        readonly TextBox TxtGMin = new TextBox(), TxtGMax = new TextBox();
        readonly TextBox TxtBMin = new TextBox(), TxtBMax = new TextBox();
        /// <summary>
        /// Set buttons; each one re-applies the values typed in its channel's boxes.
        /// </summary>
        readonly Button BtnSetR = new Button(), BtnSetG = new Button(), BtnSetB = new Button();
        /// <summary>
        /// Vertical marker lines, one min and one max per channel, created in _CreateBars after the
        /// gradient lines.
        /// </summary>
        Line BarRMin, BarRMax, BarGMin, BarGMax, BarBMin, BarBMax;
        /// <summary>
        /// Drag flags set by a bar's MouseDown and cleared by its MouseUp, by leaving the grid, or
        /// by a move with no button held; while a flag is set, moves over that channel's grid
        /// reposition the bar.
        /// </summary>
        bool _BarRminMove = false, _BarRmaxMove = false;
        bool _BarGminMove = false, _BarGmaxMove = false;
        bool _BarBminMove = false, _BarBmaxMove = false;

        /// <summary>
        /// The 256 result lines recoloured by _CreateFinalColor; their strokes stay unset until the
        /// first bar move.
        /// </summary>
        Line[] _LineResult;
        /// <summary>
        /// Raised after every bar move, with this as sender and null arguments.
        /// </summary>
        internal event EventHandler DataChanged;
        /// <summary>
        /// While true, RaiseEventDataChanged returns at once, so positions can be set without
        /// notifying subscribers.
        /// </summary>
        internal bool DisableEventDataChanged = false;
        /// <summary>
        /// Order matters: gradient lines are added before the bars, so the bars sit above them in
        /// the grid, and events are hooked last because _EnableEvents subscribes to the bars
        /// created just before it. With CreateTxt false, the boxes and buttons are never placed in
        /// the grids.
        /// </summary>
        internal RgbColors(Grid _GridR, Grid _GridG, Grid _GridB, Grid _GridRGBresult, bool CreateTxt =true)
        {
            GridR = _GridR;
            GridG = _GridG;
            GridB = _GridB;
            GridRGBresult = _GridRGBresult;
            _CreateRGBColors(GridR, 0);
            _CreateRGBColors(GridG, 1);
            _CreateRGBColors(GridB, 2);
            _CreateLineResult();
            if (CreateTxt)
            {
                _CreateLabels(GridR, TxtRMin, TxtRMax, BtnSetR);
                _CreateLabels(GridG, TxtGMin, TxtGMax, BtnSetG);
                _CreateLabels(GridB, TxtBMin, TxtBMax, BtnSetB);
            }
            _CreateBars();
            _EnableEvents();
        }

        /// <summary>
        /// A bar gets MouseUp only if the pointer is still over its 4-pixel stroke, so the grid
        /// handlers below also clear these flags.
        /// </summary>
        private void BarBMax_MouseUp(object sender, MouseButtonEventArgs e)
        {
            _BarBmaxMove = false;
        }

        private void BarBMax_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _BarBmaxMove = true;
        }

        private void BarBMin_MouseUp(object sender, MouseButtonEventArgs e)
        {
            _BarBminMove = false;
        }

        private void BarBMin_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _BarBminMove = true;
        }

        private void BarRMin_MouseUp(object sender, MouseButtonEventArgs e)
        {
            _BarRminMove = false;
        }

        private void BarRMin_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _BarRminMove = true;
        }

        private void BarRMax_MouseUp(object sender, MouseButtonEventArgs e)
        {
            _BarRmaxMove = false;
        }

        private void BarGMax_MouseUp(object sender, MouseButtonEventArgs e)
        {
            _BarGmaxMove = false;
        }

        private void BarGMax_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _BarGmaxMove = true;
        }

        private void BarGMin_MouseUp(object sender, MouseButtonEventArgs e)
        {
            _BarGminMove = false;
        }

        private void BarGMin_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _BarGminMove = true;
        }

        private void BarRMax_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _BarRmaxMove = true;
        }

        /// <summary>
        /// Leaving the grid ends any drag, so a button released outside it cannot leave a bar
        /// following the pointer when it comes back.
        /// </summary>
        private void GridB_MouseLeave(object sender, MouseEventArgs e)
        {
            _BarBminMove = _BarBmaxMove = false;
        }

        /// <summary>
        /// Maps pointer X to a value as X*255/ActualWidth (the leading factor is 1): on a 510-wide
        /// grid, X=255 gives 127.5. The min bar is held at or below the current max and the max bar
        /// at or above the current min, so the two never cross.
        /// </summary>
        private void GridB_MouseMove(object sender, MouseEventArgs e)
        {
            var val = (256d / 256) * (e.GetPosition(GridB).X * 255) / GridB.ActualWidth;
            if (val > 255) val = 255;
            // MouseUp can be missed when the button is released off the bar, so a move with every
            // button up ends the drag here.
            if (_NoButtonPressed(e)) _BarBminMove = _BarBmaxMove = false;
            if (_BarBminMove)
            {
                if (val >= BmaxValue) val = BmaxValue;
                _MoveBar(BarBMin, val, TxtBMin, GridB.ActualWidth, 255);
            }
            if (_BarBmaxMove)
            {
                if (val <= BminValue) val = BminValue;
                _MoveBar(BarBMax, val, TxtBMax, GridB.ActualWidth, 255);
            }
        }

        private void GridG_MouseLeave(object sender, MouseEventArgs e)
        {
            _BarGmaxMove = _BarGminMove = false;
        }

        /// <summary>
        /// Same mapping and limits as GridB_MouseMove, for the green bars.
        /// </summary>
        private void GridG_MouseMove(object sender, MouseEventArgs e)
        {
            var val = (256d / 256) * (e.GetPosition(GridG).X * 255) / GridG.ActualWidth;
            if (val > 255) val = 255;
            if (_NoButtonPressed(e)) _BarGminMove = _BarGmaxMove = false;
            if (_BarGminMove)
            {
                if (val >= GmaxValue) val = GmaxValue;
                _MoveBar(BarGMin, val, TxtGMin, GridG.ActualWidth, 255);
            }
            if (_BarGmaxMove)
            {
                if (val <= GminValue) val = GminValue;
                _MoveBar(BarGMax, val, TxtGMax, GridG.ActualWidth, 255);
            }
        }

        /// <summary>
        /// Same mapping and limits as GridB_MouseMove, for the red bars.
        /// </summary>
        private void GridR_MouseMove(object sender, MouseEventArgs e)
        {
            var val = (256d / 256) * (e.GetPosition(GridR).X * 255) / GridR.ActualWidth;
            if (val > 255) val = 255;
            if (_NoButtonPressed(e)) _BarRminMove = _BarRmaxMove = false;
            if (_BarRminMove)
            {
                if (val >= RmaxValue) val = RmaxValue;
                _MoveBar(BarRMin, val, TxtRMin, GridR.ActualWidth, 255);
            }
            if (_BarRmaxMove)
            {
                if (val <= RminValue) val = RminValue;
                _MoveBar(BarRMax, val, TxtRMax, GridR.ActualWidth, 255);
            }
        }

        private void GridR_MouseLeave(object sender, MouseEventArgs e)
        {
            _BarRminMove=_BarRmaxMove = false;
        }

        /// <summary>
        /// True only when the left, right and middle buttons are all up.
        /// </summary>
        private static bool _NoButtonPressed(MouseEventArgs e)
        {
            return e.LeftButton == MouseButtonState.Released
                && e.RightButton == MouseButtonState.Released
                && e.MiddleButton == MouseButtonState.Released;
        }

        /// <summary>
        /// Re-applies the typed red range; SetRPos raises the max to the min if the two are
        /// reversed.
        /// </summary>
        private void BtnSetR_Click(object sender, RoutedEventArgs e)
        {
            SetRPos(RminValue, RmaxValue);
        }

        private void BtnSetB_Click(object sender, RoutedEventArgs e)
        {
            SetBPos(BminValue, BmaxValue);
        }

        private void BtnSetG_Click(object sender, RoutedEventArgs e)
        {
            SetGPos(GminValue, GmaxValue);
        }

        /// <summary>
        /// Enter in any of the six boxes is swallowed and commits that channel's typed values
        /// through its Set method; all other input goes on to Utility.TxtDataInput.
        /// </summary>
        private void _Txt_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (e.Text == "\r")
            {
                e.Handled = true;
                var _Text = (TextBox)sender;
                if (_Text == TxtRMin || _Text == TxtRMax) SetRPos(RminValue, RmaxValue);
                if (_Text == TxtGMin || _Text == TxtGMax) SetGPos(GminValue, GmaxValue);
                if (_Text == TxtBMin || _Text == TxtBMax) SetBPos(BminValue, BmaxValue);
            }
            else
            {
                Utility.TxtDataInput(sender, e);
            }
        }

        /// <summary>
        /// Parses the box and clamps it to 0.._Max; text that does not parse gives 0. The clamped
        /// number is always written back, so reading a value property also normalizes the box:
        /// "300" becomes "255" and "-4" becomes "0".
        /// </summary>
        int _Limit(TextBox _Text,int _Max)
        {
            int Val;
            try
            {
                Val = int.Parse(_Text.Text);
                if (Val < 0) Val = 0;
                if (Val > _Max) Val = _Max;
            }
            catch
            {
                Val = 0;
            }
            _Text.Text = Val.ToString();
            return Val;
        }

        /// <summary>
        /// Each value property has _Limit's side effect of rewriting its box.
        /// </summary>
        internal int BminValue
        {
            get { return _Limit(TxtBMin,255); }
        }
        internal int BmaxValue
        {
            get { return _Limit(TxtBMax,255); }
        }
        internal int GminValue
        {
            get { return _Limit(TxtGMin,255); }
        }
        internal int GmaxValue
        {
            get { return _Limit(TxtGMax,255); }
        }
        internal int RminValue
        {
            get { return _Limit(TxtRMin,255); }
        }
        internal int RmaxValue
        {
            get { return _Limit(TxtRMax,255); }
        }
        /// <summary>
        /// Places the bar at _Width*_Value/_MaxVal and writes the value to the box rounded by
        /// Convert.ToInt32 (127.5 becomes 128, the even neighbour). It then rebuilds the result
        /// gradient and raises DataChanged once.
        /// </summary>
        void _MoveBar(Line _Line, double _Value, TextBox _Txt, double _Width, double _MaxVal)
        {
            var val = _Width * _Value / _MaxVal;
            _Line.X1 = val;
            _Line.X2 = _Line.X1;
            _Txt.Text = Convert.ToInt32(_Value).ToString();
            _CreateFinalColor();
            RaiseEventDataChanged();
        }
        internal void RaiseEventDataChanged()
        {
            if (DisableEventDataChanged) return;
            DataChanged?.Invoke(this, null);
        }
        private void _CreateFinalColor()
        {
            byte r, g, b;
            var DiffR = RmaxValue - RminValue;
            var NR = DiffR / 256d;
            double R= (byte) RminValue;
            // DiffR is reused here for the green and blue differences.
            DiffR = GmaxValue - GminValue;
            var NG = DiffR / 256d;
            double G = (byte) GminValue;
            DiffR = BmaxValue - BminValue;
            var NB = DiffR / 256d;
            double B = (byte)BminValue;
            for (int k = 0; k < 256; k++)
            {
                r = Convert.ToByte(R);
                g = Convert.ToByte(G);
                b = Convert.ToByte(B);
                var _Color = new SolidColorBrush();
                _Color.Color= Color.FromRgb(r, g, b);
                _LineResult[k].Stroke = _Color;
                R += NR;
                G += NG;
                B += NB;
            }
        }
        /// <summary>
        /// Enforces min &lt;= max by raising the max to the min, then moves the min bar before the
        /// max bar. Each move rebuilds the result and raises DataChanged, so one call raises two
        /// events, and the first is raised while the max box still holds its old value.
        /// </summary>
        internal void SetRPos(int _ValueRmin,int _ValueRmax)
        {
            if (_ValueRmin > _ValueRmax) _ValueRmax = _ValueRmin;
            _MoveBar(BarRMin, _ValueRmin, TxtRMin, GridR.ActualWidth, 255);
            _MoveBar(BarRMax, _ValueRmax, TxtRMax, GridR.ActualWidth, 255);
        }
        /// <summary>
        /// Same rules as SetRPos, for green.
        /// </summary>
        internal void SetGPos(int _ValueGmin, int _ValueGmax)
        {
            if (_ValueGmin > _ValueGmax) _ValueGmax = _ValueGmin;
            _MoveBar(BarGMin, _ValueGmin, TxtGMin, GridG.ActualWidth, 255);
            _MoveBar(BarGMax, _ValueGmax, TxtGMax, GridG.ActualWidth, 255);
        }
        /// <summary>
        /// Same rules as SetRPos, for blue.
        /// </summary>
        internal void SetBPos(int _ValueBmin, int _ValueBmax)
        {
            if (_ValueBmin > _ValueBmax) _ValueBmax = _ValueBmin;            
            _MoveBar(BarBMin, _ValueBmin, TxtBMin, GridB.ActualWidth, 255);
            _MoveBar(BarBMax, _ValueBmax, TxtBMax, GridB.ActualWidth, 255);
        }
        /// <summary>
        /// Each bar is 4 px wide and spans the full grid height; the min bar starts at x=2 and the
        /// max bar at width-2, so no half of the stroke is clipped at an edge. These start
        /// positions do not come from the boxes; the first move sets them.
        /// </summary>
        private void _CreateBars()
        {
            BarRMin = new Line();
            BarRMin.StrokeThickness = 4;
            var Height = GridR.ActualHeight;
            var Width = GridR.ActualWidth;
            BarRMin.Stroke = System.Windows.Media.Brushes.LightGray;
            BarRMin.X1 = BarRMin.StrokeThickness / 2;
            BarRMin.Y1 = 0;
            BarRMin.X2 = BarRMin.X1;
            BarRMin.Y2 = Height;
            Grid.SetRow(BarRMin, 0);
            GridR.Children.Add(BarRMin);

            BarRMax = new Line();
            BarRMax.StrokeThickness = 4;
            BarRMax.Stroke = System.Windows.Media.Brushes.LightGray;
            BarRMax.X1 = Width - BarRMax.StrokeThickness / 2;
            BarRMax.Y1 = 0;
            BarRMax.X2 = BarRMax.X1;
            BarRMax.Y2 = Height;
            Grid.SetRow(BarRMax, 0);
            GridR.Children.Add(BarRMax);

            BarGMin = new Line();
            BarGMin.StrokeThickness = 4;
            Height = GridG.ActualHeight;
            Width = GridG.ActualWidth;
            BarGMin.Stroke = System.Windows.Media.Brushes.LightGray;
            BarGMin.X1 = BarGMin.StrokeThickness / 2;
            BarGMin.Y1 = 0;
            BarGMin.X2 = BarGMin.X1;
            BarGMin.Y2 = Height;
            Grid.SetRow(BarGMin, 0);
            GridG.Children.Add(BarGMin);

            BarGMax = new Line();
            BarGMax.StrokeThickness = 4;
            BarGMax.Stroke = System.Windows.Media.Brushes.LightGray;
            BarGMax.X1 = Width - BarGMax.StrokeThickness / 2;
            BarGMax.Y1 = 0;
            BarGMax.X2 = BarGMax.X1;
            BarGMax.Y2 = Height;
            Grid.SetRow(BarGMax, 0);
            GridG.Children.Add(BarGMax);

            BarBMin = new Line();
            BarBMin.StrokeThickness = 4;
            Height = GridB.ActualHeight;
            Width = GridB.ActualWidth;
            BarBMin.Stroke = System.Windows.Media.Brushes.LightGray;
            BarBMin.X1 = BarBMin.StrokeThickness / 2;
            BarBMin.Y1 = 0;
            BarBMin.X2 = BarBMin.X1;
            BarBMin.Y2 = Height;
            Grid.SetRow(BarBMin, 0);
            GridB.Children.Add(BarBMin);

            BarBMax = new Line();
            BarBMax.StrokeThickness = 4;
            BarBMax.Stroke = System.Windows.Media.Brushes.LightGray;
            BarBMax.X1 = Width - BarBMax.StrokeThickness / 2;
            BarBMax.Y1 = 0;
            BarBMax.X2 = BarBMax.X1;
            BarBMax.Y2 = Height;
            Grid.SetRow(BarBMax, 0);
            GridB.Children.Add(BarBMax);
        }
        /// <summary>
        /// The bars' MouseDown and MouseUp only start and stop a drag, while the grids' MouseMove
        /// does the moving, since the pointer soon leaves the thin bar during a drag.
        /// </summary>
        private void _EnableEvents()
        {
            BtnSetR.Click += BtnSetR_Click;
            BtnSetG.Click += BtnSetG_Click;
            BtnSetB.Click += BtnSetB_Click;
            GridR.MouseMove += GridR_MouseMove;
            GridR.MouseLeave += GridR_MouseLeave;
            GridG.MouseMove += GridG_MouseMove;
            GridG.MouseLeave += GridG_MouseLeave;
            GridB.MouseMove += GridB_MouseMove;
            GridB.MouseLeave += GridB_MouseLeave;
            BarRMin.MouseDown += BarRMin_MouseDown;
            BarRMin.MouseUp += BarRMin_MouseUp;
            BarRMax.MouseDown += BarRMax_MouseDown;
            BarRMax.MouseUp += BarRMax_MouseUp;
            BarGMin.MouseDown += BarGMin_MouseDown;
            BarGMin.MouseUp += BarGMin_MouseUp;
            BarGMax.MouseDown += BarGMax_MouseDown;
            BarGMax.MouseUp += BarGMax_MouseUp;
            BarBMin.MouseDown += BarBMin_MouseDown;
            BarBMin.MouseUp += BarBMin_MouseUp;
            BarBMax.MouseDown += BarBMax_MouseDown;
            BarBMax.MouseUp += BarBMax_MouseUp;
        }
        /// <summary>
        /// Lays out, in row 1, the Min label, min box, "to" label, max box, Max label and Set
        /// button, all centred and pushed sideways by horizontal margins from -188 to 320. Both
        /// boxes route typed input through _Txt_PreviewTextInput.
        /// </summary>
        private void _CreateLabels(Grid _Grid,TextBox _TxtMin,TextBox _TxtMax,Button _BtnSet)
        {
            var TxtMin = new Label();
            TxtMin.Content = "Min";
            TxtMin.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            TxtMin.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            Grid.SetRow(TxtMin, 1);
            TxtMin.Margin = new Thickness(-188, 0, 0, 0);
            _Grid.Children.Add(TxtMin);

            _TxtMin.Width = 50;
            _TxtMin.Height = 20;
            _TxtMin.Tag = "0";
            _TxtMin.HorizontalAlignment= System.Windows.HorizontalAlignment.Center;
            _TxtMin.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
            _TxtMin.Margin = new Thickness(-100, 0, 0, 0);
            _TxtMin.PreviewTextInput += _Txt_PreviewTextInput;
            Grid.SetRow(_TxtMin, 1);
            _Grid.Children.Add(_TxtMin);

            var TxtMax = new Label();
            TxtMax.Content = "Max";
            TxtMax.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            TxtMax.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            Grid.SetRow(TxtMax, 1);
            TxtMax.Margin = new Thickness(188, 0, 0, 0);
            _Grid.Children.Add(TxtMax);

            _TxtMax.Width = 50;
            _TxtMax.Height = 20;
            _TxtMax.Tag = "0";
            _TxtMax.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            _TxtMax.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
            _TxtMax.Margin = new Thickness(100, 0, 0, 0);
            _TxtMax.PreviewTextInput += _Txt_PreviewTextInput;
            Grid.SetRow(_TxtMax, 1);
            _Grid.Children.Add(_TxtMax);

            var TxtTo = new Label();
            TxtTo.Content = "to";
            TxtTo.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            TxtTo.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            Grid.SetRow(TxtTo, 1);
            TxtTo.Margin = new Thickness(0, 0, 0, 0);
            _Grid.Children.Add(TxtTo);




            _BtnSet.Width = 40;
            _BtnSet.Height = 20;
            _BtnSet.Content = "Set";
            _BtnSet.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            _BtnSet.Margin = new Thickness(320, 0, 0, 0);
            Grid.SetRow(_BtnSet, 1);
            _Grid.Children.Add(_BtnSet);
        }
        /// <summary>
        /// Draws 255 lines (i = 0..254) with only channel _IdxColor set to i and the other two at
        /// 0. Lines are width/255 apart and twice that thick, so neighbours overlap with no gaps:
        /// on a 510-wide grid they sit at x = 0, 2, 4, ... with a 4 px stroke.
        /// </summary>
        private void _CreateRGBColors(Grid _Grid,int _IdxColor)
        {
            var width = _Grid.ActualWidth;
            var height = _Grid.ActualHeight;
            byte[] mColorAct = new byte[] { 0, 0, 0 };
            var N = width / 255;
            for (double i = 0; i < 255; i++)
            {
                var _Line = new Line();
                _Line.X1 = i * N;
                _Line.Y1 = 0;
                _Line.X2 = i * N;
                _Line.StrokeThickness = N * 2;
                _Line.Y2 = height;
                mColorAct[_IdxColor] = (byte)i;
                var Color = new SolidColorBrush();
                Color.Color = System.Windows.Media.Color.FromRgb(mColorAct[0], mColorAct[1], mColorAct[2]);
                _Line.Stroke = Color;
                Grid.SetRow(_Line, 0);
                _Grid.Children.Add(_Line);
            }
        }
        private void _CreateLineResult()
        {
            _LineResult = new Line[256];
            var width = GridRGBresult.ActualWidth;
            var height = GridRGBresult.ActualHeight;
            var N = width / 255;
            for (double i = 0; i < 256; i++)
            {
                _LineResult[(int)i] = new Line();
                _LineResult[(int)i].X1 = i * N;
                _LineResult[(int)i].Y1 = 0;
                _LineResult[(int)i].X2 = i * N;
                _LineResult[(int)i].StrokeThickness = N * 2;
                _LineResult[(int)i].Y2 = height;
                Grid.SetRow(_LineResult[(int)i], 0);
                GridRGBresult.Children.Add(_LineResult[(int)i]);
            }
        }
    }
}
