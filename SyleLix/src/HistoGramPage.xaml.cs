using System.Windows.Controls;

namespace SyleLix
{
    /// <summary>
    /// HistoGramPage: the canvas and labels HistoGram draws the frame histogram on.
    /// </summary>
    public partial class HistoGramPage : Page
    {
        private readonly MainWindow MyWindow;

        public HistoGramPage(MainWindow _MyWindow)
        {
            MyWindow = _MyWindow;
            InitializeComponent();
        }
    }
}
