namespace DorreZo.Utils
{
    using DorreZo.Manager;
    using System;
    using System.Diagnostics;
    using System.Net;
    using System.Reflection;
    using System.Windows.Controls;

    public class MediaPlayerUtil
    {
        private static MediaPlayerUtil _instance;

        public static MediaPlayerUtil Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new MediaPlayerUtil();
                }
                return _instance;
            }
        }

        /// <summary>
        /// MediaElement does not expose its state, so it is read from the private helper that
        /// MediaElement keeps (field _helper, whose _currentState holds the MediaState).
        /// </summary>
        public MediaState GetMediaState(MediaElement mediaElement)
        {
            FieldInfo helperField = typeof(MediaElement).GetField("_helper", BindingFlags.NonPublic | BindingFlags.Instance);
            object helper = helperField.GetValue(mediaElement);
            FieldInfo stateField = helper.GetType().GetField("_currentState", BindingFlags.NonPublic | BindingFlags.Instance);
            return (MediaState)stateField.GetValue(helper);
        }

        /// <summary>
        /// The address the URL finally answers from after following its redirects (the URL itself
        /// when there is none); null when the request fails. The body is not read.
        /// </summary>
        public string GetRedirectUrl(string url)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    return response.ResponseUri.ToString();
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error in getting redirect url: " + e.Message);
                LogManager.Instance.Log("Error in getting redirect url: " + e.Message, 1);
                return null;
            }
        }
    }
}
