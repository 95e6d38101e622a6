using System.Windows.Controls;

namespace SyleLix
{
    /// <summary>
    /// FindMatchPage: the controls FindMatchDetection drives; all its handlers are attached there.
    /// </summary>
    public partial class FindMatchPage : Page
    {
        private readonly MainWindow MyWindow;

        public FindMatchPage(MainWindow _MyWindow)
        {
            MyWindow = _MyWindow;
            InitializeComponent();
        }
    }
}
