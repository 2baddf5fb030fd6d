/*
 * Loads the PDF control's XAML markup; no other behavior is defined here.
 */
using System.Windows;
using System.Windows.Controls;

namespace DorreZo.UI.Player.VideoPlayerUI
{
    public sealed partial class PDF : UserControl
    {
        public PDF()
        {
            InitializeComponent();
        }
    }
}
