/*
 * Code-behind for the generic lines page: it keeps a reference to the main window and builds the
 * page's controls.
 */
using System.Windows.Controls;

namespace SyleLix
{
    /// <summary>
    /// Interaction logic for GenericLinesPage.xaml
    /// </summary>
    public partial class GenericLinesPage : Page
    {
        private readonly MainWindow MyWindow;
        public GenericLinesPage(MainWindow _MyWindow)
        {
            MyWindow = _MyWindow;        
            InitializeComponent();
        }
    }
}
