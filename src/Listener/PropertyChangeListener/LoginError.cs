/*
 * Bindable view model for a login error view that raises PropertyChanged on every property set,
 * even when the value is unchanged. Some setters also set a companion property: the login-with
 * icon makes itself visible, the user ID fills the not-found text, and the second back-login text
 * fills the or-text.
 */
using DorreZo.Utils;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media.Imaging;

namespace DorreZo.Listener.PropertyChangeListener
{
	public class LoginError : INotifyPropertyChanged
	{
		/// <summary>
		/// Default icon, loaded when the object is created.
		/// </summary>
		private BitmapImage _loginTypeIconURI = Utility.GetImageFromName("omnicast.png");
		private BitmapImage _loginWithIconURI;
		private string _notFoundText;
		private string _loginUserID;
		private string _loginErrorMessage;
		private string _backLoginOne;
		private string _backLoginTwo;
		private string _orText;
		/// <summary>
		/// Starts collapsed; writing this public field directly skips the notification that the
		/// LoginWithIconVisibility property raises.
		/// </summary>
		public Visibility _loginWithIconVisibility = Visibility.Collapsed;

		public BitmapImage LoginTypeIconURI
		{
			get { return _loginTypeIconURI; }

			set
			{
				_loginTypeIconURI = value;

				OnPropertyChanged("LoginTypeIconURI");
			}
		}

		public BitmapImage LoginWithIconURI
		{
			get { return _loginWithIconURI; }

			set
			{
				_loginWithIconURI = value;
				// Any assignment, even null, makes the icon visible, and listeners see the
				// visibility change before the LoginWithIconURI change.
				LoginWithIconVisibility = Visibility.Visible;

				OnPropertyChanged("LoginWithIconURI");
			}
		}

		public string NotFoundText
		{
			get { return _notFoundText; }

			set
			{
				_notFoundText = value;

				OnPropertyChanged("NotFoundText");
			}
		}

		public string LoginUserID
		{
			get { return _loginUserID; }

			set
			{
				_loginUserID = value;

				OnPropertyChanged("LoginUserID");
				// Sets the fixed text on every ID change, after the ID notification.
				NotFoundText = "Not Found";
			}
		}

		public string LoginErrorMessage
		{
			get { return _loginErrorMessage; }

			set
			{
				_loginErrorMessage = value;

				OnPropertyChanged("LoginErrorMessage");
			}
		}

		public string BackLoginOne
		{
			get { return _backLoginOne; }

			set
			{
				_backLoginOne = value;

				OnPropertyChanged("BackLoginOne");
			}
		}

		public string BackLoginTwo
		{
			get { return _backLoginTwo; }

			set
			{
				_backLoginTwo = value;
				// Sets the fixed separator text before this property's own notification.
				OrText = "Or";

				OnPropertyChanged("BackLoginTwo");
			}
		}

		public string OrText
		{
			get { return _orText; }

			set
			{
				_orText = value;

				OnPropertyChanged("OrText");
			}
		}

		public Visibility LoginWithIconVisibility
		{
			get { return _loginWithIconVisibility; }

			set
			{
				_loginWithIconVisibility = value;

				OnPropertyChanged("LoginWithIconVisibility");
			}
		}


		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Does nothing when no handler is attached.
		/// </summary>
		private void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
