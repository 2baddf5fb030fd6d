using System.Windows.Controls;

namespace DorreZo.UI.CommonUI
{
    /// <summary>
    /// Interaction logic for QuarterWindowLayout.xaml
    /// </summary>
    public partial class QuarterWindowLayout : UserControl
    {
        /// <summary>
        /// Layout view with no code behind it.
        /// </summary>
        public QuarterWindowLayout()
        {
            InitializeComponent();
        }
    }
}
