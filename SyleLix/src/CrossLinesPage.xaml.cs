/*
 * WPF page code-behind that builds its controls from markup and passes each text-input preview
 * event to the shared Utility.TxtDataInput helper.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SyleLix
{
    /// <summary>
    /// CrossLinesPage.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class CrossLinesPage : Page
    {
        public CrossLinesPage()
        {
            InitializeComponent();
        }
      
        /// <summary>
        /// Preview input fires before the text reaches the sending control, so the helper sees each
        /// typed character first.
        /// </summary>
        private void Txt_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Utility.TxtDataInput(sender, e);
        }
       
    }
}
