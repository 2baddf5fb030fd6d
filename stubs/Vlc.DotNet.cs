// Stand-in for Vlc.DotNet.Core and Vlc.DotNet.Wpf (the VLC media player and its WPF control).
// Nothing is decoded or shown: playing raises Opening, goes to Playing and, after a short while,
// raises EndReached; a source that is a missing file raises EncounteredError instead. As with
// VLC, the events come on a background thread.
using System;
using System.IO;
using System.Threading;
using System.Windows.Controls;
using Vlc.DotNet.Core;
using Vlc.DotNet.Core.Interops.Signatures;

namespace Vlc.DotNet.Core.Interops.Signatures
{
    public enum MediaStates
    {
        NothingSpecial,
        Opening,
        Buffering,
        Playing,
        Paused,
        Stopped,
        Ended,
        Error
    }
}

namespace Vlc.DotNet.Core
{
    public class VlcMediaPlayerEndReachedEventArgs : EventArgs
    {
    }

    public class VlcMediaPlayerEncounteredErrorEventArgs : EventArgs
    {
    }

    public class VlcMediaPlayerOpeningEventArgs : EventArgs
    {
    }

    public class VlcMediaPlayerLogEventArgs : EventArgs
    {
    }

    public interface IVideoManagement
    {
        bool FullScreen { get; set; }
    }

    public interface IAudioManagement
    {
        bool IsMute { get; set; }
    }

    public sealed class VlcMedia : IDisposable
    {
        internal VlcMedia(Uri uri)
        {
            Uri = uri;
        }

        internal Uri Uri { get; }

        public void Dispose()
        {
        }
    }

    public sealed class VlcMediaPlayer : IDisposable
    {
        /// <summary>
        /// How long a media "plays" before EndReached.
        /// </summary>
        private static readonly TimeSpan PlayTime = TimeSpan.FromSeconds(5);

        private VlcMedia _media;
        private Timer _endTimer;

        internal VlcMediaPlayer()
        {
        }

        public event EventHandler<VlcMediaPlayerEndReachedEventArgs> EndReached;

        public event EventHandler<VlcMediaPlayerEncounteredErrorEventArgs> EncounteredError;

        public event EventHandler<VlcMediaPlayerOpeningEventArgs> Opening;

        /// <summary>
        /// There is no libvlc to log anything.
        /// </summary>
        public event EventHandler<VlcMediaPlayerLogEventArgs> Log { add { } remove { } }

        public MediaStates State { get; private set; } = MediaStates.NothingSpecial;

        public IVideoManagement Video { get; } = new VideoManagement();

        /// <summary>
        /// There is no audio here, so the mute state is only kept.
        /// </summary>
        public IAudioManagement Audio { get; } = new AudioManagement();

        public VlcMedia SetMedia(Uri uri, params string[] options)
        {
            _media = new VlcMedia(uri);
            return _media;
        }

        public VlcMedia GetMedia()
        {
            return _media;
        }

        public void Play()
        {
            if (State == MediaStates.Paused)
            {
                State = MediaStates.Playing;
                StartEndTimer();
                return;
            }
            ThreadPool.QueueUserWorkItem(_ =>
            {
                State = MediaStates.Opening;
                Opening?.Invoke(this, new VlcMediaPlayerOpeningEventArgs());
                if (_media == null || (_media.Uri.IsFile && !File.Exists(_media.Uri.LocalPath)))
                {
                    State = MediaStates.Error;
                    EncounteredError?.Invoke(this, new VlcMediaPlayerEncounteredErrorEventArgs());
                    return;
                }
                State = MediaStates.Playing;
                StartEndTimer();
            });
        }

        public void Pause()
        {
            StopEndTimer();
            State = MediaStates.Paused;
        }

        public void Stop()
        {
            StopEndTimer();
            State = MediaStates.Stopped;
        }

        /// <summary>
        /// There is no audio here, so muting changes nothing.
        /// </summary>
        public void OnMediaPlayerMuted()
        {
        }

        public void OnMediaPlayerUnmuted()
        {
        }

        public void Dispose()
        {
            StopEndTimer();
        }

        private void StartEndTimer()
        {
            StopEndTimer();
            _endTimer = new Timer(_ =>
            {
                State = MediaStates.Ended;
                EndReached?.Invoke(this, new VlcMediaPlayerEndReachedEventArgs());
            }, null, PlayTime, Timeout.InfiniteTimeSpan);
        }

        private void StopEndTimer()
        {
            _endTimer?.Dispose();
            _endTimer = null;
        }

        private class VideoManagement : IVideoManagement
        {
            public bool FullScreen { get; set; }
        }

        private class AudioManagement : IAudioManagement
        {
            public bool IsMute { get; set; }
        }
    }
}

namespace Vlc.DotNet.Wpf
{
    public sealed class VlcVideoSourceProvider : IDisposable
    {
        internal VlcVideoSourceProvider()
        {
        }

        public VlcMediaPlayer MediaPlayer { get; private set; }

        /// <summary>
        /// The libvlc folder and options are taken as given; nothing native is loaded.
        /// </summary>
        public void CreatePlayer(DirectoryInfo vlcLibDirectory, params string[] options)
        {
            MediaPlayer = new VlcMediaPlayer();
        }

        public void Dispose()
        {
            MediaPlayer?.Dispose();
        }
    }

    public class VlcControl : ContentControl, IDisposable
    {
        public VlcControl()
        {
            SourceProvider = new VlcVideoSourceProvider();
        }

        public VlcVideoSourceProvider SourceProvider { get; }

        public void Dispose()
        {
            SourceProvider.Dispose();
        }
    }
}
