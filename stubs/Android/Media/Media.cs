// Stands in for the Android framework (Android.Media): own code written from the app's callers.
using System;
using System.Diagnostics;
using Android.Content;

namespace Android.Media
{
    public enum RingtoneType
    {
        Ringtone = 1,
        Notification = 2,
        Alarm = 4,
        All = 7,
    }

    public sealed class AudioAttributes : Java.Lang.Object
    {
        private AudioAttributes()
        {
        }
    }

    /// <summary>
    /// A player without sound output: it keeps its position on a clock, so a sound that does not loop
    /// stops playing by itself after its length.
    /// </summary>
    public class MediaPlayer : Java.Lang.Object
    {
        /// <summary>
        /// Every source here lasts 2000 ms, whatever it holds, where Android takes the duration
        /// from the media itself.
        /// </summary>
        internal const int StandInDurationMs = 2000;

        private readonly object _sync = new object();
        private readonly Stopwatch _clock = new Stopwatch();
        private long _startPosition;
        private bool _looping;

        private MediaPlayer(object source)
        {
            StandInSource = source;
        }

        internal object StandInSource { get; }
        internal float StandInVolume { get; private set; } = 1f;

        /// <summary>
        /// This stub never raises Error.
        /// </summary>
        public event EventHandler<ErrorEventArgs> Error;

        public static MediaPlayer Create(Context context, int resid)
        {
            // Never returns null here, even for a resource id that does not exist; Android returns
            // null when the player cannot be created.
            return new MediaPlayer(resid);
        }

        public static MediaPlayer Create(Context context, Android.Net.Uri uri)
        {
            return uri == null ? null : new MediaPlayer(uri);
        }

        private long Position()
        {
            var pos = _startPosition + _clock.ElapsedMilliseconds;
            return _looping ? pos % StandInDurationMs : Math.Min(pos, StandInDurationMs);
        }

        public bool IsPlaying
        {
            get
            {
                lock (_sync)
                {
                    if (!_clock.IsRunning) return false;
                    if (_looping || _startPosition + _clock.ElapsedMilliseconds < StandInDurationMs) return true;
                    _startPosition = StandInDurationMs;
                    _clock.Reset();
                    return false;
                }
            }
        }

        public bool Looping
        {
            get { lock (_sync) return _looping; }
            set
            {
                lock (_sync)
                {
                    if (_clock.IsRunning)
                    {
                        _startPosition = Position();
                        _clock.Restart();
                    }
                    _looping = value;
                }
            }
        }

        public void Start()
        {
            lock (_sync)
            {
                if (_startPosition >= StandInDurationMs) _startPosition = 0;
                _clock.Start();
            }
        }

        public void Pause()
        {
            lock (_sync)
            {
                _startPosition = Position();
                _clock.Reset();
            }
        }

        public void Stop()
        {
            lock (_sync)
            {
                // Stop here only rewinds to 0, so a later Start plays again; Android needs Prepare
                // before a stopped player can start.
                _startPosition = 0;
                _clock.Reset();
            }
        }

        public void SeekTo(int msec)
        {
            lock (_sync)
            {
                _startPosition = Math.Clamp(msec, 0, StandInDurationMs);
                if (_clock.IsRunning) _clock.Restart();
            }
        }

        public void SetVolume(float leftVolume, float rightVolume)
        {
            // Only the louder channel is kept here; Android sets the left and right volumes
            // separately.
            StandInVolume = Math.Max(leftVolume, rightVolume);
        }

        public class ErrorEventArgs : EventArgs
        {
            internal ErrorEventArgs()
            {
            }
        }
    }

    public class Ringtone : Java.Lang.Object
    {
        private readonly Android.Net.Uri _uri;

        internal Ringtone(Android.Net.Uri uri)
        {
            _uri = uri;
        }

        /// <summary>The sound's name: the last segment of its URI.</summary>
        public string GetTitle(Context context)
        {
            var text = _uri?.ToString() ?? "";
            var path = _uri?.Path ?? text;
            var slash = path.TrimEnd('/').LastIndexOf('/');
            var name = slash >= 0 ? path.TrimEnd('/').Substring(slash + 1) : path;
            return name.Length == 0 ? "Unknown ringtone" : name;
        }
    }

    public class RingtoneManager : Java.Lang.Object
    {
        public const string ActionRingtonePicker = "android.intent.action.RINGTONE_PICKER";
        public const string ExtraRingtoneExistingUri = "android.intent.extra.ringtone.EXISTING_URI";
        public const string ExtraRingtonePickedUri = "android.intent.extra.ringtone.PICKED_URI";
        public const string ExtraRingtoneShowDefault = "android.intent.extra.ringtone.SHOW_DEFAULT";
        public const string ExtraRingtoneTitle = "android.intent.extra.ringtone.TITLE";
        public const string ExtraRingtoneType = "android.intent.extra.ringtone.TYPE";

        private RingtoneManager()
        {
        }

        public static Ringtone GetRingtone(Context context, Android.Net.Uri ringtoneUri)
        {
            return ringtoneUri == null ? null : new Ringtone(ringtoneUri);
        }
    }

    /// <summary>Reads no tags: every attribute is absent.</summary>
    public class ExifInterface : Java.Lang.Object
    {
        public const string TagOrientation = "Orientation";

        public ExifInterface(string filename)
        {
            if (filename == null) throw new ArgumentNullException(nameof(filename));
            if (!System.IO.File.Exists(filename)) throw new System.IO.FileNotFoundException(filename);
        }

        public string GetAttribute(string tag)
        {
            return null;
        }
    }
}
