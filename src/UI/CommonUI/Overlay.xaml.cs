using System.Windows.Controls;

namespace DorreZo.UI.CommonUI
{
    /// <summary>
    /// Interaction logic for Overlay.xaml
    /// </summary>
    public partial class Overlay : UserControl
	{
		/// <summary>
		/// Plain container view with no code behind it.
		/// </summary>
		public Overlay()
		{
			InitializeComponent();
		}
	}
}
