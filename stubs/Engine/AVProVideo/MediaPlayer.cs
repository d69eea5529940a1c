// Stand-in for RenderHeads.Media.AVProVideo's MediaPlayer: a plain player, nothing decoded or drawn.
// OpenMedia on an existing video file: on the next frame the video size is read from its track
// header (MetadataExtractor), it becomes playable, plays if asked, and MetaDataReady, ReadyToPlay
// and Started (when playing) are raised; a missing or unreadable file raises Error, becomes the last
// error (GetLastError) and never plays.
using System;
using System.IO;
using System.Linq;
using MetadataExtractor;
using MetadataExtractor.Formats.QuickTime;
using UnityEngine;

namespace RenderHeads.Media.AVProVideo
{
    /// <summary>
    /// Only the absolute path or URL kind exists here, while AVPro's MediaPathType also names paths
    /// relative to other folders; opening waits one frame through EngineLoop.FrameWaits, and a
    /// newer OpenMedia makes any older pending load do nothing.
    /// </summary>
    public enum MediaPathType
    {
        AbsolutePathOrURL
    }

    public enum ErrorCode
    {
        None,
        LoadFailed
    }

    public interface IMediaControl
    {
        bool CanPlay();
        bool IsPlaying();
        bool IsSeeking();
        void Play();
        void Pause();
        void SetVolume(float volume);
        float GetVolume();
        ErrorCode GetLastError();
    }

    public interface IMediaInfo
    {
        int GetVideoWidth();
        int GetVideoHeight();
    }

    public class MediaPlayerEvent
    {
        public enum EventType
        {
            MetaDataReady,
            ReadyToPlay,
            Started,
            Error
        }

        private Action<MediaPlayer, EventType, ErrorCode> _listeners;

        /// <summary>
        /// This stub has no RemoveListener, unlike AVPro's MediaPlayerEvent, a UnityEvent that also
        /// lets a listener be removed.
        /// </summary>
        public void AddListener(Action<MediaPlayer, EventType, ErrorCode> listener) => _listeners += listener;

        internal void Invoke(MediaPlayer player, EventType eventType, ErrorCode errorCode) =>
            _listeners?.Invoke(player, eventType, errorCode);
    }

    public class MediaPlayer : MonoBehaviour
    {
        [NonSerialized] private readonly MediaPlayerEvent _events = new();
        [NonSerialized] private readonly PlainPlayer _player = new();
        [NonSerialized] private int _openCount;

        public MediaPlayerEvent Events => _events;
        public IMediaControl Control => _player;
        public IMediaInfo Info => _player;

        /// <summary>
        /// OpenMedia returns nothing in this stub, unlike AVPro, whose OpenMedia returns a bool.
        /// </summary>
        public void OpenMedia(MediaPathType pathType, string path, bool autoPlay = true)
        {
            int open = ++_openCount;
            _player.Reset();
            Action onNextFrame = null;
            onNextFrame = () =>
            {
                EngineLoop.FrameWaits -= onNextFrame;
                if (this != null && open == _openCount)
                    Load(path, autoPlay);
            };
            EngineLoop.FrameWaits += onNextFrame;
        }

        private void Load(string path, bool autoPlay)
        {
            if (!TryReadVideoSize(path, out int width, out int height))
            {
                Debug.LogWarning($"MediaPlayer: cannot open {path}");
                _player.Fail();
                _events.Invoke(this, MediaPlayerEvent.EventType.Error, ErrorCode.LoadFailed);
                return;
            }
            _player.Ready(width, height, autoPlay);
            _events.Invoke(this, MediaPlayerEvent.EventType.MetaDataReady, ErrorCode.None);
            _events.Invoke(this, MediaPlayerEvent.EventType.ReadyToPlay, ErrorCode.None);
            if (autoPlay)
                _events.Invoke(this, MediaPlayerEvent.EventType.Started, ErrorCode.None);
        }

        private static bool TryReadVideoSize(string path, out int width, out int height)
        {
            width = height = 0;
            if (string.IsNullOrEmpty(path))
                return false;
            if (Uri.TryCreate(path, UriKind.Absolute, out Uri uri) && uri.IsFile)
                path = uri.LocalPath;
            if (!File.Exists(path))
                return false;
            try
            {
                QuickTimeTrackHeaderDirectory track = ImageMetadataReader.ReadMetadata(path)
                    .OfType<QuickTimeTrackHeaderDirectory>()
                    .FirstOrDefault(d => Convert.ToDouble(d.GetObject(QuickTimeTrackHeaderDirectory.TagWidth) ?? 0) > 0);
                if (track == null)
                    return false;
                width = Convert.ToInt32(track.GetObject(QuickTimeTrackHeaderDirectory.TagWidth));
                height = Convert.ToInt32(track.GetObject(QuickTimeTrackHeaderDirectory.TagHeight));
                return height > 0;
            }
            catch (Exception e) when (e is ImageProcessingException or IOException)
            {
                return false;
            }
        }

        private sealed class PlainPlayer : IMediaControl, IMediaInfo
        {
            private bool _canPlay;
            private bool _playing;
            private float _volume = 1f;
            private int _width;
            private int _height;
            private ErrorCode _lastError;

            public void Reset()
            {
                _canPlay = _playing = false;
                _width = _height = 0;
                _lastError = ErrorCode.None;
            }

            public void Fail() => _lastError = ErrorCode.LoadFailed;

            public void Ready(int width, int height, bool play)
            {
                _width = width;
                _height = height;
                _canPlay = true;
                _playing = play;
            }

            public bool CanPlay() => _canPlay;
            public bool IsPlaying() => _playing;
            /// <summary>
            /// Always false in this stub, which cannot seek, unlike AVPro, which reports true while
            /// a seek is under way.
            /// </summary>
            public bool IsSeeking() => false;
            public void Play() => _playing = _canPlay;
            public void Pause() => _playing = false;
            public void SetVolume(float volume) => _volume = Mathf.Clamp01(volume);
            public float GetVolume() => _volume;
            public ErrorCode GetLastError() => _lastError;
            public int GetVideoWidth() => _width;
            public int GetVideoHeight() => _height;
        }
    }
}
