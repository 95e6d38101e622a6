/*
 * Builds a row of WPF controls inside a Grid supplied by the caller, and the row edits one entry
 * of the camera's MatrixPar array, chosen by Target. The constructor places a label, an increment
 * box, a minus button, a slider, a plus button and a value box in columns 0 to 5. Moving the
 * slider rounds the value, shows it in the value box and writes it to MatrixPar. The buttons and
 * the Enter key only set the slider, so within this class all writes pass through that one
 * handler. Numbers are parsed and formatted with the window's NewProvider.
 */
using System;

using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Drawing.Imaging;
using System.Runtime.InteropServices.ComTypes;


using PxVisionDirector;
using NorreVo;
using System.Drawing.Printing;


namespace SyleLix
{
    class SliderCorrection
    {

        private readonly Grid SliderGrid;
        private readonly MainWindow MyWindow;
        private readonly double MinValue;
        private readonly double MaxValue;
        private readonly double DefaultInc;
        /// <summary>
        /// Index into MatrixPar that this row both reads and writes.
        /// </summary>
        private readonly int Target;
        /// <summary>
        /// Number of decimal places passed to Math.Round, both for slider changes and for typed
        /// values.
        /// </summary>
        private readonly int Round;

        private readonly TextBox TxtInc = new TextBox();
        /// <summary>
        /// Shows the current value and is also the text that SetSliderByText reads.
        /// </summary>
        internal TextBox TxtVal = new TextBox();
        private readonly Button BtnIncM = new Button();
        private readonly Button BtnIncP = new Button();
        private readonly Slider SliderValue = new Slider();

        // 建構
        internal SliderCorrection(MainWindow _MyWindow, Grid _SliderGrid, int _Target, double _MinValue, double _MaxValue, double _DefaultInc, int _Round) {
            MyWindow = _MyWindow;
            SliderGrid = _SliderGrid;
            MinValue = _MinValue;
            MaxValue = _MaxValue;
            DefaultInc = _DefaultInc;
            Target = _Target;
            Round = _Round;

            _SetLabel();
            _SetTextBox();
            _SetButton();
            // The slider is built last, and its starting Value is assigned before ValueChanged is
            // subscribed, so building the row does not write back to MatrixPar.
            _SetSlider();            
        }


        // Slider value change
        private void SliderValue_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
            // Only the copy that is shown and stored is rounded, not the slider's own Value; with
            // Round 2, a drag to 3.14159 shows and stores 3.14.
            double val = Math.Round(e.NewValue, Round);
            TxtVal.Text = val.ToString(MyWindow.NewProvider);
            MyWindow.MyVisionDirector.MyPxCamera.MatrixPar[Target] = val;
        }
        
          
        // 增減 Inc 值
        private void BtnIncP_Click(object sender, RoutedEventArgs e) {
            _SetInc(true);
        }
        private void BtnIncM_Click(object sender, RoutedEventArgs e) {
            _SetInc(false);
        }


        // 只接受小數數字
        private void _Txt_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e) {
            Utility.TxtDataInput(sender, e);
        }


        // 依 TxtVal 設定 SliderValue 值
        private void TxtVal_KeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            if (e.Key == System.Windows.Input.Key.Return) {
                SetSliderByText();
            }
        }
        
        internal void SetSliderByText() {
            try {
                // Blank or whitespace text is ignored, and text that fails to parse leaves the
                // slider unchanged because the exception is caught.
                if (TxtVal.Text.Trim() == "") return;

                double val = double.Parse(TxtVal.Text, MyWindow.NewProvider);
                val = Math.Round(val, Round);
                // Setting Value raises ValueChanged, which stores the number, and the slider
                // clamps it to Minimum and Maximum; with range 0 to 10, typing 12 stores 10.
                SliderValue.Value = val;
            } catch {
            }            
        }


        // 增減值
        private void _SetInc(bool _Sense) {
            try {
                if (TxtInc.Text.Trim() == "") return;
                double val = double.Parse(TxtInc.Text, MyWindow.NewProvider);
                if (!_Sense)
                    val = -val;
                // The step is added to the stored MatrixPar value rather than to the slider's
                // Value; with 5 stored and an increment of 0.5, minus gives 4.5, which the slider
                // then clamps and the handler rounds.
                SliderValue.Value = MyWindow.MyVisionDirector.MyPxCamera.MatrixPar[Target] + val;
            } catch {
            }
        }


        // 初始化 Slider
        private void _SetSlider() {
            SliderValue.Minimum = MinValue;
            SliderValue.Maximum = MaxValue;

            SliderValue.VerticalAlignment = VerticalAlignment.Center;
            SliderValue.Cursor = System.Windows.Input.Cursors.Hand;
            // Ticks fall every 1 unit, and SmallChange sets the arrow-key step to the same size.
            SliderValue.TickFrequency = 1;
            SliderValue.TickPlacement = TickPlacement.Both;
            SliderValue.SmallChange = 1.0;
            SliderValue.Margin = new Thickness(2, 2, 2, 2);
            // Column 3 lies between the minus button in column 2 and the plus button in column 4.
            Grid.SetColumn(SliderValue, 3);           
            SliderGrid.Children.Add(SliderValue);

            // Subscribing only after this assignment keeps the initial sync from raising the
            // write-back handler.
            SliderValue.Value = MyWindow.MyVisionDirector.MyPxCamera.MatrixPar[Target];
            SliderValue.ValueChanged += new RoutedPropertyChangedEventHandler<double>(SliderValue_ValueChanged);
        }

        // 初始化 Button
        private void _SetButton() {
            BtnIncM.Width = 30;
            BtnIncM.Height = 20;
            BtnIncM.Content = "-";
            BtnIncM.Cursor = System.Windows.Input.Cursors.Hand;
            BtnIncM.HorizontalAlignment = HorizontalAlignment.Center;
            BtnIncM.Margin = new Thickness(0, 0, 0, 0);
            Grid.SetColumn(BtnIncM, 2);
            SliderGrid.Children.Add(BtnIncM);

            BtnIncP.Width = 30;
            BtnIncP.Height = 20;
            BtnIncP.Content = "+";
            BtnIncP.Cursor = System.Windows.Input.Cursors.Hand;
            BtnIncP.HorizontalAlignment = HorizontalAlignment.Center;
            BtnIncP.Margin = new Thickness(0, 0, 0, 0);
            Grid.SetColumn(BtnIncP, 4);
            SliderGrid.Children.Add(BtnIncP);

            BtnIncM.Click += new RoutedEventHandler(BtnIncM_Click);
            BtnIncP.Click += new RoutedEventHandler(BtnIncP_Click);
        }

        // 初始化 Label
        private void _SetLabel() {
            // Caption for the increment box beside it in column 1.
            Label Lab1 = new Label();
            Lab1.Content = "Inc";
            Lab1.HorizontalAlignment = HorizontalAlignment.Center;
            Lab1.VerticalAlignment = VerticalAlignment.Center;
            Grid.SetColumn(Lab1, 0);
            Lab1.Margin = new Thickness(0, 0, 0, 0);
            SliderGrid.Children.Add(Lab1);
        }

        // 初始化 TextBox
        private void _SetTextBox() {
            TxtInc.Width = 50;
            TxtInc.Height = 20;
            TxtInc.Text = DefaultInc.ToString(MyWindow.NewProvider);
            TxtInc.Tag = "10";
            TxtInc.HorizontalAlignment = HorizontalAlignment.Center;
            TxtInc.HorizontalContentAlignment = HorizontalAlignment.Center;
            TxtInc.Margin = new Thickness(0, 0, 0, 0);
            // Both boxes share this filter, which passes each keystroke to Utility.TxtDataInput
            // before it reaches the text.
            TxtInc.PreviewTextInput += new System.Windows.Input.TextCompositionEventHandler(_Txt_PreviewTextInput);
            Grid.SetColumn(TxtInc, 1);
            SliderGrid.Children.Add(TxtInc);

            TxtVal.Width = 70;
            TxtVal.Height = 20;
            TxtVal.Tag = "-10";
            TxtVal.HorizontalAlignment = HorizontalAlignment.Center;
            TxtVal.HorizontalContentAlignment = HorizontalAlignment.Center;
            TxtVal.Margin = new Thickness(0, 0, 0, 0);
            TxtVal.PreviewTextInput += new System.Windows.Input.TextCompositionEventHandler(_Txt_PreviewTextInput);
            // Only the value box reacts to Enter; the increment box is read only when a button is
            // clicked.
            TxtVal.KeyDown += new System.Windows.Input.KeyEventHandler(TxtVal_KeyDown);
            Grid.SetColumn(TxtVal, 5);
            SliderGrid.Children.Add(TxtVal);

            // The first value shown is the raw MatrixPar entry, while later updates from the
            // slider are rounded to Round places.
            TxtVal.Text = MyWindow.MyVisionDirector.MyPxCamera.MatrixPar[Target].ToString(MyWindow.NewProvider);
        }
    }

}
