using System.Diagnostics;



namespace DorreZo.Manager
{
    /// <summary>
    /// This class is actually a bridge to facilitate communication from JS to C# and vice versa
    /// A new instance of object is injected as javascript object whic can be communicated from JS code
    /// Samplecode:  webView.JavascriptObjectRepository.Register("bridge", new WebViewBridge(), false);
    /// </summary>
    class WebViewBridge
    {
        /// <summary>
        /// Called from widget JavaScript through the registered bridge object. The message is only
        /// traced.
        /// </summary>
        public void showMessage(string msg)
        {
            Trace.WriteLine("Message received from widget: " + msg);
        }

        /// <summary>
        /// Returns a fixed string to the calling script.
        /// </summary>
        public string getMessage()
        {
            return "hello this is sam";
        }

    }
}
