// Stand-in for CefSharp and CefSharp.Wpf (the Chromium browser control). Nothing is rendered and
// no script runs: the control shows its address as text and, once it is in the window, reports a
// finished load of its main frame, so the code that waits for a page moves on. Its events come on
// the control's UI thread.
using System;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace CefSharp
{
    public class CefSettingsBase
    {
        public string CachePath { get; set; }

        public string BrowserSubprocessPath { get; set; }
    }

    public interface IBrowserProcessHandler
    {
    }

    public static class Cef
    {
        public static bool Initialize(CefSettingsBase settings, bool performDependencyCheck, IBrowserProcessHandler browserProcessHandler)
        {
            return true;
        }
    }

    public interface IFrame
    {
        bool IsMain { get; }

        void ExecuteJavaScriptAsync(string code);
    }

    public interface IBrowser
    {
        IFrame MainFrame { get; }
    }

    public class FrameLoadEndEventArgs : EventArgs
    {
        public FrameLoadEndEventArgs(IBrowser browser, IFrame frame)
        {
            Browser = browser;
            Frame = frame;
        }

        public IBrowser Browser { get; }

        public IFrame Frame { get; }
    }

    public class LoadErrorEventArgs : EventArgs
    {
        public LoadErrorEventArgs(int errorCode)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; }
    }

    public class LoadingStateChangedEventArgs : EventArgs
    {
        public LoadingStateChangedEventArgs(bool isLoading)
        {
            IsLoading = isLoading;
        }

        public bool IsLoading { get; }
    }

    public class JavascriptResponse
    {
        public bool Success { get; set; }

        public object Result { get; set; }
    }
}

namespace CefSharp.Wpf
{
    public class CefSettings : CefSettingsBase
    {
    }

    public class ChromiumWebBrowser : ContentControl, IDisposable
    {
        private string _address;
        private bool _isBrowserCreated;
        private readonly Browser _browser = new Browser();

        public ChromiumWebBrowser()
        {
            Loaded += (sender, args) =>
            {
                // As with the real control, the browser starts when first shown, not before.
                if (!_isBrowserCreated)
                {
                    _isBrowserCreated = true;
                    Load();
                }
            };
        }

        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;

        /// <summary>
        /// Nothing is fetched, so no load fails.
        /// </summary>
        public event EventHandler<LoadErrorEventArgs> LoadError { add { } remove { } }

        public event EventHandler<LoadingStateChangedEventArgs> LoadingStateChanged;

        public string Address
        {
            get { return _address; }
            set
            {
                _address = value;
                Content = value;
                if (_isBrowserCreated)
                {
                    Load();
                }
            }
        }

        public bool IsDisposed { get; private set; }

        public void Reload(bool ignoreCache)
        {
            Load();
        }

        /// <summary>
        /// There is no script engine, so every evaluation reports failure.
        /// </summary>
        public Task<JavascriptResponse> EvaluateScriptAsync(string script)
        {
            return Task.FromResult(new JavascriptResponse { Success = false, Result = null });
        }

        public void Dispose()
        {
            IsDisposed = true;
        }

        /// <summary>
        /// Raises loading, main-frame load end and loaded, later on the dispatcher, as a page load
        /// would.
        /// </summary>
        private void Load()
        {
            if (_address == null)
            {
                return;
            }
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (IsDisposed)
                {
                    return;
                }
                LoadingStateChanged?.Invoke(this, new LoadingStateChangedEventArgs(true));
                FrameLoadEnd?.Invoke(this, new FrameLoadEndEventArgs(_browser, _browser.MainFrame));
                LoadingStateChanged?.Invoke(this, new LoadingStateChangedEventArgs(false));
            }));
        }

        private class Browser : IBrowser
        {
            public IFrame MainFrame { get; } = new Frame();
        }

        private class Frame : IFrame
        {
            public bool IsMain => true;

            public void ExecuteJavaScriptAsync(string code)
            {
            }
        }
    }
}
