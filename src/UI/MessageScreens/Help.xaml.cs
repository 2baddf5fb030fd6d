/*
 * Help screen whose header shows the Help name and icon, with the escape icon visible and the help
 * icon hidden. Clicking a marked panel is turned into the matching keyboard key and handed to the
 * root container, so each click acts as that key press.
 */
using DorreZo.Utils;
using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace DorreZo.UI.MessageScreens
{
    /// <summary>
    /// Interaction logic for Help.xaml
    /// </summary>
    public partial class Help : UserControl
    {
        public Help()
        {
            InitializeComponent();

            var headerModel = new UI.CommonUI.UIHeader
            {
                ScreenName = "Help",
                IsESCIconShow = System.Windows.Visibility.Visible,
                IsHelpIconShow = System.Windows.Visibility.Collapsed,
                ScreenIconURI = Utility.GetImageFromName("ic_h_selected.png")
            };
            this.DataContext = headerModel;
        }

        /// <summary>
        /// Shared mouse-up handler for the panels. The sender must be a StackPanel, because the
        /// cast fails for any other element.
        /// </summary>
        private void OnMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            string tag = Convert.ToString(((StackPanel)sender).Tag);
            // A panel with no Tag gives an empty string here and is ignored.
            if (string.IsNullOrEmpty(tag))
                return;
            // Tags map to keys by their text, so digit tags use the D-keys, e.g. "3" becomes
            // Key.D3, and "Esc" becomes Key.Escape. Any tag not listed falls through and does
            // nothing.
            switch (tag)
            {
                case "H":
                    AppRootContainer.Instance.KeyboardKeyReceived(System.Windows.Input.Key.H);
                    break;
                case "0":
                    AppRootContainer.Instance.KeyboardKeyReceived(System.Windows.Input.Key.D0);
                    break;
                case "C":
                    AppRootContainer.Instance.KeyboardKeyReceived(System.Windows.Input.Key.C);
                    break;
                case "1":
                    AppRootContainer.Instance.KeyboardKeyReceived(System.Windows.Input.Key.D1);
                    break;
                case "F":
                    AppRootContainer.Instance.KeyboardKeyReceived(System.Windows.Input.Key.F);
                    break;
                case "3":
                    AppRootContainer.Instance.KeyboardKeyReceived(System.Windows.Input.Key.D3);
                    break;
                case "I":
                    AppRootContainer.Instance.KeyboardKeyReceived(System.Windows.Input.Key.I);
                    break;
                case "S":
                    AppRootContainer.Instance.KeyboardKeyReceived(System.Windows.Input.Key.S);
                    break;
                case "Esc":
                    AppRootContainer.Instance.KeyboardKeyReceived(Key.Escape);
                    break;
                case "W":
                    AppRootContainer.Instance.KeyboardKeyReceived(System.Windows.Input.Key.W);
                    break;
            }
        }
    }
}
