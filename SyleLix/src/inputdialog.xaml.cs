/*
 * Modal prompt that collects one value, either as free text (optionally limited to numbers) or
 * from a combo box list, and exposes it through Value after OK or Cancel closes the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PxVisionUtility;

namespace SyleLix
{
    /// <summary>
    /// Interaction logic for inputdialog.xaml
    /// </summary>
    public partial class InputDialog : Window
    {
        readonly MainWindow MyWindow;
        readonly bool _DecimalPoint;
        readonly bool _NegativeValue;
        readonly bool _Alphanumeric;

        /// <summary>
        /// A non-null ComboData swaps the text box for the combo and preselects its first entry, so
        /// it needs at least one item. InitValue still goes into the hidden text box.
        /// </summary>
        public InputDialog(MainWindow _MyWindow, string Title, string InitValue, bool Alphanumeric, bool DecimalPoint, bool NegativeValue, string[] ComboData)
        {
            MyWindow = _MyWindow;
            InitializeComponent();
            LblTitle.Content = Title;
            if (ComboData != null)
            {
                CmbInput.Visibility = Visibility.Visible;
                TxtInput.Visibility = Visibility.Hidden;
                for (int i = 0; i < ComboData.Length; i++)
                    CmbInput.Items.Add(ComboData[i]);
                CmbInput.Text = ComboData[0];
            }
            TxtInput.Text = InitValue;
            _DecimalPoint = DecimalPoint;
            _NegativeValue = NegativeValue;
            _Alphanumeric = Alphanumeric;
        }

        /// <summary>
        /// Alphanumeric input skips the filter; otherwise Utility.CheckIsNumeric gets the current
        /// text plus the decimal and sign flags.
        /// </summary>
        private void TxtInput_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (_Alphanumeric) return;
            TextBox Txtbx = (TextBox)sender;
            Utility.CheckIsNumeric(e, Txtbx.Text, _DecimalPoint, _NegativeValue);
        }

        public string Value { get; private set; }

        /// <summary>
        /// Cancel leaves Value empty and DialogResult false.
        /// </summary>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Value = "";
            Close();
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            if (CmbInput.Visibility == Visibility.Visible)
                Value = CmbInput.Text;
            else
                Value = TxtInput.Text.Trim();
            Close();
        }
    }
}
