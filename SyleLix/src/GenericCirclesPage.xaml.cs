/*
 * Code-behind for the generic circles page: it keeps a reference to the main window and builds the
 * page's controls.
 */
using System.Windows.Controls;

namespace SyleLix
{
    /// <summary>
    /// Interaction logic for GenericCirclesPage.xaml
    /// </summary>
    public partial class GenericCirclesPage : Page
    {
        private readonly MainWindow MyWindow;
        public GenericCirclesPage(MainWindow _MyWindow)
        {
            MyWindow = _MyWindow;        
            InitializeComponent();
        }
    }
}
