using System.Windows;
using System.Windows.Controls;

namespace DorreZo.SolveTraPlayer.UI.MediaView
{
    /// <summary>
    /// Interaction logic for PDF.xaml
    /// </summary>
    public sealed partial class PDF : UserControl
    {
        public PDF()
        {
            InitializeComponent();
        }
    }
}
