/*
 * Builds a row of region controls in code inside a supplied grid: labels, four numeric text boxes
 * for X, Y, width and height, and Set, Rect and Off buttons. The class does no region work itself.
 * Clicks are forwarded through three delegate fields that the owner assigns, and each call is
 * skipped while its delegate is unassigned. The owner reads the typed values back as a Rectangle
 * with GetRegion and writes them in with SetRegionPar. Typing in every box goes through the shared
 * Utility.TxtDataInput filter.
 */
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SyleLix {
    internal class ObjectsRegion {
        private TextBox _TxtX;
        private TextBox _TxtY;
        private TextBox _TxtW;
        private TextBox _TxtH;
        private Button _Set;
        private Button _Rect;
        private Button _Disable;
        /// <summary>
        /// Receives the Rect button itself, so the handler can act on that button; SetRegionPar
        /// later restores its "Rect" caption.
        /// </summary>
        internal delegate void GetRegionByMouseD(Button Btn);
        internal GetRegionByMouseD GetRegionByMouse;
        internal delegate void SetButtonRegionD();
        internal SetButtonRegionD SetButtonRegion;
        internal delegate void DisableButtonRegionD();
        internal DisableButtonRegionD DisableButtonRegion;

        /// <summary>
        /// All controls exist once this returns, so the delegates can be assigned at any point
        /// after construction.
        /// </summary>
        internal ObjectsRegion(MainWindow _MyWindow, Grid _RegionGrid) {
            _SetRegion(_RegionGrid);
        }
        private void _Txt_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            Utility.TxtDataInput(sender, e);
        }
        private void _Set_Click(object sender, RoutedEventArgs e) {
            SetButtonRegion?.Invoke();
        }

        private void Rect_Click(object sender, RoutedEventArgs e) {
            GetRegionByMouse?.Invoke(_Rect);
        }
        /// <summary>
        /// Writes -1 into the width box before calling the owner. Any GetRegion from then on yields
        /// a rectangle of width -1 until the box is edited or SetRegionPar runs.
        /// </summary>
        private void Disable_Click(object sender, RoutedEventArgs e) {
            _TxtW.Text = "-1";
            DisableButtonRegion?.Invoke();
        }
        /// <summary>
        /// Only the Rect button is switched; Set, Off and the four text boxes keep their state.
        /// </summary>
        internal void EnableDisableButtons(bool Value) {
            _Rect.IsEnabled = Value;
        }
        /// <summary>
        /// Parses the four boxes with int.Parse. Empty text, a non-digit character or a value
        /// beyond the int range throws, and the catch returns false with Region left as an empty
        /// Rectangle. Example: boxes "10", "20", "300", "200" give Rectangle(10, 20, 300, 200) and
        /// true. Negative numbers parse, so the Off width of -1 comes back unchanged.
        /// </summary>
        internal bool GetRegion(out Rectangle Region) {
            Region = new Rectangle();
            try {
                int _X = int.Parse(_TxtX.Text);
                int _Y = int.Parse(_TxtY.Text);
                int _W = int.Parse(_TxtW.Text);
                int _H = int.Parse(_TxtH.Text);
                Region = new Rectangle(_X, _Y, _W, _H);
                return true;
            }
            catch {
                return false;
            }
        }

        /// <summary>
        /// Fills the boxes without invoking any delegate; a following GetRegion returns the same
        /// rectangle.
        /// </summary>
        internal void SetRegionPar(Rectangle Region) {
            _TxtX.Text = Region.X.ToString();
            _TxtY.Text = Region.Y.ToString();
            _TxtW.Text = Region.Width.ToString();
            _TxtH.Text = Region.Height.ToString();
            _Rect.Content = "Rect";
        }
        /// <summary>
        /// Places controls by column index: the section label in column 0, label and box pairs for
        /// X (1, 2), Y (3, 4), W (5, 6) and H (7, 8), then Set, Rect and Off in 9, 10 and 11. The
        /// grid needs twelve column definitions for these to sit apart.
        /// </summary>
        private void _SetRegion(Grid _RegionGrid) {
            Label _LblRegion = new Label();
            _LblRegion.Content = "Region";
            _LblRegion.HorizontalAlignment = HorizontalAlignment.Left;
            _LblRegion.VerticalAlignment = VerticalAlignment.Center;
            _LblRegion.Margin = new Thickness(5, 0, 0, 0);
            Grid.SetColumn(_LblRegion, 0);
            _RegionGrid.Children.Add(_LblRegion);
            Label _LblX = new Label();
            _LblX.Content = "X";
            _LblX.HorizontalAlignment = HorizontalAlignment.Center;
            _LblX.VerticalAlignment = VerticalAlignment.Center;
            Grid.SetColumn(_LblX, 1);
            _RegionGrid.Children.Add(_LblX);
            Label _LblY = new Label();
            _LblY.Content = "Y";
            _LblY.HorizontalAlignment = HorizontalAlignment.Center;
            _LblY.VerticalAlignment = VerticalAlignment.Center;
            Grid.SetColumn(_LblY, 3);
            _RegionGrid.Children.Add(_LblY);
            Label _LblW = new Label();
            _LblW.Content = "W";
            _LblW.HorizontalAlignment = HorizontalAlignment.Center;
            _LblW.VerticalAlignment = VerticalAlignment.Center;
            Grid.SetColumn(_LblW, 5);
            _RegionGrid.Children.Add(_LblW);
            Label _LblH = new Label();
            _LblH.Content = "H";
            _LblH.HorizontalAlignment = HorizontalAlignment.Center;
            _LblH.VerticalAlignment = VerticalAlignment.Center;
            Grid.SetColumn(_LblH, 7);
            _RegionGrid.Children.Add(_LblH);
            _TxtX = new TextBox();
            _TxtX.Tag = "0";
            _TxtX.HorizontalContentAlignment = HorizontalAlignment.Left;
            _TxtX.VerticalContentAlignment = VerticalAlignment.Center;
            _TxtX.HorizontalAlignment = HorizontalAlignment.Center;
            _TxtX.VerticalAlignment = VerticalAlignment.Center;
            _TxtX.Width = 60;
            // One 20-unit height is shared by the four boxes; the buttons set their own height of
            // 20.
            const int _Height = 20;
            _TxtX.Height = _Height;
            _TxtX.PreviewTextInput += _Txt_PreviewTextInput;
            Grid.SetColumn(_TxtX, 2);
            _RegionGrid.Children.Add(_TxtX);
            _TxtY = new TextBox();
            _TxtY.Tag = "0";
            _TxtY.HorizontalContentAlignment = HorizontalAlignment.Left;
            _TxtY.VerticalContentAlignment = VerticalAlignment.Center;
            _TxtY.HorizontalAlignment = HorizontalAlignment.Center;
            _TxtY.VerticalAlignment = VerticalAlignment.Center;
            _TxtY.Width = 60;
            _TxtY.Height = _Height;
            _TxtY.PreviewTextInput += _Txt_PreviewTextInput;
            Grid.SetColumn(_TxtY, 4);
            _RegionGrid.Children.Add(_TxtY);
            _TxtW = new TextBox();
            _TxtW.Tag = "0";
            _TxtW.HorizontalContentAlignment = HorizontalAlignment.Left;
            _TxtW.VerticalContentAlignment = VerticalAlignment.Center;
            _TxtW.HorizontalAlignment = HorizontalAlignment.Center;
            _TxtW.VerticalAlignment = VerticalAlignment.Center;
            _TxtW.Width = 60;
            _TxtW.Height = _Height;
            _TxtW.PreviewTextInput += _Txt_PreviewTextInput;
            Grid.SetColumn(_TxtW, 6);
            _RegionGrid.Children.Add(_TxtW);
            _TxtH = new TextBox();
            _TxtH.Tag = "0";
            _TxtH.HorizontalContentAlignment = HorizontalAlignment.Left;
            _TxtH.VerticalContentAlignment = VerticalAlignment.Center;
            _TxtH.HorizontalAlignment = HorizontalAlignment.Center;
            _TxtH.VerticalAlignment = VerticalAlignment.Center;
            _TxtH.Width = 60;
            _TxtH.Height = _Height;
            _TxtH.PreviewTextInput += _Txt_PreviewTextInput;
            Grid.SetColumn(_TxtH, 8);
            _RegionGrid.Children.Add(_TxtH);
            _Set = new Button();
            _Set.Content = "Set";
            _Set.Cursor = Cursors.Hand;
            _Set.HorizontalAlignment = HorizontalAlignment.Center;
            _Set.VerticalAlignment = VerticalAlignment.Center;
            _Set.Width = 40;
            _Set.Height = 20;
            _Set.Click += new RoutedEventHandler(_Set_Click);
            Grid.SetColumn(_Set, 9);
            _RegionGrid.Children.Add(_Set);
            _Rect = new Button();
            _Rect.Content = "Rect";
            _Rect.Cursor = Cursors.Hand;
            _Rect.HorizontalAlignment = HorizontalAlignment.Center;
            _Rect.VerticalAlignment = VerticalAlignment.Center;
            _Rect.Width = 40;
            _Rect.Height = 20;
            _Rect.Click += new RoutedEventHandler(Rect_Click);
            Grid.SetColumn(_Rect, 10);
            _RegionGrid.Children.Add(_Rect);
            _Disable = new Button();
            _Disable.Content = "Off";
            _Disable.Cursor = Cursors.Hand;
            _Disable.HorizontalAlignment = HorizontalAlignment.Center;
            _Disable.VerticalAlignment = VerticalAlignment.Center;
            _Disable.Width = 40;
            _Disable.Height = 20;
            _Disable.Click += new RoutedEventHandler(Disable_Click);
            Grid.SetColumn(_Disable, 11);
            _RegionGrid.Children.Add(_Disable);
        }
    }
}
