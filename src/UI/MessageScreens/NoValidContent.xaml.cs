namespace DorreZo.UI.MessageScreens
{
    using System.Windows.Controls;

    /// <summary>
    /// Logika interakcji dla klasy NoValidContent.xaml
    /// </summary>
    public partial class NoValidContent : UserControl
    {
        public NoValidContent()
        {
            // Static message screen with no logic beyond XAML.
            InitializeComponent();
        }
    }
}
