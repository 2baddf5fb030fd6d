/*
 * User control for an error message, whose text can be set when it is built.
 */
using System.Windows.Controls;

namespace DorreZo.UI.MessageScreens
{
    /// <summary>
    /// Interaction logic for DRMErrorScreen.xaml
    /// </summary>
    public partial class DRMErrorScreen : UserControl
    {
        public DRMErrorScreen()
        {
            InitializeComponent();
        }

        public DRMErrorScreen(string errorText)
            : this()
        {
            // A null or empty input keeps the text defined in the markup.
            if (!string.IsNullOrEmpty(errorText))
            {
                this.ErrorText.Text = errorText;
            }
        }
    }
}
