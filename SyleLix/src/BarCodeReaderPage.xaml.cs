/*
 * Page holding the barcode tab's result labels, auto-rotate checkbox and button grid, which
 * BarCodeReader fills and wires.
 */
using System.Windows;
using System.Windows.Controls;

namespace SyleLix
{
    public partial class BarCodeReaderPage : Page
    {
        private readonly MainWindow MyWindow;
        public BarCodeReaderPage(MainWindow _MyWindow)
        {
            MyWindow = _MyWindow;
            InitializeComponent();
        }
    }
}
