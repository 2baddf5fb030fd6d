/*
 * Shows the machine name, model and serial number from MachineUtils, under a header with ESC and
 * help icons that serves as the DataContext.
 */
namespace DorreZo.UI.MessageScreens
{
    using DorreZo.Utils;
    using System.Windows.Controls;
    using System.Windows.Media;
    using DorreZo.UI.CommonUI;

    /// <summary>
    /// Logika interakcji dla klasy PlayerInfo.xaml
    /// </summary>
    public partial class PlayerInfo : UserControl
    {
        // Public constructor used when creating an instance from code behind
        public PlayerInfo()
        {
            InitializeComponent();
            
            MachineName.Text = MachineUtils.MachineName;
            MachineModel.Text = MachineUtils.MachineModel;
            MachineSerial.Text = MachineUtils.SerialNO;

            var header = new UIHeader
            {
                ScreenName = "Player Info",
                IsESCIconShow = System.Windows.Visibility.Visible,
                IsHelpIconShow = System.Windows.Visibility.Visible,
                ScreenIconURI = Utils.Utility.GetImageFromName("ic_1_selected.png")
        };

            DataContext = header;

            // Black with alpha 100 of 255 gives a semi-transparent dark backdrop.
            Root.Background = new SolidColorBrush(Color.FromArgb(100, 0, 0, 0));
        }

    }
}
