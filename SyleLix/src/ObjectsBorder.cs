/*
 * Builds a row of border-editing controls into a supplied WPF grid and turns their text into a
 * pixel border with a fill colour for the vision code. The constructor lays out the controls once
 * and keeps references to them in private fields. GetBorder reads those boxes back, limiting each
 * edge to the current camera frame size and each colour channel to 255, while SetBorderPar writes
 * an existing PxBorder into them. The Set and Off buttons do no work themselves and raise the two
 * delegate fields, so the owner decides what applying or disabling the border means. The colour
 * boxes refresh a swatch label as they change.
 */
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using NorreVo;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace SyleLix
{
    internal class ObjectsBorder
    {
        /// <summary>
        /// Used only to reach the camera's current frame width and height when clamping edges in
        /// GetBorder.
        /// </summary>
        private readonly MainWindow MyWindow;

        /// <summary>
        /// Edge and colour entry boxes created in _SetBorder; GetBorder and SetBorderPar assume
        /// they exist, which holds once the constructor has run.
        /// </summary>
        private TextBox _TxtLeft;
        private TextBox _TxtRight;
        private TextBox _TxtTop;
        private TextBox _TxtBtm;
        private TextBox _TxtRed;
        private TextBox _TxtGreen;
        private TextBox _TxtBlue;
        /// <summary>
        /// Swatch whose appearance Utility.SetBorderRgb updates from the three colour box texts.
        /// </summary>
        private Label   _LblBorderColor;
  
        private  Button     _Set;
        private  Button     _Disable;

        /// <summary>
        /// Callbacks raised by the Set and Off buttons; if left null, a click does only its local
        /// work, because the calls use ?.Invoke.
        /// </summary>
        internal delegate void SetButtonBorderD();
        internal delegate void DisableButtonBorderD();

        internal SetButtonBorderD SetButtonBorder;
        internal DisableButtonBorderD DisableButtonBorder;

        internal ObjectsBorder(MainWindow _MyWindow, Grid _BorderGrid)
        {
            this.MyWindow = _MyWindow;
            // Controls are built here, before any caller can reach GetBorder or SetBorderPar.
            _SetBorder(_BorderGrid);
            
        }

        /// <summary>
        /// Hooked only to the red, green and blue boxes, so editing an edge value leaves the swatch
        /// unchanged.
        /// </summary>
        private void _Txt_TextChanged(object sender, TextChangedEventArgs e)
        {
            _SetBorderColor();
        }

        private void _Disable_Click(object sender, RoutedEventArgs e)
        {
            // Set before the callback runs, so a GetBorder call made from the subscriber already
            // reads this left value.
            _TxtLeft.Text = "-1";
            DisableButtonBorder?.Invoke();
        }

        private void _Set_Click(object sender, RoutedEventArgs e)
        {
            SetButtonBorder?.Invoke();
        }

        private void _Txt_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Utility.TxtDataInput(sender, e);
        }

        /// <summary>
        /// Returns false with a default PxBorder if any read or conversion throws; otherwise fills
        /// Border with the clamped values and returns true.
        /// </summary>
        internal bool GetBorder(out PxBorder Border)
        {
            // Assigned before the try so the out parameter holds a value on the failure path too.
            Border =  new PxBorder(); 

            try
            {
                
                Border = new PxBorder();

                Int32 xLeft = Utility.CheckTxt(_TxtLeft.Text);
                Int32 xRight = Utility.CheckTxt(_TxtRight.Text);
                Int32 yTop = Utility.CheckTxt(_TxtTop.Text);
                Int32 yBtm = Utility.CheckTxt(_TxtBtm.Text);

                Int32 Red = Utility.CheckTxt(_TxtRed.Text);
                Int32 Green = Utility.CheckTxt(_TxtGreen.Text);
                Int32 Blue = Utility.CheckTxt(_TxtBlue.Text);

                // Each edge is first capped at its frame dimension: left and right at the width,
                // top and bottom at the height.
                if (xLeft > MyWindow.MyVisionDirector.MyPxCamera.CurrentFrameWidth) xLeft = (int)MyWindow.MyVisionDirector.MyPxCamera.CurrentFrameWidth;
                if (xRight > MyWindow.MyVisionDirector.MyPxCamera.CurrentFrameWidth) xRight = (int)MyWindow.MyVisionDirector.MyPxCamera.CurrentFrameWidth;
                if (yTop > MyWindow.MyVisionDirector.MyPxCamera.CurrentFrameHeight) yTop = (int)MyWindow.MyVisionDirector.MyPxCamera.CurrentFrameHeight;
                if (yBtm > MyWindow.MyVisionDirector.MyPxCamera.CurrentFrameHeight) yBtm = (int)MyWindow.MyVisionDirector.MyPxCamera.CurrentFrameHeight;

                // If both horizontal edges together exceed the width, both are reset to half the
                // width. Example: width 640, left 400, right 300 gives 700 > 640, so left and
                // right each become 320.
                Int32 XSum = xLeft + xRight;

                if (XSum > MyWindow.MyVisionDirector.MyPxCamera.CurrentFrameWidth)
                {
                    xLeft = (int)MyWindow.MyVisionDirector.MyPxCamera.CurrentFrameWidth / 2;
                    xRight = xLeft;
                }

                // Same rule vertically: with height 480, top 300 and bottom 250 sum to 550, so
                // both become 240.
                Int32 YSum = yTop + yBtm;

                if (YSum > MyWindow.MyVisionDirector.MyPxCamera.CurrentFrameHeight)
                {
                    yTop = (int)MyWindow.MyVisionDirector.MyPxCamera.CurrentFrameHeight / 2;
                    yBtm = yTop;
                }

                // Channels above 255 are capped to 255 before the colour is built.
                if (Red > 255) Red = 255;
                if (Blue > 255) Blue = 255;
                if (Green > 255) Green = 255;

               

                Border.Bottom = yBtm;
                Border.Left = xLeft;
                Border.Right = xRight;
                Border.Top = yTop;
                // Bgr takes blue first, so the channels are passed in the reverse of red, green,
                // blue order.
                Border.Color = new Bgr(Blue, Green, Red);
                return true;
            }
            catch { return false; }

        }

        private void _SetBorderColor()
        {
            // Passes the raw texts; interpreting them and colouring the label is left to
            // Utility.SetBorderRgb.
            Utility.SetBorderRgb(_TxtRed.Text, _TxtGreen.Text, _TxtBlue.Text, _LblBorderColor);
        }

        /// <summary>
        /// Writes a border into the boxes without clamping; values are clamped only when read back
        /// through GetBorder.
        /// </summary>
        internal void SetBorderPar(PxBorder Border)
        {
           
           
            // Each colour assignment can fire _Txt_TextChanged and refresh the swatch on its own.
            _TxtRed.Text = Border.Color.Red.ToString();
            _TxtGreen.Text = Border.Color.Green.ToString();
            _TxtBlue.Text = Border.Color.Blue.ToString();

            _TxtLeft.Text = Border.Left.ToString();
            _TxtRight.Text = Border.Right.ToString();
            _TxtTop.Text = Border.Top.ToString();
            _TxtBtm.Text = Border.Bottom.ToString();
            
            // Refreshes once more after all seven boxes are filled, which also covers the case
            // where no colour text changed and no TextChanged fired.
            _SetBorderColor();
        }

        /// <summary>
        /// Adds eighteen elements to columns 0 to 17 of the grid: a title label, four labelled edge
        /// boxes, three labelled colour boxes, the swatch and the Set and Off buttons. The grid
        /// should define at least 18 columns, since WPF places an index past the last column into
        /// the last one.
        /// </summary>
        private void _SetBorder(Grid _BorderGrid)
        {
            double FontSize = 11;

            Label LblBorder = new Label();
            LblBorder.Content = "Border";
            LblBorder.HorizontalAlignment = HorizontalAlignment.Left;
            LblBorder.VerticalAlignment = VerticalAlignment.Center;
            LblBorder.Margin = new Thickness(5, 0, 0, 0);

            Grid.SetColumn(LblBorder, 0);
            _BorderGrid.Children.Add(LblBorder);

            #region LEFT
            Label LblLeft = new Label();
            LblLeft.Content = "LT";
            LblLeft.FontSize = FontSize;
            LblLeft.HorizontalAlignment = HorizontalAlignment.Center;
            LblLeft.VerticalAlignment = VerticalAlignment.Center;

            Grid.SetColumn(LblLeft, 1);
            _BorderGrid.Children.Add(LblLeft);

            double TxtLRWidth = 40;

            _TxtLeft = new TextBox();
            _TxtLeft.Tag = "0";
            _TxtLeft.HorizontalContentAlignment = HorizontalAlignment.Left;
            _TxtLeft.VerticalContentAlignment = VerticalAlignment.Center;
            _TxtLeft.HorizontalAlignment = HorizontalAlignment.Center;
            _TxtLeft.VerticalAlignment = VerticalAlignment.Center;
            _TxtLeft.Width = TxtLRWidth;
            _TxtLeft.Height = 20;

            // Every entry box filters keystrokes through Utility.TxtDataInput, the same check used
            // by the detector page.
            _TxtLeft.PreviewTextInput += _Txt_PreviewTextInput;           

            Grid.SetColumn(_TxtLeft, 2);
            _BorderGrid.Children.Add(_TxtLeft);
            #endregion

            #region RIGHT
            Label LblRight = new Label();
            LblRight.FontSize = FontSize;
            LblRight.Content = "RT";
            LblRight.HorizontalAlignment = HorizontalAlignment.Center;
            LblRight.VerticalAlignment = VerticalAlignment.Center;

            Grid.SetColumn(LblRight, 3);
            _BorderGrid.Children.Add(LblRight);

            _TxtRight = new TextBox();
            _TxtRight.Tag = "0";
            _TxtRight.HorizontalContentAlignment = HorizontalAlignment.Left;
            _TxtRight.VerticalContentAlignment = VerticalAlignment.Center;
            _TxtRight.HorizontalAlignment = HorizontalAlignment.Center;
            _TxtRight.VerticalAlignment = VerticalAlignment.Center;
            _TxtRight.Width = TxtLRWidth;
            _TxtRight.Height = 20;
            _TxtRight.PreviewTextInput += _Txt_PreviewTextInput;

            Grid.SetColumn(_TxtRight, 4);
            _BorderGrid.Children.Add(_TxtRight);
            #endregion

            #region TOP

            Label LblTop = new Label();
            LblTop.FontSize = FontSize;
            LblTop.Content = "TOP";
            LblTop.HorizontalAlignment = HorizontalAlignment.Center;
            LblTop.VerticalAlignment = VerticalAlignment.Center;

            Grid.SetColumn(LblTop, 5);
            _BorderGrid.Children.Add(LblTop);
            double TxtTBWidth = 40;

            _TxtTop = new TextBox();
            _TxtTop.Tag = "0";
            _TxtTop.HorizontalContentAlignment = HorizontalAlignment.Left;
            _TxtTop.VerticalContentAlignment = VerticalAlignment.Center;
            _TxtTop.HorizontalAlignment = HorizontalAlignment.Center;
            _TxtTop.VerticalAlignment = VerticalAlignment.Center;
            _TxtTop.Width = TxtTBWidth;
            _TxtTop.Height = 20;

            _TxtTop.PreviewTextInput += _Txt_PreviewTextInput;       

            Grid.SetColumn(_TxtTop, 6);
            _BorderGrid.Children.Add(_TxtTop);
            #endregion

            #region BTM

            Label LblButtom = new Label();
            LblButtom.FontSize = FontSize;
            LblButtom.Content = "BTM";
            LblButtom.HorizontalAlignment = HorizontalAlignment.Center;
            LblButtom.VerticalAlignment = VerticalAlignment.Center;

            Grid.SetColumn(LblButtom, 7);
            _BorderGrid.Children.Add(LblButtom);



            _TxtBtm = new TextBox();
            _TxtBtm.Tag = "0";
            _TxtBtm.HorizontalContentAlignment = HorizontalAlignment.Left;
            _TxtBtm.VerticalContentAlignment = VerticalAlignment.Center;
            _TxtBtm.HorizontalAlignment = HorizontalAlignment.Center;
            _TxtBtm.VerticalAlignment = VerticalAlignment.Center;
            _TxtBtm.Width = TxtTBWidth;
            _TxtBtm.Height = 20;
            _TxtBtm.PreviewTextInput += _Txt_PreviewTextInput;

            Grid.SetColumn(_TxtBtm, 8);
            _BorderGrid.Children.Add(_TxtBtm);
            #endregion

            #region R
            Label LblR = new Label();
            LblR.Content = "R";
            LblR.HorizontalAlignment = HorizontalAlignment.Center;
            LblR.VerticalAlignment = VerticalAlignment.Center;

            Grid.SetColumn(LblR, 9);
            _BorderGrid.Children.Add(LblR);

            _TxtRed = new TextBox();
            _TxtRed.Tag = "0";
            _TxtRed.HorizontalContentAlignment = HorizontalAlignment.Left;
            _TxtRed.VerticalContentAlignment = VerticalAlignment.Center;
            _TxtRed.HorizontalAlignment = HorizontalAlignment.Center;
            _TxtRed.VerticalAlignment = VerticalAlignment.Center;
            _TxtRed.Width = TxtLRWidth;
            _TxtRed.Height = 20;
            _TxtRed.PreviewTextInput += _Txt_PreviewTextInput;
            // Colour boxes also listen for text changes to keep the swatch current; the edge boxes
            // do not.
            _TxtRed.TextChanged += _Txt_TextChanged;

            Grid.SetColumn(_TxtRed, 10);
            _BorderGrid.Children.Add(_TxtRed);
            #endregion

            #region G
            Label LblG = new Label();
            LblG.Content = "G";
            LblG.HorizontalAlignment = HorizontalAlignment.Center;
            LblG.VerticalAlignment = VerticalAlignment.Center;

            Grid.SetColumn(LblG, 11);
            _BorderGrid.Children.Add(LblG);


            _TxtGreen = new TextBox();
            _TxtGreen.Tag = "0";
            _TxtGreen.HorizontalContentAlignment = HorizontalAlignment.Left;
            _TxtGreen.VerticalContentAlignment = VerticalAlignment.Center;
            _TxtGreen.HorizontalAlignment = HorizontalAlignment.Center;
            _TxtGreen.VerticalAlignment = VerticalAlignment.Center;
            _TxtGreen.Width = TxtLRWidth;
            _TxtGreen.Height = 20;
            _TxtGreen.PreviewTextInput += _Txt_PreviewTextInput;
            _TxtGreen.TextChanged += _Txt_TextChanged;

            Grid.SetColumn(_TxtGreen, 12);
            _BorderGrid.Children.Add(_TxtGreen);
            #endregion

            #region B
            Label LblB = new Label();
            LblB.Content = "B";
            LblB.HorizontalAlignment = HorizontalAlignment.Center;
            LblB.VerticalAlignment = VerticalAlignment.Center;

            Grid.SetColumn(LblB, 13);
            _BorderGrid.Children.Add(LblB);


            _TxtBlue = new TextBox();
            _TxtBlue.Tag = "0";
            _TxtBlue.HorizontalContentAlignment = HorizontalAlignment.Left;
            _TxtBlue.VerticalContentAlignment = VerticalAlignment.Center;
            _TxtBlue.HorizontalAlignment = HorizontalAlignment.Center;
            _TxtBlue.VerticalAlignment = VerticalAlignment.Center;
            _TxtBlue.Width = TxtLRWidth;
            _TxtBlue.Height = 20;
            _TxtBlue.PreviewTextInput += _Txt_PreviewTextInput;
            _TxtBlue.TextChanged += _Txt_TextChanged;

            Grid.SetColumn(_TxtBlue, 14);
            _BorderGrid.Children.Add(_TxtBlue);
            #endregion

            #region LblBorderColor

            // Starts without content; its look comes from _SetBorderColor.
            _LblBorderColor = new Label();
            _LblBorderColor.Content = "";
            _LblBorderColor.HorizontalAlignment = HorizontalAlignment.Center;
            _LblBorderColor.VerticalAlignment = VerticalAlignment.Center;
            _LblBorderColor.Width = 40;
            _LblBorderColor.Height = 25;
            _LblBorderColor.BorderThickness = new Thickness(2);
            _LblBorderColor.BorderBrush = Brushes.Black;

            Grid.SetColumn(_LblBorderColor, 15);
            _BorderGrid.Children.Add(_LblBorderColor);
            #endregion

            #region BTN SET

            _Set = new Button();
            _Set.Content = "Set";
            _Set.Cursor = System.Windows.Input.Cursors.Hand;
            _Set.HorizontalAlignment = HorizontalAlignment.Center;
            _Set.VerticalAlignment = VerticalAlignment.Center;
            _Set.Width = 40;
            _Set.Height = 20;

            // Click only raises SetButtonBorder; the subscriber decides what to read and apply.
            _Set.Click += _Set_Click;

            Grid.SetColumn(_Set, 16);
            _BorderGrid.Children.Add(_Set);

            #endregion

            #region BTN DISABLE BORDER

            _Disable = new Button();
            _Disable.Content = "Off";
            _Disable.Cursor = System.Windows.Input.Cursors.Hand;
            _Disable.HorizontalAlignment = HorizontalAlignment.Center;
            _Disable.VerticalAlignment = VerticalAlignment.Center;
            _Disable.Width = 40;
            _Disable.Height = 20;

            // Click writes -1 into the left box and then raises DisableButtonBorder.
            _Disable.Click += _Disable_Click;

            Grid.SetColumn(_Disable, 17);
            _BorderGrid.Children.Add(_Disable);

            #endregion
        }
    }
}
