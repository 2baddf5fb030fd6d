using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DorreZo.Manager;
using DorreZo.PopUpWindow;

namespace DorreZo.UI
{
    /// <summary>
    /// Quit prompt with two choices: Quit on the left, Cancel on the right. Left and Right select
    /// a choice, Return acts on the selected one; a click acts on the clicked one. Quit is
    /// selected when the prompt opens.
    /// </summary>
    public partial class QuitApp : UserControl
    {
        private bool _isQuitSelected = true;

        public QuitApp()
        {
            InitializeComponent();
            ToggleButton(true);
        }

        /// <summary>
        /// true selects the left choice (Quit), false the right one (Cancel).
        /// </summary>
        public void ToggleButton(bool isLeft)
        {
            _isQuitSelected = isLeft;
            QuitButton.Background = isLeft ? Brushes.DimGray : Brushes.Transparent;
            CancelButton.Background = isLeft ? Brushes.Transparent : Brushes.DimGray;
        }

        public void OnEnterClick()
        {
            if (_isQuitSelected)
            {
                Trace.WriteLine("QuitApp: quitting the player");
                LogManager.Instance.Log("QuitApp: quitting the player", 1);
                Application.Current.Shutdown();
            }
            else
            {
                BasePopUp.Instance.Dismiss(true);
            }
        }

        private void OnQuitClick(object sender, MouseButtonEventArgs e)
        {
            ToggleButton(true);
            OnEnterClick();
        }

        private void OnCancelClick(object sender, MouseButtonEventArgs e)
        {
            ToggleButton(false);
            OnEnterClick();
        }
    }
}
