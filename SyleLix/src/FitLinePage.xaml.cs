using System.Windows.Controls;
using System.Windows.Input;


namespace SyleLix
{
    /// <summary>
    /// FitLinePage.xaml에 대한 상호 작용 논리
    /// FitLine 설정 및 FitLine 출력 데이터 디스플레이 관련 page 정의
    /// </summary>
    public partial class FitLinePage : Page
    {
        public FitLinePage(MainWindow _MyWindow)
        {
            // Named controls from the XAML exist only after this call.
            InitializeComponent();
        }

        /// <summary>
        /// Shared by every numeric text box on this page; filtering is delegated to
        /// Utility.TxtDataInput.
        /// </summary>
        private void Txt_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Utility.TxtDataInput(sender, e);
        }
    }
}
