using System.Windows.Controls;

namespace DorreZo.UI.Player.AudioPlayerUI
{
    /// <summary>
    /// Interaction logic for fry.xaml
    /// </summary>
    public partial class Fry : UserControl
    {
        /// <summary>
        /// Placeholder audio view with no behaviour in code.
        /// </summary>
        public Fry()
        {
            InitializeComponent();
        }
    }
}
