using System.Windows;
using System.Windows.Controls;

namespace DorreZo.UI.UIControls
{
    /// <summary>
    /// Loading indicator: an endless progress bar centred in the space it is given. Screens show
    /// and hide it through Visibility.
    /// </summary>
    public class Spinner : UserControl
    {
        public Spinner()
        {
            Content = new ProgressBar
            {
                IsIndeterminate = true,
                Width = 200,
                Height = 10,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
        }
    }
}
