/*
 * Lets the single-point probe page's text boxes filter typed characters through the shared Utility
 * input filter.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SyleLix
{
    /// <summary>
    /// Logica di interazione per PageProbeSinglePoint.xaml
    /// </summary>
    public partial class ProbeSinglePointPage : System.Windows.Controls.Page
    {
        
        public ProbeSinglePointPage(MainWindow _MyWindow)
        {
            InitializeComponent();
        }
        /// <summary>
        /// Hooked to PreviewTextInput, so Utility.TxtDataInput sees each character before the text
        /// box takes it.
        /// </summary>
        private void Txt_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Utility.TxtDataInput(sender, e);
        }
       
    }
}
