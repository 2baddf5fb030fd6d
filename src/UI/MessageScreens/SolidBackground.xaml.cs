namespace DorreZo.UI.MessageScreens
{
    using System.Windows.Controls;

    /// <summary>
    /// Logika interakcji dla klasy SolidBackground.xaml
    /// </summary>
    public partial class SolidBackground : UserControl
    {
        #region Constructors

        // Public constructor used when creating an instance from code behind
        public SolidBackground()
        {
            // Plain background screen, defined entirely in XAML.
            InitializeComponent();
        }

        #endregion

    }
}
