/*
 * Builds a full-screen dimmed loader sized to the device resolution; the string overload also
 * chains to the base constructor, shows a caption and adds 50-unit top and bottom margins.
 */
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using DorreZo.Utils;

namespace DorreZo.UI.CommonUI
{
    /// <summary>
    /// Interaction logic for LoaderOverlay.xaml
    /// </summary>
    public partial class LoaderOverlay : UserControl
    {
        public LoaderOverlay()
        {
            InitializeComponent();
            // Alpha 200 out of 255 gives black at about 78% opacity.
            LoaderRootView.Background = new SolidColorBrush(Color.FromArgb(200, 0, 0, 0));
            this.Width = Utility.GetDeviceResolution().Width;
            this.Height = Utility.GetDeviceResolution().Height;
            Loader.Visibility = Visibility.Visible;
        }

        public LoaderOverlay(string loadingText = "") : this()
        {
            LoaderRootView.Margin = new Thickness(0, 50, 0, 50);
            loadingTextView.Visibility = Visibility.Visible;
            loadingTextView.Text = loadingText;
            Loader.Visibility = Visibility.Visible;
        }
    }
}
