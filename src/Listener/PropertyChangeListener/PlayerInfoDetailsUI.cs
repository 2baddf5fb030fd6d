/*
 * Bindable display model of player details: machine name, location, model and app version, clock,
 * IP, channel and customer names. Each of the seven string properties stores its value and raises
 * PropertyChanged with its own name on every set. A bound view therefore refreshes even when the
 * same value is assigned again.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DorreZo.Listener.PropertyChangeListener
{
    public class PlayerInfoDetailsUI : INotifyPropertyChanged
    {
		private string _machineName;
		public string MachineName
		{
			get { return _machineName; }

			set
			{
				_machineName = value;

				OnPropertyChanged("MachineName");
            }
        }

        private string _locationNameAddress;
        public string LocationNameAddress
        {
            get { return _locationNameAddress; }

            set
            {
                _locationNameAddress = value;

                OnPropertyChanged("LocationNameAddress");
            }
        }

        private string _modelAppVersion;
        public string ModelAppVersion
        {
            get { return _modelAppVersion; }

            set
            {
                _modelAppVersion = value;

                OnPropertyChanged("ModelAppVersion");
            }
        }

        private string _clock;
        /// <summary>
        /// Holds whatever text the caller sets; no time is read or formatted here.
        /// </summary>
        public string Clock
        {
            get { return _clock; }

            set
            {
                _clock = value;

                OnPropertyChanged("Clock");
            }
        }

        private string _machineIP;

        public string MachineIP
        {
            get { return _machineIP; }
            set
            {
                _machineIP = value;

                OnPropertyChanged("MachineIP");
            }
        }

        private string _channelName;

        public string ChannelName
        {
            get { return _channelName; }
            set
            {
                _channelName = value;

                OnPropertyChanged("ChannelName");
            }
        }

        private string _customerName;

        public string CustomerName
        {
            get { return _customerName; }
            set
            {
                _customerName = value;

                OnPropertyChanged("CustomerName");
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
