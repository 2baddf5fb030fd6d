namespace DorreZo.UI.MessageScreens
{
    using System.Windows.Controls;

    /// <summary>
    /// Logika interakcji dla klasy NoNetwork.xaml
    /// </summary>
    public partial class NoNetwork : UserControl
    {

        #region Constructors

        // Public constructor used when creating an instance from code behind
        public NoNetwork()
        {
            // Static message screen; all its content comes from XAML.
            InitializeComponent();
        }

        #endregion

    }
}
