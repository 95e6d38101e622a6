/*
 * Code-behind for a WPF page that loads its XAML components and passes typed text input to
 * Utility.TxtDataInput for filtering.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SyleLix
{
	public partial class ProbeLinePage : Page
	{
		public ProbeLinePage(MainWindow _MyWindow)
		{
			InitializeComponent();
		}

		// Allows to recognize only dot and digit
		private void Txt_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			Utility.TxtDataInput(sender, e);
		}
	}
}
