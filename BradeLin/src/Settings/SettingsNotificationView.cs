/*
 * Builds the notification settings page: a volume slider, a vibration checkbox and one UISongItem
 * row per song. Volume and vibration are held in CurrentVolume and CurrentVibration until
 * ApplyChanges. Song choices are written into Global.I.UserData.UserSongs at once, either by
 * OnSongSelected or by the rows' own menu. For that reason the constructor copies the song map
 * into _originalSongs, and CancelChanges puts that copy back and asks AudioPlayer to reload if
 * anything differs. The rows read CurrentVolume and CurrentVibration so a preview plays with the
 * unsaved values.
 */
using Android.App;
using Android.Content;
using Android.Media;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Linq;
using BradeLin.Common;
using BradeLin.Desktop;
using BradeLin.Platform;
using BradeLin.UI;
using EvbeBexConfig;

namespace BradeLin.Settings
{
    public class SettingsNotificationView : SettingsInnerView
    {
        private readonly BradeLin.UI.UILinearLayout _view;
        /// <summary>
        /// Copy of UserSongs taken when the page is built; CancelChanges uses it as the map to
        /// restore.
        /// </summary>
        private readonly Dictionary<Songs, string> _originalSongs = new Dictionary<Songs, string>();
        /// <summary>
        /// One row per listed song, searched by OnSongSelected to update the row's text.
        /// </summary>
        private readonly List<UISongItem> _songItems = new List<UISongItem>();
        public SettingsNotificationView(ActivitySettings mainView) : base()
        {
            this._view = new BradeLin.UI.UILinearLayout(mainView, BradeLin.UI.UIConstants.WrapContent, BradeLin.UI.UIConstants.MatchParent);
            this._view.SetGravity(GravityFlags.Top);

            BradeLin.UI.UILinearLayout scl = new BradeLin.UI.UILinearLayout(mainView, BradeLin.UI.UIConstants.WrapContent, BradeLin.UI.UIConstants.MatchParent);
            scl.SetGravity(GravityFlags.Top);

            // Taken before the null map is replaced below, so a user with no map gets an empty
            // snapshot.
            if (Global.I?.UserData?.UserSongs != null)
                foreach (var (song, uri) in Global.I.UserData.UserSongs)
                    _originalSongs.Add(song, uri);

            CurrentVolume = Global.I?.UserData?.SoundVolume ?? 0;
            // Clamps the stored volume to 0..100 to match the slider's range: 130 becomes 100 and
            // -5 becomes 0.
            CurrentVolume = Math.Max(Math.Min(CurrentVolume, 100), 0);

            CurrentVibration = Global.I?.UserData?.Vibration ?? false;

            var cbVibration = new BradeLin.UI.UICheckBox(mainView, true, BradeLin.Library.Resource.String.eighthLevel_vibrationCall, (s, a) =>
            {
                CurrentVibration = a.IsChecked;
            })
            {
                Checked = CurrentVibration
            };
            
            BradeLin.UI.UILabelField lbVolume = new BradeLin.UI.UILabelField(mainView, BradeLin.UI.UIConstants.MatchParent, false, BradeLin.UI.UIConstants.MatchParent)
            {
                LayoutParameters = new ViewGroup.LayoutParams(BradeLin.UI.UIConstants.MatchParent, BradeLin.UI.UIConstants.WrapContent),
                Gravity = GravityFlags.Center,
                PureText = CurrentVolume + "%"
            };

            BradeLin.UI.UILabelField lbVolumeTitle = new BradeLin.UI.UILabelField(mainView, BradeLin.Library.Resource.String.sixthLevel_volume, false, BradeLin.UI.UIConstants.MatchParent);

            // Each slider move updates both the percentage label and the pending volume; nothing
            // is saved until ApplyChanges.
            BradeLin.UI.UISeekBar sbVolume = new UI.UISeekBar(mainView, (i, a) =>
            {
                lbVolume.PureText = a.Progress + "%";
                this.CurrentVolume = a.Progress;
            })
            {
                Max = 100,
                Progress = this.CurrentVolume
            };


            // Ensures a map exists, because the rows and OnSongSelected write into it directly and
            // null-conditional calls on a null map would silently do nothing.
            if (Global.I?.UserData != null)
                if (Global.I.UserData.UserSongs == null)
                    Global.I.UserData.UserSongs = new Dictionary<Songs, string>();

            BradeLin.UI.UILabelField lbSongsTitle = new BradeLin.UI.UILabelField(mainView, BradeLin.Library.Resource.String.sixthLevel_songs, false, BradeLin.UI.UIConstants.MatchParent);

            BradeLin.UI.UILinearLayout songsLayout = new BradeLin.UI.UILinearLayout(mainView, UIConstants.WrapContent, UIConstants.MatchParent);

            // System and None get no row; every other Songs value gets one (an alias shares its
            // value's row), with a delimiter after it.
            var songs = Enum.GetValues(typeof(Songs)).Cast<Songs>().Distinct().Where(song => song != Songs.System && song != Songs.None);
            // Each row is added to the layout and also kept in _songItems so later updates can
            // find it by song.
            foreach (var song in songs)
            {
                var songItem = new UISongItem(mainView, this, song);

                songsLayout.AddView(songItem);
                songsLayout.AddView(new UIHorizontalDelimiter(mainView, 1));

                _songItems.Add(songItem);
            }

            scl.AddView(new BradeLin.UI.UIBlankSpace(mainView, BradeLin.UI.UIConstants.GroupDelimiterSizePX));

            scl.AddView(lbVolumeTitle);
            scl.AddView(sbVolume);
            scl.AddView(lbVolume);
            scl.AddView(new BradeLin.UI.UIBlankSpace(mainView, BradeLin.UI.UIConstants.GroupDelimiterSizePX));

            scl.AddView(new BradeLin.UI.UIHorizontalDelimiter(mainView, 1));
            scl.AddView(new BradeLin.UI.UIBlankSpace(mainView, BradeLin.UI.UIConstants.GroupDelimiterSizePX));

            scl.AddView(cbVibration);

            scl.AddView(new BradeLin.UI.UIBlankSpace(mainView, BradeLin.UI.UIConstants.GroupDelimiterSizePX));
            scl.AddView(lbSongsTitle);
            scl.AddView(new BradeLin.UI.UIBlankSpace(mainView, BradeLin.UI.UIConstants.GroupDelimiterSizePX));

            scl.AddView(new BradeLin.UI.UIHorizontalDelimiter(mainView, 1));
            scl.AddView(new BradeLin.UI.UIBlankSpace(mainView, BradeLin.UI.UIConstants.GroupDelimiterSizePX));

            scl.AddView(songsLayout);

            BradeLin.UI.UIScrollView sc = new BradeLin.UI.UIScrollView(mainView, BradeLin.UI.UIConstants.MatchParent);
            sc.AddView(scl);

            this._view.AddView(sc);
        }

        /// <summary>
        /// Pending values that ApplyChanges saves; UISongItem also reads them to preview with
        /// unsaved settings.
        /// </summary>
        public bool CurrentVibration { get; private set; }
        public int CurrentVolume { get; private set; }

        public override View View => this._view;
        public override string Title => this._view.Resources.GetString(BradeLin.Library.Resource.String.notificationSettings);

        /// <summary>
        /// Saves only volume and vibration; song choices were already stored as they were made.
        /// </summary>
        public override void ApplyChanges()
        {
            base.ApplyChanges();

            if (Global.I?.UserData != null)
            {
                Global.I.UserData.SoundVolume = this.CurrentVolume;
                Global.I.UserData.Vibration = this.CurrentVibration;
            }
        }

        /// <summary>
        /// Restores the song map as it was when the page was built and reloads the audio player
        /// only if the map actually changed.
        /// </summary>
        public override void CancelChanges()
        {
            base.CancelChanges();

            if (Global.I?.UserData != null)
            {
                // If UserSongs is now null, comparing an int with null counts as a change. Equal
                // counts with equal entries mean no change.
                bool songsChanged = _originalSongs.Count != Global.I?.UserData?.UserSongs?.Count;
                // Checks every original entry against the current map: a missing key or a
                // different URI marks a change. Example: original {A: x}, current {A: y} gives
                // equal counts, but A's URI differs, so the map counts as changed.
                if (!songsChanged)
                    if (Global.I?.UserData?.UserSongs != null)
                        foreach (var (song, uri) in _originalSongs)
                            if (!Global.I.UserData.UserSongs.TryGetValue(song, out var _uri) || _uri != uri)
                            {
                                songsChanged = true;
                                break;
                            }
                if (!songsChanged)
                    if (Global.I?.UserData?.UserSongs != null)
                        foreach (var (song, uri) in Global.I.UserData.UserSongs)
                            if (!_originalSongs.TryGetValue(song, out var _uri) || _uri != uri)
                            {
                                songsChanged = true;
                                break;
                            }

                // The snapshot dictionary itself, not a copy, becomes UserData's map.
                Global.I.UserData.UserSongs = _originalSongs;
                if (songsChanged)
                    AudioPlayer.I?.Setup();
            }
        }

        /// <summary>
        /// Applies a picked ringtone to the row for that song and stores it in UserSongs right
        /// away. A null uri means silent.
        /// </summary>
        public void OnSongSelected(Context context, Android.Net.Uri uri, Songs song)
        {
            // Returns quietly when no row exists for the song, for example for System or None.
            var songItem = _songItems.FirstOrDefault(x => x.Song == song);
            if (songItem == null)
                return;

            if (uri != null)
            {
                // The row keeps the URI text while the display shows the ringtone's title.
                songItem.Uri = uri.ToString();
                var ringtone = RingtoneManager.GetRingtone(context, uri);
                songItem.SongText = ringtone.GetTitle(context);
            }
            else
                songItem.Uri = songItem.SongText = Global.ResourceGetString(BradeLin.Library.Resource.String.notificationSong_silent);

            // Remove before Add, because Add throws on a key that already exists. Silent is stored
            // as a null URI.
            Global.I?.UserData?.UserSongs?.Remove(song);
            Global.I?.UserData?.UserSongs?.Add(song, uri?.ToString());
            AudioPlayer.I?.LoadSong(song);
        }
    }
}
