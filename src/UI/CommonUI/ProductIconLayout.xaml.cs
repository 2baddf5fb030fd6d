/*
 * Fills the product badge with the machine name and the running app's version once, when the
 * control is created.
 */
using System.Windows.Controls;
using DorreZo.Utils;

namespace DorreZo.UI.CommonUI
{
	/// <summary>
	/// Interaction logic for ProductIconLayout.xaml
	/// </summary>
	public partial class ProductIconLayout : UserControl
	{
		public ProductIconLayout()
		{
			InitializeComponent();
			License.Text = MachineUtils.MachineName;
			AppVersion.Text = PlayerApp.Instance.AppVersion;
		}
	}
}
