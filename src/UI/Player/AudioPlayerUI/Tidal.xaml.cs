using System.Windows.Controls;

namespace DorreZo.UI.Player.AudioPlayerUI
{
    /// <summary>
    /// Interaction logic for Tidal.xaml
    /// </summary>
    public partial class Tidal : UserControl
    {
        /// <summary>
        /// Placeholder audio view with no behaviour in code.
        /// </summary>
        public Tidal()
        {
            InitializeComponent();
        }
    }
}
