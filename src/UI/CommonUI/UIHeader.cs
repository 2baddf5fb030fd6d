/*
 * Holds the screen header's bindable values: title, icon and its width, three icon visibility
 * flags, and the exit button's opacity and enabled state. Every setter stores the value and raises
 * PropertyChanged with the property's name so WPF bindings refresh; no equality check is made, so
 * assigning the same value still notifies.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media.Imaging;

namespace DorreZo.UI.CommonUI
{
    public class UIHeader : INotifyPropertyChanged
	{
		private string _screenName;
		public string ScreenName
		{
			get
			{
				return _screenName;
			}
			set
			{
				this._screenName = value;
				// The string must match the property name exactly or bound controls won't refresh.
				OnPropertyChanged("ScreenName");
			}
		}

		private BitmapImage _screenIconURI;
		public BitmapImage ScreenIconURI
		{
			get
			{
				return this._screenIconURI;
			}
			set
			{
				this._screenIconURI = value;
				OnPropertyChanged("ScreenIconURI");
			}
		}

		/// <summary>
		/// Defaults are an icon width of 100, all three icons visible, and the exit button enabled
		/// at 0.9 opacity.
		/// </summary>
		private double _screenIconWidth = 100;
		public double ScreenIconWidth
		{
			get
			{
				return _screenIconWidth;
			}
			set
			{
				this._screenIconWidth = value;
				OnPropertyChanged("ScreenIconWidth");
			}
		}

		private Visibility _isHelpIconShow = Visibility.Visible;
		public Visibility IsHelpIconShow
		{
			get
			{
				return _isHelpIconShow;
			}
			set
			{
				this._isHelpIconShow = value;
				OnPropertyChanged("IsHelpIconShow");
			}
		}

		private Visibility _isESCIconShow = Visibility.Visible;
		public Visibility IsESCIconShow
		{
			get
			{
				return _isESCIconShow;
			}
			set
			{
				this._isESCIconShow = value;
				OnPropertyChanged("IsESCIconShow");
			}
		}

		private Visibility _isLogoutIconShow = Visibility.Visible;
		public Visibility IsLogoutIconShow
		{
			get
			{
				return _isLogoutIconShow;
			}
			set
			{
				this._isLogoutIconShow = value;
				OnPropertyChanged("IsLogoutIconShow");
			}
		}

		private double _appExitButtonOpacity = 0.9;
		public double AppExitButtonOpacity
		{
			get
			{
				return _appExitButtonOpacity;
			}
			set
			{
				this._appExitButtonOpacity = value;
				OnPropertyChanged("AppExitButtonOpacity");
			}
		}

		private bool _appExitButtonEnable = true;
		public bool AppExitButtonEnable
		{
			get
			{
				return _appExitButtonEnable;
			}
			set
			{
				this._appExitButtonEnable = value;
				OnPropertyChanged("AppExitButtonEnable");
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// The event is read when raised; with no subscribers the call does nothing.
		/// </summary>
		private void OnPropertyChanged(string propertyName)
		{
			if (this.PropertyChanged != null)
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
