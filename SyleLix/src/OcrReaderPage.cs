/*
 * Presents a WPF page whose constructor only loads the content declared in its XAML through
 * InitializeComponent; the page keeps no state of its own and wires no handlers here.
 */
using Emgu.CV;
using Emgu.CV.Structure;
using NorreVo;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Color = System.Windows.Media.Color;
using Cursors = System.Windows.Input.Cursors;
using Size = System.Windows.Size;

namespace SyleLix
{
    /// <summary>
    /// OcrReaderPage.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class OcrReaderPage : Page
    {
        public OcrReaderPage(MainWindow _MyWindow)
        {
            InitializeComponent();
        }
    }
}
