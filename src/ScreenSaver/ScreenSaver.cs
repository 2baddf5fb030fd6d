/*
 * Runs an idle watchdog that starts the player after a configured number of idle seconds and stops
 * it when input resumes. AllInputSources wraps the Win32 GetLastInputInfo call and turns it into
 * milliseconds since the last input, using a baseline captured on the first timer tick.
 * ScreenSaverManager, a lazily created singleton, polls that value every 500 ms; when the rounded
 * seconds equal ScreensaverTimeout it starts or maximizes the player, and when they read 0 while
 * the player runs it schedules a delayed dispose and minimize. StartScreenSaver begins the polling
 * and Dispose stops it.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Threading;
using DorreZo.Manager;
using DorreZo.Models.ResponseData;
using DorreZo.UI.Player;
using DorreZo.Utils;

namespace DorreZo.ScreenSaver
{
    internal class AllInputSources
    {
        /// <summary>
        /// Input stamp seen at baseline time; a different stamp later means new input has happened.
        /// </summary>
        private int _lastInputDownTime;
        /// <summary>
        /// Tick count captured at baseline; while no new input arrives it replaces the input stamp,
        /// so idle time counts from the baseline rather than from earlier input.
        /// </summary>
        private int _tickCount;

        [DllImport("User32.dll")]
        private static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);

        /// <summary>
        /// Returns idle milliseconds, or 0 when the Win32 call fails and on the baseline call. An
        /// unchanged stamp means no input since baseline, so idle time runs from the baseline tick
        /// count, e.g. baseline 100000 and now 130000 give 30000; a changed stamp clears the
        /// baseline and the real last input is used.
        /// </summary>
        public int GetLastInputTime(bool isJustStarted)
        {
            LASTINPUTINFO lastInput = new LASTINPUTINFO();
            // GetLastInputInfo needs cbSize set to the structure size before the call.
            lastInput.cbSize = (uint)Marshal.SizeOf(lastInput);
            lastInput.dwTime = 0;
            int elapsedTime = 0;

            if (GetLastInputInfo(ref lastInput))
            {
                if(isJustStarted)
                {
                    //first interval
                    //initialize start initial value
                    _tickCount = Environment.TickCount;
                    _lastInputDownTime = (int)lastInput.dwTime;
                    return 0;
                }                

                if(_lastInputDownTime == (int)lastInput.dwTime)
                {
                    lastInput.dwTime = (uint)_tickCount;
                }
                else
                {
                    // Clearing to 0 means later stamps no longer match, so the baseline is used
                    // only until the first new input after StartScreenSaver.
                    _tickCount = 0;
                    _lastInputDownTime = 0;
                }

                elapsedTime = Environment.TickCount - (int)lastInput.dwTime;

                return elapsedTime;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Mirrors the Win32 LASTINPUTINFO layout: structure size and tick count of the last input
        /// event.
        /// </summary>
        internal struct LASTINPUTINFO
        {
            public uint cbSize;
            public uint dwTime;
        }
	}

    public class ScreenSaverManager: IDisposable
    {
        private static ScreenSaverManager _screenSaver;
        /// <summary>
        /// Separate timer that defers the player shutdown by 500 ms after input is detected.
        /// </summary>
        private DispatcherTimer _PlayerDisposeTimer = new DispatcherTimer();
        private EventHandler _PlayerDisposeHandler = null;
        /// <summary>
        /// Prevents scheduling another dispose while one is pending; cleared whenever the player is
        /// started again.
        /// </summary>
        public  bool IsPlayerDisposingStarted = false;
        public  bool IsPlayerInBackground = false;
        /// <summary>
        /// Set by StartScreenSaver so the first tick captures the input baseline.
        /// </summary>
        private bool _isTimerFirstTick;
        /// <summary>
        /// While set, the input-resume branch does not stop the player; cleared once a tick reads a
        /// nonzero idle time.
        /// </summary>
        private bool _playerStartedForcefully = false;
        public bool IsStarted = false;

        /// <summary>
        /// Config read when the watchdog starts; the screen-saver branch copies the current timeout
        /// into it.
        /// </summary>
        private PlayerConfig _pc;
        public bool IsPlayerAutoStartedOnIdleMode
        {
            get;
            set;
        }
        public bool IsPlayerRunning
        {
            get;
            set;
        }

        public static ScreenSaverManager Instance
        {
            get
            {
                if (_screenSaver == null)
                    _screenSaver = new ScreenSaverManager();

                return _screenSaver;
            }
        }

        private AllInputSources _lastInputTime;
        private DispatcherTimer _screenSaverTimer;

        /// <summary>
        /// This timer is neither subscribed nor started; StartScreenSaver replaces it.
        /// </summary>
        public ScreenSaverManager()
        {
            _lastInputTime = new AllInputSources();            
            _screenSaverTimer = new DispatcherTimer();
            _screenSaverTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
        }

        /// <summary>
        /// Stops polling and drops the timer but leaves the dispose timer, IsPlayerRunning and the
        /// forced-start flag unchanged.
        /// </summary>
        public void Dispose()
        {            
            if (_screenSaverTimer != null)
            {
                _screenSaverTimer.Stop();
                _screenSaverTimer = null;
            }

            IsStarted = false;
            IsPlayerInBackground = false;
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            try
            {
                IsPlayerInBackground = true;
                int elapsed = 0;

                if (_isTimerFirstTick)
                {
                    _isTimerFirstTick = false;
                    // Seconds are rounded from milliseconds with Convert.ToInt32, which rounds
                    // halves to even, e.g. 4500 ms gives 4 and 5500 ms gives 6.
                    elapsed = Convert.ToInt32(_lastInputTime.GetLastInputTime(true) * 0.001);
                }
                else
                {
                    elapsed = Convert.ToInt32(_lastInputTime.GetLastInputTime(false)*0.001);
                }

                if (_playerStartedForcefully)
                {
                    if(elapsed > 0)
                    {
                        _playerStartedForcefully = false;
                    }
                }
                Trace.WriteLine("timer_Tick::ScreenSaver, Setp 1 " + elapsed.ToString());
                LogManager.Instance.Log("timer_Tick::ScreenSaver, Setp 1 " + elapsed.ToString(), LOG_TYPE.CONFIG);

                PlayerConfig pc = FileUtils.Instance.GetPlayerConfig();
                // Equality rather than greater-or-equal means the start fires only on a tick whose
                // rounded idle seconds match the timeout exactly, and IsPlayerRunning blocks a
                // repeat on the next matching tick.
                if (elapsed == pc.ScreensaverTimeout && !IsPlayerRunning)
                {
                    IsPlayerAutoStartedOnIdleMode = true;

                    Trace.WriteLine("timer_Tick::ScreenSaver, Setp 10 " + pc.ScreensaverTimeout.ToString());
                    LogManager.Instance.Log("timer_Tick::ScreenSaver, Setp 10 " + pc.ScreensaverTimeout.ToString(), LOG_TYPE.CONFIG);

                    IsPlayerDisposingStarted = false;
                    IsPlayerRunning = true;

                    // Screen-saver mode off starts normal playback; otherwise the player window is
                    // maximized and started without the screen-saver check.
                    if (pc != null && !pc.IsScreenSaverModeOn)//Play back will be normal on idle state
                    {
                        Trace.WriteLine("timer_Tick::ScreenSaver, Setp 2");
                        LogManager.Instance.Log("timer_Tick::ScreenSaver, Setp 2", LOG_TYPE.CONFIG);

                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            AppRootContainer.Instance.StartPlayer(null, false, true);
                        });
                    }
                    else
                    {
                        Trace.WriteLine("timer_Tick::ScreenSaver, Setp 3");
                        LogManager.Instance.Log("timer_Tick::ScreenSaver, Setp 3", LOG_TYPE.CONFIG);

                        _pc.ScreensaverTimeout = pc.ScreensaverTimeout;

                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            PlayerApp.Instance.MaximizePlayer();
                            AppRootContainer.Instance.StartPlayerWithoutScreenSaverCheck();
                        });
                    }
                }
                else if (elapsed == 0 && IsPlayerRunning && !IsPlayerDisposingStarted)
                {
                    // Reached when input is detected: idle reads 0 while the player is running and
                    // no dispose is pending.
                    IsPlayerAutoStartedOnIdleMode = false;
                    // A forcefully started player is kept; the flag is cleared only by a later
                    // nonzero idle reading.
                    if (_playerStartedForcefully)
                    {
                        Trace.WriteLine("Player is started forcefully");
                        return;
                    }

                    Trace.WriteLine("DisposePlayerHandler>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>");
                    IsPlayerDisposingStarted = true;
                    Trace.WriteLine("PlayerManager::ScreenSaver, stopping media players");
                    LogManager.Instance.Log("PlayerManager::ScreenSaver, stopping media players", LOG_TYPE.CONFIG);

                    // Dispose is deferred by 500 ms on its own timer rather than run inside this
                    // tick.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        _PlayerDisposeTimer.Interval = TimeSpan.FromMilliseconds(500);
                        _PlayerDisposeHandler = new EventHandler(DisposePlayerHandler);
                        _PlayerDisposeTimer.Tick += _PlayerDisposeHandler;
                        _PlayerDisposeTimer.Start();
                    }));
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error in screen saver timer_Tick: " + ex.Message);
                LogManager.Instance.Log("Error in screen saver timer_Tick: " + ex.Message, LOG_TYPE.CONFIG);
            }
        }

        /// <summary>
        /// When player started via automatic process
        /// But it happens to be started in screen saver mode then
        /// be should continue to play until the user remains idle after the initial manual test of screen saver
        /// </summary>
        public void PlayerStartedInScreenSaverMode()
        {
            IsPlayerDisposingStarted = false;
            IsPlayerRunning = true;
            _playerStartedForcefully = true;
        }

        /// <summary>
        /// Detaches itself first so each scheduled dispose runs once, then clears IsPlayerRunning
        /// so the next idle timeout can start the player again, disposes the current PlayerActivity
        /// if any and minimizes the player window.
        /// </summary>
        private void DisposePlayerHandler(object sender, EventArgs eventArgs)
        {
            try
            {
                if (_PlayerDisposeHandler != null)
                {
                    _PlayerDisposeTimer.Tick -= _PlayerDisposeHandler;
                    _PlayerDisposeTimer.Stop();
                }

                IsPlayerRunning = false;

                if (PlayerActivity.Instance != null)
                {
                    PlayerActivity.Instance.Dispose();
                }

                PlayerApp.Instance.MinimizePlayer();
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error in DisposePlayerHandler: " + ex.Message);
                LogManager.Instance.Log("Error in DisposePlayerHandler: " + ex.Message, LOG_TYPE.CONFIG);
            }
        }

        /// <summary>
        /// Restarts polling from scratch: tears down any previous timer, rereads the config and
        /// arms baseline capture for the first tick, so calling it again resets the idle count.
        /// </summary>
        public void StartScreenSaver()
        {
            try
            {              
                Dispose();
                _isTimerFirstTick = true;
                _pc = FileUtils.Instance.GetPlayerConfig();

                _screenSaverTimer = new DispatcherTimer();
                _screenSaverTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
                _screenSaverTimer.Tick += new EventHandler(timer_Tick);
                _screenSaverTimer.Start();
                IsStarted = true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error in starting screen saver: " + ex.Message);
                LogManager.Instance.Log("Error in starting screen saver: " + ex.Message, LOG_TYPE.CONFIG);
            }
        }
    }
}
