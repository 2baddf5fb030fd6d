/*
 * Message screen user control with no behaviour beyond loading its markup.
 */
using System.Windows.Controls;

namespace DorreZo.UI.MessageScreens
{
    /// <summary>
    /// Interaction logic for GarvevioServerNotConnected.xaml
    /// </summary>
    public partial class GarvevioServerNotConnected : UserControl
    {
        public GarvevioServerNotConnected()
        {
            InitializeComponent();
        }
    }
}
