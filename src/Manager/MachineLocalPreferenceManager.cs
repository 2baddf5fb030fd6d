/*
 * Keeps a set of machine-level player settings in memory and mirrors them to one preference file
 * through FileUtils, as a singleton created on first access to Instance. The constructor loads the
 * file, so the fields hold stored values before any property is read. Each setter stores its value
 * and then rewrites the whole file with all thirteen fields, so every assignment costs one file
 * write. A getter whose field still looks unset (zero or less, false, or empty text) calls the
 * read first.
 */
using DorreZo.Models;
using static DorreZo.Models.NetworkStatus;
using DorreZo.Utils;
using System;

namespace DorreZo.Manager
{
    public class MachineLocalPreferenceManager
    {
        private static MachineLocalPreferenceManager _instance = null;
        /// <summary>
        /// The fields hold the live values, and the file is only a copy of them. Numeric fields use
        /// zero or less to mean not yet known, which is what makes their getters try the file.
        /// </summary>
        private double _authToken = 0;
        private DateTime _lastHeartbeat;
        private bool _isPlayerAudio = false;
        private bool _isLiveOverride = false;
        private bool _isAlertMode = false;
        private bool _isActualLSHR24_7 = false;
        private string _loginType;
        private string _machineName;
        private int _lastPlayedIndex;
        private long _lastValidDatetime = 0;
        private long _lastAppUpdateAttemptTime = 0;
        private int _appUpdateFailedAttemptCount = 0;
        /// <summary>
        /// Network status is kept as the enum's int value so it can be written to the file as a
        /// plain number; NWStatus converts in both directions.
        /// </summary>
        private int _nwStatus = 0;

        public double AuthToken
        {
            get
            {
                // Zero or less counts as unset. After the first load or write, this read returns
                // at once, so a token really stored as 0 simply stays 0.
                if (_authToken <= 0)
                {
                    ReadMachineLocalPreference();
                }
                return _authToken;
            }
            set
            {
                _authToken = value;
                WriteMachineLocalPreference();
            }
        }

        public DateTime LastHeartbeat
        {
            get
            {
                if (_lastHeartbeat == null)
                {
                    ReadMachineLocalPreference();
                }
                return _lastHeartbeat;
            }
            set
            {
                _lastHeartbeat = value;
                WriteMachineLocalPreference();
            }
        }

        public bool IsPlayerAudio
        {
            get
            {
                // False counts as unset here, so reading a false value calls the read each time.
                // That call is a no-op after the first load or write.
                if (!_isPlayerAudio)
                {
                    ReadMachineLocalPreference();
                }
                return _isPlayerAudio;
            }
            set
            {
                _isPlayerAudio = value;
                WriteMachineLocalPreference();
            }
        }

        public bool IsLiveOverride
        {
            get
            {
                if (!_isLiveOverride)
                {
                    ReadMachineLocalPreference();
                }
                return _isLiveOverride;
            }
            set
            {
                _isLiveOverride = value;
                WriteMachineLocalPreference();
            }
        }

        public bool IsActualLSHR24_7
        {
            get
            {
                if (!_isActualLSHR24_7)
                {
                    ReadMachineLocalPreference();
                }
                return _isActualLSHR24_7;
            }
            set
            {
                _isActualLSHR24_7 = value;
                WriteMachineLocalPreference();
            }
        }

        public bool IsAlertMode
        {
            get
            {
                if (!_isAlertMode)
                {
                    ReadMachineLocalPreference();
                }
                return _isAlertMode;
            }
            set
            {
                _isAlertMode = value;
                WriteMachineLocalPreference();
            }
        }

        public string LoginType
        {
            get
            {
                if (string.IsNullOrEmpty(_loginType))
                {
                    ReadMachineLocalPreference();
                }
                return _loginType;
            }
            set
            {
                _loginType = value;
                WriteMachineLocalPreference();
            }
        }

        public string MachineName
        {
            get
            {
                if (string.IsNullOrEmpty(_machineName))
                {
                    ReadMachineLocalPreference();
                }
                return _machineName;
            }
            set
            {
                _machineName = value;
                WriteMachineLocalPreference();
            }
        }

        public int LastPlayedIndex
        {
            get
            {
                // An index of 0 also triggers the read, so 0 and not-yet-loaded look the same
                // here. The value returned is whatever the field holds afterwards.
                if (_lastPlayedIndex <= 0)
                {
                    ReadMachineLocalPreference();
                }
                return _lastPlayedIndex;
            }
            set
            {
                _lastPlayedIndex = value;
                WriteMachineLocalPreference();
            }
        }

        public long LastValidDatetime
        {
            get
            {
                if (_lastValidDatetime <= 0)
                {
                    ReadMachineLocalPreference();
                }
                return _lastValidDatetime;
            }
            set
            {
                _lastValidDatetime = value;
                WriteMachineLocalPreference();
            }
        }

        public long LastAppUpdateAttemptTime
        {
            get
            {
                if (_lastAppUpdateAttemptTime <= 0)
                {
                    ReadMachineLocalPreference();
                }
                return _lastAppUpdateAttemptTime;
            }
            set
            {
                _lastAppUpdateAttemptTime = value;
                WriteMachineLocalPreference();
            }
        }

        public int AppUpdateFailedAttemptCount
        {
            get
            {
                if (_appUpdateFailedAttemptCount <= 0)
                {
                    ReadMachineLocalPreference();
                }
                return _appUpdateFailedAttemptCount;
            }
            set
            {
                _appUpdateFailedAttemptCount = value;
                WriteMachineLocalPreference();
            }
        }

        public NetworkStatusID NWStatus
        {
            get
            {
                if (_nwStatus <= 0)
                {
                    ReadMachineLocalPreference();
                }
                NetworkStatusID nwStatus;
                // The stored int is turned into text and parsed back into NetworkStatusID. UNKNOWN
                // is returned only if that parse fails.
                if (Enum.TryParse(Convert.ToString(_nwStatus), out nwStatus))
                {
                    return nwStatus;
                }

                return NetworkStatusID.UNKNOWN;
            }
            set
            {
                // The value is kept as the enum's number, then the whole file is rewritten.
                _nwStatus = (int)value;
                WriteMachineLocalPreference();
            }
        }

        /// <summary>
        /// This is the object exchanged with the file. It stays null if the file read yields
        /// nothing, so getters keep retrying the file until a setter creates it in
        /// WriteMachineLocalPreference.
        /// </summary>
        private MachineLocalPreference _machineLocalPreference;
        private readonly object _machineLocalPreferenceLock = new object();

        public static MachineLocalPreferenceManager Instance
        {
            get
            {
                // The instance is created on first access and kept for the life of the process.
                // Creating it loads the file.
                if (_instance == null)
                {
                    _instance = new MachineLocalPreferenceManager();
                }
                return _instance;
            }
        }

        private MachineLocalPreferenceManager()
        {
            // Loading here means a new instance already holds the stored values, so the getters'
            // own read calls normally return at once.
            ReadMachineLocalPreference();
        }

        /// <summary>
        /// Reads the file only until it has been read or written once. From then on the fields in
        /// memory are as new as the file or newer, so a read would only bring back older values.
        /// Reads and writes take one lock, so a first read cannot land after a write.
        /// </summary>
        private void ReadMachineLocalPreference()
        {
            lock (_machineLocalPreferenceLock)
            {
                if (_machineLocalPreference != null)
                {
                    return;
                }
                // A null result leaves every field at its default and _machineLocalPreference
                // still null.
                _machineLocalPreference = FileUtils.Instance.ReadFile<MachineLocalPreference>(FileUtils.FILENAME_LOCAL_PREFERENCE);
                if (_machineLocalPreference != null)
                {
                    // Copies every stored value into the fields, which then become the values the
                    // getters hand out.
                    _authToken = _machineLocalPreference.AuthToken;
                    _isPlayerAudio = _machineLocalPreference.IsPlayerAudio;
                    _lastHeartbeat = _machineLocalPreference.LastHeartbeat;
                    _loginType = _machineLocalPreference.LoginType;
                    _machineName = _machineLocalPreference.MachineName;
                    _isLiveOverride = _machineLocalPreference.IsLiveOverride;
                    _isAlertMode = _machineLocalPreference.IsAlertMode;
                    _lastPlayedIndex = _machineLocalPreference.LastPlayedIndex;
                    _lastValidDatetime = _machineLocalPreference.LastValidDatetime;
                    _isActualLSHR24_7 = _machineLocalPreference.IsActualLSHR24_7;
                    _appUpdateFailedAttemptCount = _machineLocalPreference.AppUpdateFailedAttemptCount;
                    _lastAppUpdateAttemptTime = _machineLocalPreference.LastAppUpdateAttemptTime;
                    _nwStatus = _machineLocalPreference.NwStatus;
                }
            }
        }

        private void WriteMachineLocalPreference()
        {
            lock (_machineLocalPreferenceLock)
            {
                // Creating the object here when the file gave nothing also ends the getters'
                // retries of the file read.
                if (_machineLocalPreference == null)
                {
                    _machineLocalPreference = new MachineLocalPreference();
                }
                // All thirteen fields are copied, not just the one that changed, so the file
                // always holds the complete current state. For example, setting MachineName also
                // saves the current AuthToken and NWStatus.
                _machineLocalPreference.AuthToken = _authToken;
                _machineLocalPreference.IsPlayerAudio = _isPlayerAudio;
                _machineLocalPreference.LastHeartbeat = _lastHeartbeat;
                _machineLocalPreference.LoginType = _loginType;
                _machineLocalPreference.MachineName = _machineName;
                _machineLocalPreference.IsLiveOverride = _isLiveOverride;
                _machineLocalPreference.IsAlertMode = _isAlertMode;
                _machineLocalPreference.LastPlayedIndex = _lastPlayedIndex;
                _machineLocalPreference.LastValidDatetime = _lastValidDatetime;
                _machineLocalPreference.IsActualLSHR24_7 = _isActualLSHR24_7;
                _machineLocalPreference.AppUpdateFailedAttemptCount = _appUpdateFailedAttemptCount;
                _machineLocalPreference.LastAppUpdateAttemptTime = _lastAppUpdateAttemptTime;
                _machineLocalPreference.NwStatus = _nwStatus;
                // The write happens inside the lock, so two setters on different threads cannot
                // interleave their copies into the shared object or the file.
                FileUtils.Instance.WriteFile(FileUtils.FILENAME_LOCAL_PREFERENCE, _machineLocalPreference);
            }
        }
    }
}
