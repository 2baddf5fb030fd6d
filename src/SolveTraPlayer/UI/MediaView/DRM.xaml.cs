/*
 * Hosts a XAML-defined user control whose code-behind only loads its markup in the constructor; it
 * holds no playback logic.
 */
using DorreZo.Listener;
using DorreZo.Manager;
using DorreZo.Models.ResponseData;
using System.Windows;
using System.Windows.Controls;

namespace DorreZo.SolveTraPlayer.UI.MediaView
{
    /// <summary>
    /// Interaction logic for DRM.xaml
    /// </summary>
    public sealed partial class DRM : UserControl
    {
        public DRM()
        {
            InitializeComponent();
        }
    }
}
