/*
 * One settings row for a single song: a play button, plus a tappable area showing the song's title
 * and its current sound. Uri holds one of three states: the song's name for the default sound, the
 * localized silent text for no sound, or a ringtone URI. The constructor derives it from
 * UserData.UserSongs. The select area opens a popup whose entries set silent, restore the default
 * or launch the system ringtone picker. The picker uses the song's number as its request code, and
 * SettingsNotificationView.OnSongSelected takes a song and URI to update the row. Click handlers
 * are attached only while the row is on a window.
 */
using System;
using Android.Content;
using Android.Media;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Interop;
using BradeLin.Desktop;
using BradeLin.Platform;

namespace BradeLin.Settings
{

    internal sealed class UISongItem : BradeLin.UI.UILinearLayout
    {
        private readonly BradeLin.UI.UIImageView _btnPlay;
        /// <summary>
        /// Kept in fields so the same delegates can be removed in OnDetachedFromWindow.
        /// </summary>
        private readonly EventHandler _btnPlayClick;
        private readonly BradeLin.UI.UILinearLayout _btnSelect;
        private readonly EventHandler _btnSelectClick;
        private readonly BradeLin.UI.UITextView _txtValue;
        /// <summary>
        /// Guards against subscribing the click handlers twice if OnAttachedToWindow runs again
        /// without a detach in between.
        /// </summary>
        private bool _attached = false;
        private BradeLin.UI.UIActivity _context;
        public UISongItem(BradeLin.UI.UIActivity context, SettingsNotificationView view, EvbeBexConfig.Songs song) : base(context, BradeLin.UI.UIConstants.WrapContent, BradeLin.UI.UIConstants.MatchParent)
        {
            this._context = context;

            this.Song = song;
            this.Orientation = Android.Widget.Orientation.Horizontal;

            this._btnSelect = new BradeLin.UI.UILinearLayout(context, BradeLin.UI.UIConstants.WrapContent, BradeLin.UI.UIConstants.MatchParent);
            this._btnPlay = new BradeLin.UI.UIImageView(context, BradeLin.UI.UIConstants.OrdersFilterHeightPX, BradeLin.Library.Resource.Drawable.imgSoundPlay, false, false, new ViewGroup.LayoutParams(BradeLin.UI.UIConstants.OrdersFilterHeightPX, BradeLin.UI.UIConstants.OrdersFilterHeightPX));


            // No entry gives the default marker (the song's name). An entry with a null or blank
            // URI gives the silent text. Any other entry keeps its stored URI.
            this.Uri = Global.I?.UserData?.UserSongs?.ContainsKey(song) ?? false ? (string.IsNullOrWhiteSpace(Global.I?.UserData?.UserSongs?[song]) ? Global.ResourceGetString(BradeLin.Library.Resource.String.notificationSong_silent) : Global.I.UserData.UserSongs[song]) : Song.ToString();

            string songText = this.Uri;
            try
            {
                // Only a real URI is resolved to a ringtone title; the default and silent markers
                // are shown as they are.
                if (!string.IsNullOrWhiteSpace(this.Uri))
                    if (this.Uri != this.Song.ToString() && this.Uri != Global.ResourceGetString(BradeLin.Library.Resource.String.notificationSong_silent))
                    {
                        Android.Net.Uri uri = Android.Net.Uri.Parse(this.Uri);
                        if (uri != null)
                        {
                            Ringtone ringtone = RingtoneManager.GetRingtone(context, uri);
                            songText = ringtone != null ? ringtone.GetTitle(context) : this.Song.ToString();
                        }
                        else
                            songText = this.Song.ToString();
                    }
            }
            catch
            {
                // Any failure while parsing or looking up the ringtone falls back to the song's
                // name.
                songText = this.Song.ToString();
            }

            // When no title could be found, Uri is reset to the default marker too, so an unusable
            // stored URI behaves as the default sound.
            if (songText == this.Song.ToString())
                this.Uri = songText;

            this._txtValue = new BradeLin.UI.UITextView(context, songText, false);
            this._txtValue.SetTextSize(ComplexUnitType.Sp, 14);
            
            BradeLin.UI.UITextView txtTitle = new BradeLin.UI.UITextView(context, BradeLin.Common.GlobalResources.SongStringResource(Song), false);
            this._btnSelect.AddView(txtTitle);
            this._btnSelect.AddView(this._txtValue);
            this.AddView(this._btnPlay);
            this.AddView(this._btnSelect);

            this._btnSelectClick = new EventHandler((s, a) =>
            {
                this.ShowSongContextMenu();
            });

            // Toggles playback. If this song is playing it stops; otherwise it stops any other
            // sound and plays this one.
            this._btnPlayClick = new EventHandler((s, a) =>
            {
                if (AudioPlayer.I?.IsPlaying(Song) ?? false)
                    AudioPlayer.I?.Stop(true);
                else
                {

                    AudioPlayer.I?.Stop(true);

                    // Play is called with the page's unsaved volume and vibration swapped into
                    // UserData, then the saved values are put back. The preview uses the pending
                    // settings without saving them.
                    int soundVolume = Global.I?.UserData?.SoundVolume ?? 0;
                    bool vibration = Global.I?.UserData?.Vibration ?? false;

                    if (Global.I?.UserData != null)
                    {
                        Global.I.UserData.SoundVolume = view.CurrentVolume;
                        Global.I.UserData.Vibration = view.CurrentVibration;
                        AudioPlayer.I?.Play(Song, false, false);
                        Global.I.UserData.SoundVolume = soundVolume;
                        Global.I.UserData.Vibration = vibration;
                    }
                }
            });
        }

        public string Uri { get; set; }
        public EvbeBexConfig.Songs Song { get; set; }
        public string SongText { get { return _txtValue.Text; } set { _txtValue.Text = value; } }

        protected override void OnAttachedToWindow()
        {
            // The context is cleared on detach, so on re-attach it is taken from the current
            // activity.
            this._context = this._context ?? Global.I?.CurrentActivity;

            if (!this._attached)
            {
                this._attached = true;
                this._btnSelect.Click += this._btnSelectClick;
                this._btnPlay.Click += this._btnPlayClick;
            }
            base.OnAttachedToWindow();
        }
        protected override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();
            if (this._btnSelect != null)
                this._btnSelect.Click -= this._btnSelectClick;
            if (this._btnPlay != null)
                this._btnPlay.Click -= this._btnPlayClick;

            this._attached = false;
            this._context = null;
        }

        private void SelectSong(BradeLin.UI.UIActivity context)
        {
            // Opens the system ringtone picker for all sound types, titled with the song's name
            // and without a "default" entry.
            using (var intent = new Intent(RingtoneManager.ActionRingtonePicker)
                .PutExtra(RingtoneManager.ExtraRingtoneType, (int)RingtoneType.All)
                .PutExtra(RingtoneManager.ExtraRingtoneTitle, Global.ResourceGetString(BradeLin.Common.GlobalResources.SongStringResource(Song)))
                .PutExtra(RingtoneManager.ExtraRingtoneShowDefault, false))
            {
                // Preselects the current sound only when Uri is a real URI, not the default or
                // silent marker.
                if (!string.IsNullOrWhiteSpace(Uri) && Uri != Song.ToString() && Uri != Global.ResourceGetString(BradeLin.Library.Resource.String.notificationSong_silent))
                {
                    var uri = global::Android.Net.Uri.Parse(Uri);
                    if (uri != null)
                        intent.PutExtra(RingtoneManager.ExtraRingtoneExistingUri, uri);
                }

                // The song's enum value is the request code, so the returned result can be matched
                // to this song.
                context.StartActivityForResult(intent, (int)Song);
            }
        }

        private void ShowSongContextMenu()
        {
            BradeLin.UI.UIActivity activity = _context;
            var cl = _context?.Container;
            // Shows nothing when the row has no activity container, for example after it has been
            // detached.
            if (cl == null)
                return;

            new BradeLin.UI.UIPopupMenu(activity, BradeLin.Common.GlobalResources.SongStringResource(Song), new System.Collections.Generic.List<BradeLin.UI.IUIPopupMenuItem>()
            {
                new BradeLin.Desktop.MenuItem(BradeLin.Library.Resource.Drawable.appbar_sound_not, BradeLin.Library.Resource.String.notificationSong_silent, new BradeLin.UI.UIPopupMenuAction(() =>
                {
                    AudioPlayer.I?.Stop(true);
                    this.Uri = this.SongText = Global.ResourceGetString(BradeLin.Library.Resource.String.notificationSong_silent);
                    Global.I?.UserData?.UserSongs?.Remove(Song);
                    // Silent is stored as a null URI, which the constructor later reads back as
                    // the silent text.
                    Global.I?.UserData?.UserSongs?.Add(Song, null);
                    AudioPlayer.I?.LoadSong(Song);
                })),
                new BradeLin.Desktop.MenuItem(BradeLin.Library.Resource.Drawable.appbar_sound_garmon, BradeLin.Library.Resource.String.notificationSong_default, new BradeLin.UI.UIPopupMenuAction(() =>
                {
                    AudioPlayer.I?.Stop(true);
                    this.SongText = this.Uri = Song.ToString();
                    // Removing the entry is what marks the default sound, since a missing key maps
                    // to the song's name. The row then plays the default as a preview.
                    Global.I?.UserData?.UserSongs?.Remove(Song);
                    AudioPlayer.I?.LoadSong(Song);
                    this._btnPlay.PerformClick();
                })),
                new BradeLin.Desktop.MenuItem(BradeLin.Library.Resource.Drawable.appbar_sound_musical_note_sharp_1, BradeLin.Library.Resource.String.varianceString, new BradeLin.UI.UIPopupMenuAction(() =>
                {
                    AudioPlayer.I?.Stop(true);
                    SelectSong(activity);
                }))
            }).Run(cl);
        }
    }
}
