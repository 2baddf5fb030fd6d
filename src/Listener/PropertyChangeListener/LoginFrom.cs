/*
 * Bindable holder of a license string and an error text for a login form; each setter raises
 * PropertyChanged with the property's name, even if the value is unchanged.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DorreZo.Listener.PropertyChangeListener
{
	class LoginFrom : INotifyPropertyChanged
	{
		private string _license;
		private string _errorText;

		public string License
		{
			get { return _license; }
			set
			{
				_license = value;

				OnPropertyChanged("License");
			}
		}

		public string ErrorText
		{
			get { return _errorText; }
			set
			{
				_errorText = value;

				OnPropertyChanged("ErrorText");
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		private void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
