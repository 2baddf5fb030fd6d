/*
 * Error panel whose bindings come from the given LoginError; clicking one of its text blocks sends
 * the user back to a login form, chosen by that block's Tag, through ILogin.OnShowLoginUIByType.
 */
using DorreZo.Listener;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DorreZo.UI.Login
{
    /// <summary>
    /// Interaction logic for Error.xaml
    /// </summary>
    public partial class Error : UserControl
    {
        #region Private Members
        private ILogin _iLogin;
        #endregion

        #region Ctor
        public Error(ILogin iLogin, Listener.PropertyChangeListener.LoginError loginError)
        {
            InitializeComponent();
            this._iLogin = iLogin;

            // Binding
            this.DataContext = loginError;
        }
        #endregion

        #region Hadnle back to Login
        /// <summary>
        /// Handle back to login
        /// </summary>
        private void OnBackToLogin(object sender, MouseButtonEventArgs e)
        {
            // The cast assumes the sender is a TextBlock. Convert.ToString turns a null Tag into
            // an empty string, which matches no case.
            string tag = System.Convert.ToString(((TextBlock)sender).Tag);

            switch (tag)
            {
                // Both labels lead to the B2B_OFFICE365_LOGIN form, and "Add key" leads to the
                // license-key form. Any other tag does nothing.
                case "Log in":
                case "Back to log in":
                    if (_iLogin != null)
                    {
                        _iLogin.OnShowLoginUIByType("B2B_OFFICE365_LOGIN", null);
                    }
                    break;
                case "Add key":
                    if (_iLogin != null)
                    {
                        _iLogin.OnShowLoginUIByType("LICENSE_KEY_BASED_LOGIN", null);
                    }
                    break;
            }
        }
        #endregion
    }
}
