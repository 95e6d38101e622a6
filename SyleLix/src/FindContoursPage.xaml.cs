  /*
   * Code-behind for a WPF page whose constructor only builds the controls declared in the page's
   * XAML.
   */
  using System.IO.Ports;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Media.Media3D;
  using Emgu.CV;
  using Emgu.CV.CvEnum;
  using Emgu.CV.Structure;
  using Emgu.CV.UI;
  using Emgu.CV.Util;
  using NorreVo;

  namespace SyleLix
  {

      /// <summary>
      /// Find Contours / G-code & DXF Export
      /// </summary>
      public partial class FindContoursPage : Page
      {
          public FindContoursPage(MainWindow _MyWindow)
          {
              // This must run before any code that touches the XAML-named controls, because it is
              // what creates them.
              InitializeComponent();
          }
      }
  }
