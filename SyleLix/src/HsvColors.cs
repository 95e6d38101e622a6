/*
 * Builds an interactive HSV range picker on four WPF grids: a hue strip, a saturation strip, a
 * grey value strip and a result strip. Each of the first three strips gets a min and a max marker
 * line. Dragging a marker, pressing Enter in a text box or clicking Set moves the markers. The six
 * text boxes are the only store of the range values and are read back through clamping properties.
 * Every marker move repaints the result strip with 256 colours stepped from the range minimum to
 * the maximum, then raises DataChanged unless DisableEventDataChanged is set. Moving the hue
 * maximum also recolours the saturation strip at that hue.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using PxVisionUtility;

namespace SyleLix
{
    class HsvColors
    {
        /// <summary>
        /// These text boxes hold the six range values, and the Hmin..Vmax properties parse them on
        /// every read. They exist even when CreateTxt is false, but are then never added to a grid.
        /// </summary>
        readonly TextBox TxtHMin = new TextBox();
        readonly TextBox TxtHMax = new TextBox();
        readonly TextBox TxtSMin = new TextBox();
        readonly TextBox TxtSMax = new TextBox();
        readonly TextBox TxtVMin = new TextBox();
        readonly TextBox TxtVMax = new TextBox();
        /// <summary>
        /// Each Set button re-applies the typed min/max pair of its channel.
        /// </summary>
        readonly Button BtnSetH = new Button();
        readonly Button BtnSetS = new Button();
        readonly Button BtnSetV = new Button();
        readonly Grid GridH;
        readonly Grid GridS;
        readonly Grid GridV;
        readonly Grid GridHresult;
        /// <summary>
        /// Draggable marker lines, assigned in _CreateBars; _EnableEvents subscribes to them, so
        /// they must exist before it runs.
        /// </summary>
        Line BarHMin;
        Line BarHMax;
        Line BarSMin;
        Line BarSMax;
        Line BarVMin;
        Line BarVMax;
        /// <summary>
        /// Drag flags stay true from a marker's MouseDown until its MouseUp, the grid's MouseLeave,
        /// or a MouseMove with no button held.
        /// </summary>
        bool _BarHminMove = false;
        bool _BarHmaxMove = false;
        bool _BarSminMove = false;
        bool _BarSmaxMove = false;
        bool _BarVminMove = false;
        bool _BarVmaxMove = false;
        /// <summary>
        /// When true, RaiseEventDataChanged returns at once, so callers can move several markers
        /// without a notification per move.
        /// </summary>
        internal bool DisableEventDataChanged = false;
        internal event EventHandler DataChanged;
        /// <summary>
        /// _LineS holds the 256 saturation-strip lines recoloured by _CreateScolor; _LineResult
        /// holds the 256 result-strip lines recoloured by _CreateFinalColor.
        /// </summary>
        Line[] _LineS;
        Line[] _LineResult;

        /// <summary>
        /// Order matters here. The colour strips are added before the markers, so the markers come
        /// later in the same Children collections and render on top. _EnableEvents must follow
        /// _CreateBars. Strip geometry uses each grid's ActualWidth and ActualHeight at this
        /// moment, so the grids need their final size first.
        /// </summary>
        internal HsvColors(Grid _GridH, Grid _GridS, Grid _GridV, Grid _GridHresult, bool CreateTxt = true)
        {
            GridH = _GridH;
            GridS = _GridS;
            GridV = _GridV;
            GridHresult = _GridHresult;
            _CreateHColors();
            _CreateSline();
            _CreateLineResult();
            _CreateVColors();
            // Without visible text boxes, values can still be set through SetHPos, SetSPos and
            // SetVPos, which write the off-screen boxes.
            if (CreateTxt)
            {
                _CreateLabels(GridH, TxtHMin, TxtHMax, BtnSetH);
                _CreateLabels(GridS, TxtSMin, TxtSMax, BtnSetS);
                _CreateLabels(GridV, TxtVMin, TxtVMax, BtnSetV);
            }
            _CreateBars();
            _EnableEvents();
        }

        private void BarVMax_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _BarVmaxMove = false;
        }

        private void BarVMax_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _BarVmaxMove = true;
        }

        private void BarVMin_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _BarVminMove = false;
        }

        void BarVMin_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _BarVminMove = true;
        }

        void BarHMin_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _BarHminMove = false;
        }

        void BarHMin_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _BarHminMove = true;
        }

        void BarHMax_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _BarHmaxMove = false;
        }

        private void BarSMax_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _BarSmaxMove = false;
        }

        void BarSMax_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _BarSmaxMove = true;
        }

        void BarSMin_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _BarSminMove = false;
        }

        void BarSMin_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _BarSminMove = true;
        }

        void BarHMax_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _BarHmaxMove = true;
        }

        /// <summary>
        /// Leaving the strip ends any drag on it; a new MouseDown on a marker is needed to resume.
        /// </summary>
        void GridV_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            _BarVminMove = _BarVmaxMove = false;
        }

        void GridV_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Maps the pointer x to 0..255, e.g. a 510-wide grid with x = 255 gives 127.5. Only
            // the top end is clamped.
            double Value = 255 * e.GetPosition(GridV).X / GridV.ActualWidth;
            if (Value > 255) Value = 255;
            // Releasing the button away from the marker doesn't reach the marker's MouseUp, so a
            // move with no button held clears the flags here.
            if (_NoButtonPressed(e)) _BarVminMove = _BarVmaxMove = false;
            if (_BarVminMove)
            {
                // The min marker stops at the current max and the max marker stops at the current
                // min; equal values are allowed.
                if (Value >= VmaxValue) Value = VmaxValue;
                _MoveBar(BarVMin, Value, TxtVMin, GridV.ActualWidth, 255);
            }
            if (_BarVmaxMove)
            {
                if (Value <= VminValue) Value = VminValue;
                _MoveBar(BarVMax, Value, TxtVMax, GridV.ActualWidth, 255);
                
            }
        }

        private void GridS_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            _BarSmaxMove = _BarSminMove = false;
        }

        /// <summary>
        /// Same mapping and min/max clamping as the value strip, on the saturation grid.
        /// </summary>
        void GridS_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            double Value = 255 * e.GetPosition(GridS).X / GridS.ActualWidth;
            if (Value > 255) Value = 255;
            if (_NoButtonPressed(e)) _BarSminMove = _BarSmaxMove = false;
            if (_BarSminMove)
            {
                if (Value >= SmaxValue) Value = SmaxValue;
                _MoveBar(BarSMin, Value, TxtSMin, GridS.ActualWidth, 255);

            }
            if (_BarSmaxMove)
            {
                if (Value <= SminValue) Value = SminValue;
                _MoveBar(BarSMax, Value, TxtSMax, GridS.ActualWidth, 255);
            }
        }

        void GridH_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Hue maps to 0..360 degrees, and anything above 359.3 snaps to 360 so the far edge is
            // reachable. For example, width 720 with x = 719 gives 359.5, which becomes 360.
            double PointX = 360 * e.GetPosition(GridH).X / GridH.ActualWidth;
            if (PointX > 359.3) PointX = 360;
            if (_NoButtonPressed(e)) _BarHminMove = _BarHmaxMove = false;
            if (_BarHminMove)
            {
                if (PointX >= HmaxValue) PointX = HmaxValue;
                _MoveBar(BarHMin, PointX, TxtHMin, GridH.ActualWidth, 360);

            }
            if (_BarHmaxMove)
            {
                if (PointX <= HminValue)
                    PointX = HminValue;
                _MoveBar(BarHMax, PointX, TxtHMax, GridH.ActualWidth, 360);
                // Only the max marker recolours the saturation strip, because _CreateScolor paints
                // it at HmaxValue.
                _CreateScolor();
            }
        }

        void GridH_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            _BarHminMove = _BarHmaxMove = false;
        }

        /// <summary>
        /// True only when left, right and middle buttons are all released.
        /// </summary>
        private static bool _NoButtonPressed(System.Windows.Input.MouseEventArgs e)
        {
            return e.LeftButton == System.Windows.Input.MouseButtonState.Released
                && e.RightButton == System.Windows.Input.MouseButtonState.Released
                && e.MiddleButton == System.Windows.Input.MouseButtonState.Released;
        }

        /// <summary>
        /// Reading the properties clamps and rewrites the typed text, then SetHPos places both
        /// markers at those values.
        /// </summary>
        void BtnSetH_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            SetHPos(HminValue, HmaxValue);
        }

        void BtnSetV_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            SetVPos(VminValue, VmaxValue);
        }

        void BtnSetS_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            SetSPos(SminValue, SmaxValue);
        }

        /// <summary>
        /// Enter applies the pair of the edited channel and is marked handled so the box doesn't
        /// receive it. Every other character goes to Utility.TxtDataInput.
        /// </summary>
        void _Txt_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            if (e.Text == "\r")
            {
                e.Handled = true;
                TextBox txt = (TextBox)sender;
                if (txt == TxtHMin || txt == TxtHMax) SetHPos(HminValue, HmaxValue);
                if (txt == TxtSMin || txt == TxtSMax) SetSPos(SminValue, SmaxValue);
                if (txt == TxtVMin || txt == TxtVMax) SetVPos(VminValue, VmaxValue);
            }
            else
            {
                Utility.TxtDataInput(sender, e);
            }
        }

        /// <summary>
        /// Each property goes through _Limit, so a read also rewrites its box with the clamped
        /// value. V and S run 0..255, H runs 0..360.
        /// </summary>
        internal int VminValue { get { return _Limit(TxtVMin, 255); } }

        internal int VmaxValue { get { return _Limit(TxtVMax, 255); } }

        internal int SminValue { get { return _Limit(TxtSMin, 255); } }

        internal int SmaxValue { get { return _Limit(TxtSMax, 255); } }

        internal int HminValue { get { return _Limit(TxtHMin, 360); } }

        internal int HmaxValue { get { return _Limit(TxtHMax, 360); } }

        /// <summary>
        /// Parses the text as int and clamps it to 0.._Max, e.g. "300" with max 255 gives 255 and
        /// "-5" gives 0. Text that fails to parse or overflows int gives 0. The result is written
        /// back to the box.
        /// </summary>
        int _Limit(TextBox _Text, int _Max)
        {
            int iResul;
            try
            {
                iResul = int.Parse(_Text.Text);
                if (iResul < 0) iResul = 0;
                if (iResul > _Max) iResul = _Max;
            }
            catch
            {
                iResul = 0;
            }
            _Text.Text = iResul.ToString();
            return iResul;
        }

        /// <summary>
        /// Turns a value on a 0.._MaxVal scale into an x position: hue 90 on a 720-wide grid gives
        /// 180. The box shows Convert.ToInt32 of the value, which rounds halves to even (127.5
        /// shows 128, 126.5 shows 126). Each call repaints the result strip and raises DataChanged
        /// once.
        /// </summary>
        void _MoveBar(Line _Line, double _Value, TextBox _Txt, double _Width, double _MaxVal)
        {
            double _Position = _Width * _Value / _MaxVal;
            _Line.X1 = _Position;
            _Line.X2 = _Line.X1;
            _Txt.Text = Convert.ToInt32(_Value).ToString();
            _CreateFinalColor();
            RaiseEventDataChanged();
        }

        /// <summary>
        /// Handlers receive null as the EventArgs.
        /// </summary>
        internal void RaiseEventDataChanged()
        {
            if (DisableEventDataChanged) return;
            if (DataChanged != null) DataChanged(this, null);
        }

        /// <summary>
        /// Paints the 256 result lines by stepping H, S and V linearly from min to max. If hue min
        /// is 0 and max is above 320, the start becomes 320, so 0..340 runs 320..340 in steps of
        /// 20/256. S and V are divided by 256, so S 0..255 starts at 0 and steps by 255/65536 per
        /// line.
        /// </summary>
        void _CreateFinalColor()
        {
            double H;
            double S;
            double V;
            byte R;
            byte G;
            byte B;
            int _HmaxValue = HmaxValue;
            int _HminValue = HminValue;
            if (_HminValue == 0 && _HmaxValue > 320) _HminValue = 320;
            double _DeltaH = Math.Abs(_HmaxValue - _HminValue);
            _DeltaH /= 256.0;
            double _H = _HminValue;
            double _Cmax = SmaxValue;
            _Cmax /= 256;
            double _Cmin = SminValue;
            _Cmin /= 256;
            double _DeltaS = _Cmax - _Cmin;
            _DeltaS /= 256;
            double _S = _Cmin;
            double _Vmax = VmaxValue;
            _Vmax /= 256;
            double _Vmin = VminValue;
            _Vmin /= 256;
            double _DeltaV = _Vmax - _Vmin;
            _DeltaV /= 256;
            double _V = _Vmin;

            for (int j = 0; j < 256; j++)
            {
                H = _H;
                S = _S;
                V = _V;
                HSVtoRGB(out R, out G, out B, H, S, V);
                SolidColorBrush br = new SolidColorBrush();
                br.Color = System.Windows.Media.Color.FromRgb(R, G, B);
                _LineResult[j].Stroke = br;
                _H += _DeltaH;
                _S += _DeltaS;
                _V += _DeltaV;
            }
        }

        /// <summary>
        /// Crossed values raise max to min, e.g. (200, 100) becomes (200, 200). The min marker
        /// moves first, and its repaint still reads the old max text; the second move repaints with
        /// both values. DataChanged fires twice, then the saturation strip is recoloured for the
        /// new max hue.
        /// </summary>
        internal void SetHPos(double _ValueHmin, double _ValueHmax)
        {
            if (_ValueHmin > _ValueHmax) _ValueHmax = _ValueHmin;
            _ValueHmin = Math.Round(_ValueHmin, 1);
            _ValueHmax = Math.Round(_ValueHmax, 1);
            _MoveBar(BarHMin, _ValueHmin, TxtHMin, GridH.ActualWidth, 360);
            _MoveBar(BarHMax, _ValueHmax, TxtHMax, GridH.ActualWidth, 360);
            _CreateScolor();
        }

        /// <summary>
        /// Same crossed-range rule as SetHPos, without rounding. DataChanged fires once per marker.
        /// </summary>
        internal void SetSPos(int _ValueSmin, int _ValueSmax)
        {
            if (_ValueSmin > _ValueSmax) _ValueSmax = _ValueSmin;
            _MoveBar(BarSMin, _ValueSmin, TxtSMin, GridS.ActualWidth, 255);
            _MoveBar(BarSMax, _ValueSmax, TxtSMax, GridS.ActualWidth, 255);
        }

        internal void SetVPos(int _ValueVmin, int _ValueVmax)
        {
            if (_ValueVmin > _ValueVmax) _ValueVmax = _ValueVmin;
            _MoveBar(BarVMin, _ValueVmin, TxtVMin, GridV.ActualWidth, 255);
            _MoveBar(BarVMax, _ValueVmax, TxtVMax, GridV.ActualWidth, 255);
        }

        /// <summary>
        /// Each 4-pixel marker sits half its thickness in from the edge so it shows fully: min at x
        /// = 2, max at width − 2. Markers are the last children added to row 0, so they render
        /// above the strip lines and take the mouse clicks there.
        /// </summary>
        void _CreateBars()
        {
            BarHMin = new Line();
            BarHMin.StrokeThickness = 4;
            double _ActualHeight = GridH.ActualHeight;
            double _ActualWidth = GridH.ActualWidth;
            BarHMin.Stroke = System.Windows.Media.Brushes.Black;
            BarHMin.X1 = BarHMin.StrokeThickness / 2;
            BarHMin.Y1 = 0;
            BarHMin.X2 = BarHMin.X1;
            BarHMin.Y2 = _ActualHeight;
            Grid.SetRow(BarHMin, 0);
            GridH.Children.Add(BarHMin);
            BarHMax = new Line();
            BarHMax.StrokeThickness = 4;
            BarHMax.Stroke = System.Windows.Media.Brushes.Black;
            BarHMax.X1 = _ActualWidth - BarHMax.StrokeThickness / 2;
            BarHMax.Y1 = 0;
            BarHMax.X2 = BarHMax.X1;
            BarHMax.Y2 = _ActualHeight;
            Grid.SetRow(BarHMax, 0);
            GridH.Children.Add(BarHMax);
            BarSMin = new Line();
            BarSMin.StrokeThickness = 4;
            _ActualHeight = GridS.ActualHeight;
            _ActualWidth = GridS.ActualWidth;
            BarSMin.Stroke = System.Windows.Media.Brushes.Black;
            BarSMin.X1 = BarSMin.StrokeThickness / 2;
            BarSMin.Y1 = 0;
            BarSMin.X2 = BarSMin.X1;
            BarSMin.Y2 = _ActualHeight;
            Grid.SetRow(BarSMin, 0);
            GridS.Children.Add(BarSMin);
            BarSMax = new Line();
            BarSMax.StrokeThickness = 4;
            BarSMax.Stroke = System.Windows.Media.Brushes.Black;
            BarSMax.X1 = _ActualWidth - BarSMax.StrokeThickness / 2;
            BarSMax.Y1 = 0;
            BarSMax.X2 = BarSMax.X1;
            BarSMax.Y2 = _ActualHeight;
            Grid.SetRow(BarSMax, 0);
            GridS.Children.Add(BarSMax);
            BarVMin = new Line();
            BarVMin.StrokeThickness = 4;
            _ActualHeight = GridV.ActualHeight;
            _ActualWidth = GridV.ActualWidth;
            BarVMin.Stroke = System.Windows.Media.Brushes.Red;
            BarVMin.X1 = BarVMin.StrokeThickness / 2;
            BarVMin.Y1 = 0;
            BarVMin.X2 = BarVMin.X1;
            BarVMin.Y2 = _ActualHeight;
            Grid.SetRow(BarVMin, 0);
            GridV.Children.Add(BarVMin);
            BarVMax = new Line();
            BarVMax.StrokeThickness = 4;
            BarVMax.Stroke = System.Windows.Media.Brushes.Red;
            BarVMax.X1 = _ActualWidth - BarVMax.StrokeThickness / 2;
            BarVMax.Y1 = 0;
            BarVMax.X2 = BarVMax.X1;
            BarVMax.Y2 = _ActualHeight;
            Grid.SetRow(BarVMax, 0);
            GridV.Children.Add(BarVMax);
        }

        /// <summary>
        /// Must run after _CreateBars, since the marker fields are null before it.
        /// </summary>
        void _EnableEvents()
        {
            BtnSetH.Click += new System.Windows.RoutedEventHandler(BtnSetH_Click);
            BtnSetS.Click += new System.Windows.RoutedEventHandler(BtnSetS_Click);
            BtnSetV.Click += new System.Windows.RoutedEventHandler(BtnSetV_Click);
            GridH.MouseMove += new System.Windows.Input.MouseEventHandler(GridH_MouseMove);
            GridH.MouseLeave += new System.Windows.Input.MouseEventHandler(GridH_MouseLeave);
            GridS.MouseMove += new System.Windows.Input.MouseEventHandler(GridS_MouseMove);
            GridS.MouseLeave += new System.Windows.Input.MouseEventHandler(GridS_MouseLeave);
            GridV.MouseMove += new System.Windows.Input.MouseEventHandler(GridV_MouseMove);
            GridV.MouseLeave += new System.Windows.Input.MouseEventHandler(GridV_MouseLeave);
            BarHMin.MouseDown += new System.Windows.Input.MouseButtonEventHandler(BarHMin_MouseDown);
            BarHMin.MouseUp += new System.Windows.Input.MouseButtonEventHandler(BarHMin_MouseUp);
            BarHMax.MouseDown += new System.Windows.Input.MouseButtonEventHandler(BarHMax_MouseDown);
            BarHMax.MouseUp += new System.Windows.Input.MouseButtonEventHandler(BarHMax_MouseUp);
            BarSMin.MouseDown += new System.Windows.Input.MouseButtonEventHandler(BarSMin_MouseDown);
            BarSMin.MouseUp += new System.Windows.Input.MouseButtonEventHandler(BarSMin_MouseUp);
            BarSMax.MouseDown += new System.Windows.Input.MouseButtonEventHandler(BarSMax_MouseDown);
            BarSMax.MouseUp += new System.Windows.Input.MouseButtonEventHandler(BarSMax_MouseUp);
            BarVMin.MouseDown += new System.Windows.Input.MouseButtonEventHandler(BarVMin_MouseDown);
            BarVMin.MouseUp += new System.Windows.Input.MouseButtonEventHandler(BarVMin_MouseUp);
            BarVMax.MouseDown += new System.Windows.Input.MouseButtonEventHandler(BarVMax_MouseDown);
            BarVMax.MouseUp += new System.Windows.Input.MouseButtonEventHandler(BarVMax_MouseUp);
        }

        /// <summary>
        /// Places the Min, to and Max labels, both text boxes and the Set button in row 1, all
        /// centred and pushed sideways by margins of up to 320 pixels. Both boxes route typed text
        /// to _Txt_PreviewTextInput.
        /// </summary>
        void _CreateLabels(Grid _Grid, TextBox _TxtMin, TextBox _TxtMax, Button _BtnSet)
        {
            Label lblmin = new Label();
            lblmin.Content = "Min";
            lblmin.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            lblmin.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            Grid.SetRow(lblmin, 1);
            lblmin.Margin = new System.Windows.Thickness(-188, 0, 0, 0);
            _Grid.Children.Add(lblmin);

            _TxtMin.Width = 50.0;
            _TxtMin.Height = 20.0;
            _TxtMin.Tag = "0";
            _TxtMin.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            _TxtMin.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
            _TxtMin.Margin = new System.Windows.Thickness(-100, 0, 0, 0);
            _TxtMin.PreviewTextInput += new System.Windows.Input.TextCompositionEventHandler(_Txt_PreviewTextInput);
            Grid.SetRow(_TxtMin, 1);
            _Grid.Children.Add(_TxtMin);

            Label lblmax = new Label();
            lblmax.Content = "Max";
            lblmax.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            lblmax.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            Grid.SetRow(lblmax, 1);
            lblmax.Margin = new System.Windows.Thickness(188, 0, 0, 0);
            _Grid.Children.Add(lblmax);
            _TxtMax.Width = 50.0;
            _TxtMax.Height = 20.0;
            _TxtMax.Tag = "0";
            _TxtMax.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            _TxtMax.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
            _TxtMax.Margin = new System.Windows.Thickness(100, 0, 0, 0);
            _TxtMax.PreviewTextInput += new System.Windows.Input.TextCompositionEventHandler(_Txt_PreviewTextInput);
            Grid.SetRow(_TxtMax, 1);
            _Grid.Children.Add(_TxtMax);

            Label lblto = new Label();
            lblto.Content = "to";
            lblto.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            lblto.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            Grid.SetRow(lblto, 1);
            lblto.Margin = new System.Windows.Thickness(0, 0, 0, 0);
            _Grid.Children.Add(lblto);

            _BtnSet.Width = 40.0;
            _BtnSet.Height = 20.0;
            _BtnSet.Content = "Set";
            _BtnSet.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            _BtnSet.Margin = new System.Windows.Thickness(320, 0, 0, 0);
            Grid.SetRow(_BtnSet, 1);
            _Grid.Children.Add(_BtnSet);
        }

        /// <summary>
        /// Draws 360 vertical lines, one per degree, with saturation and value both 1. Each line is
        /// twice the spacing thick, so neighbours overlap without gaps.
        /// </summary>
        void _CreateHColors()
        {
            Line[] _LinesH;
            double _ActualWidth = GridH.ActualWidth;
            double _ActualHeight = GridH.ActualHeight;
            double _p = _ActualWidth / 360.0;
            _LinesH = new Line[360];
            for (double i = 0; i < 360; i++)
            {
                _LinesH[(int)i] = new Line();
                _LinesH[(int)i].X1 = i * _p;
                _LinesH[(int)i].Y1 = 0;
                _LinesH[(int)i].X2 = i * _p;
                _LinesH[(int)i].StrokeThickness = _p * 2;
                _LinesH[(int)i].Y2 = _ActualHeight;
                double H = i;
                double V = 1;
                double S = 1;
                byte R;
                byte G;
                byte B;
                HSVtoRGB(out R, out G, out B, H, V, S);
                SolidColorBrush br = new SolidColorBrush();
                br.Color = System.Windows.Media.Color.FromRgb(R, G, B);
                _LinesH[(int)i].Stroke = br;
                Grid.SetRow(_LinesH[(int)i], 0);
                GridH.Children.Add(_LinesH[(int)i]);
            }
        }

        /// <summary>
        /// Draws 255 grey lines from 0 to 254 in equal R, G and B, spaced width/255 apart.
        /// </summary>
        void _CreateVColors()
        {
            Line[] _LinesV;
            double _ActualWidth = GridV.ActualWidth;
            double _ActualHeight = GridV.ActualHeight;
            double _p = _ActualWidth / 255.0;
            _LinesV = new Line[255];
            for (double i = 0; i < 255; i++)
            {
                _LinesV[(int)i] = new Line();
                _LinesV[(int)i].X1 = i * _p;
                _LinesV[(int)i].Y1 = 0;
                _LinesV[(int)i].X2 = i * _p;
                _LinesV[(int)i].StrokeThickness = _p * 2;
                _LinesV[(int)i].Y2 = _ActualHeight;
                byte v = (byte)i;
                byte R = v;
                byte G = v;
                byte B = v;
                SolidColorBrush br = new SolidColorBrush();
                br.Color = System.Windows.Media.Color.FromRgb(R, G, B);
                _LinesV[(int)i].Stroke = br;
                Grid.SetRow(_LinesV[(int)i], 0);
                GridV.Children.Add(_LinesV[(int)i]);
            }
        }

        /// <summary>
        /// Creates 256 lines spaced width/255 apart, from x = 0 to exactly the grid width. They get
        /// their colours from _CreateFinalColor.
        /// </summary>
        void _CreateLineResult()
        {
            _LineResult = new Line[256];
            double _ActualWidth = GridHresult.ActualWidth;
            double _ActualHeight = GridHresult.ActualHeight;
            double _p = _ActualWidth / 255.0;
            for (double i = 0; i < 256; i++)
            {
                _LineResult[(int)i] = new Line();
                _LineResult[(int)i].X1 = i * _p;
                _LineResult[(int)i].Y1 = 0;
                _LineResult[(int)i].X2 = i * _p;
                _LineResult[(int)i].StrokeThickness = _p * 2;
                _LineResult[(int)i].Y2 = _ActualHeight;
                Grid.SetRow(_LineResult[(int)i], 0);
                GridHresult.Children.Add(_LineResult[(int)i]);
            }
        }

        /// <summary>
        /// Creates 256 lines spaced width/256 apart. They have no stroke until _CreateScolor first
        /// runs, from SetHPos or from dragging the hue max.
        /// </summary>
        void _CreateSline()
        {
            _LineS = new Line[256];
            double _ActualWidth = GridS.ActualWidth;
            double _ActualHeight = GridS.ActualHeight;
            double _p = _ActualWidth / 256.0;
            for (double i = 0; i < 256; i++)
            {
                _LineS[(int)i] = new Line();
                _LineS[(int)i].X1 = i * _p;
                _LineS[(int)i].Y1 = 0;
                _LineS[(int)i].X2 = i * _p;
                _LineS[(int)i].StrokeThickness = _p * 2;
                _LineS[(int)i].Y2 = _ActualHeight;
                Grid.SetRow(_LineS[(int)i], 0);
                GridS.Children.Add(_LineS[(int)i]);
            }
        }

        void _CreateScolor()
        {
            double j = 0;
            while (j < 256)
            {

                double V = 1;
                double H = HmaxValue;
                double S = j / 255.0;

                byte R;
                byte G;
                byte B;
                HSVtoRGB(out R, out G, out B, H, S, V);
                SolidColorBrush br = new SolidColorBrush();
                br.Color = System.Windows.Media.Color.FromRgb(R, G, B);
                _LineS[(int)j].Stroke = br;
                j++;
            }
        }

        /// <summary>
        /// Sector-based HSV to RGB, with H in degrees and S and V in 0..1; outputs are truncated
        /// and clamped to 0..255. For example, H 90 with S = V = 1 gives sector 1, fraction 0.5, p
        /// 0 and q 0.5, so R 127, G 255, B 0.
        /// </summary>
        private void HSVtoRGB(out byte _R, out byte _G, out byte _B, double _H, double _S, double _V)
        {
            // Zero saturation returns the grey of the given V.
            if (_S == 0.0)
            {
                _R = _G = _B = Convert.ToByte(PxGeneral.LimitValue((int)(_V * 255.0), 0, 255));
            }
            else
            {
                double p, q, t;
                int H;
                double fract;
                _H /= 60.0;
                H = (int)Math.Floor(_H);
                fract = _H - H;
                p = _V * (1.0 - _S);
                q = _V * (1.0 - _S * fract);
                t = _V * (1.0 - _S * (1.0 - fract));
                double rr;
                double gg;
                double bb;
                switch (H)
                {
                    case 0:
                        rr = _V;
                        bb = p;
                        gg = t;
                        break;
                    case 1:
                        rr = q;
                        bb = p;
                        gg = _V;
                        break;
                    case 2:
                        rr = p;
                        bb = t;
                        gg = _V;
                        break;
                    case 3:
                        rr = p;
                        gg = q;
                        bb = _V;
                        break;
                    case 4:
                        rr = t;
                        gg = p;
                        bb = _V;
                        break;
                    // Sector 5 lands here, and so does any other index, including 6 for a hue of
                    // 360.
                    default:
                        rr = _V;
                        gg = p;
                        bb = q;
                        break;
                }
                int R = PxGeneral.LimitValue((int)(rr * 255.0), 0, 255);
                int G = PxGeneral.LimitValue((int)(gg * 255.0), 0, 255);
                int B = PxGeneral.LimitValue((int)(bb * 255.0), 0, 255);
                _R = Convert.ToByte(R);
                _G = Convert.ToByte(G);
                _B = Convert.ToByte(B);
            }
        }
    }
}
