namespace DorreZo.UI.MessageScreens
{
    using System.Windows.Controls;

    /// <summary>
    /// Logika interakcji dla klasy OutOfServiceHour.xaml
    /// </summary>
    public partial class OutOfServiceHour : UserControl
    {
        public OutOfServiceHour()
        {
            // Static message screen, defined entirely in XAML.
            InitializeComponent();
        }
    }
}
