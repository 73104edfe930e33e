/*
 * Keeps one Android MediaPlayer per Songs value and plays, loops and pauses them, with every
 * change guarded by one lock on the dictionary. Setup disposes the current players and loads each
 * enum value again. LoadSong prefers a user-chosen media URI from UserData.UserSongs, otherwise
 * loads the built-in raw resource, and rewrites the stored choice to match what it loaded. Play
 * stops other sounds through Stop, derives a volume from the user setting and starts the player.
 * _needStop records that something was started, so a looping Stop can return early; a player that
 * raises Error or fails to start is rebuilt by LoadSong.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Database;
using AndroidX.Core.App;
using Android.Media;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Service.Notification;
using BradeLin.Common;
using EvbeBexConfig;

namespace BradeLin.Platform
{
    /// <summary>
    /// Воспроизведение звуков.
    /// </summary>
    public class AudioPlayer
    {
        /// <summary>
        /// Формат хранения одного звука.
        /// </summary>
        private readonly Dictionary<Songs, MediaPlayer> _songs = new Dictionary<Songs, MediaPlayer>();

        /// <summary>
        /// Максимальное значение громкости звуков.
        /// </summary>
        private const int MaxVolume = 100;

        /// <summary>
        /// Нужно ли остановить проигрывание (поставлено look).
        /// </summary>
        private bool _needStop;

        /// <summary>
        /// Загружает все звуки.
        /// </summary>
        public void Setup()
        {
            // Holding the lock across Dispose and all loads keeps Play and Stop from seeing a
            // half-filled dictionary; C# locks are reentrant, so the nested locks in Dispose and
            // LoadSong do not deadlock.
            lock (_songs)
            {
                Dispose();
                // A value with neither a usable user file nor a raw resource ends up without a
                // player, and Play then returns false for it.
                foreach (Songs song in Enum.GetValues(typeof(Songs)))
                {
                    LoadSong(song);
                }
            }
        }

        /// <summary>
        /// Создаёт с настраивает MediaPlayer для звука.
        /// </summary>
        /// <param name="song">Определяет звук.</param>
        public void LoadSong(Songs song)
        {
            lock (_songs)
            {
                // Нужно ли закрывать старый MediaPlayer
                if (_songs.TryGetValue(song, out var mediaPlayer))
                {
                    // Stopping and disposing are wrapped separately, so a failing Stop still lets
                    // the old player be released and removed.
                    try
                    {
                        if (mediaPlayer.IsPlaying)
                            mediaPlayer.Stop();
                    }
                    catch (Exception e)
                    {
                        Logger.Exception(e);
                    }

                    try
                    {
                        mediaPlayer.Dispose();
                    }
                    catch (Exception e)
                    {
                        Logger.Exception(e);
                    }

                    // Removal comes before loading, so if both loads below fail the song simply
                    // has no entry.
                    _songs.Remove(song);
                }

                // Добавляем звук
                if (Global.I?.UserData != null && Global.I.UserData.UserSongs == null)
                    Global.I.UserData.UserSongs = new Dictionary<Songs, string>();

                // This context serves only the existence query; the players are created with the
                // application context.
                var context = Global.I?.CurrentActivity ?? Android.App.Application.Context;
                string uri = null;
                // A stored value equal to the enum name marks the built-in sound, so only a
                // different value, a URI or null, counts as a user choice.
                var isUserSong = Global.I?.UserData?.UserSongs?.TryGetValue(song, out uri) == true && uri != song.ToString();
                // ClientInOrder and AccidentWarning always use the built-in sound, whatever the
                // user stored.
                if (song != Songs.ClientInOrder && song != Songs.AccidentWarning && isUserSong && IsMediaExists(uri, context))
                {
                    try
                    {
                        mediaPlayer = MediaPlayer.Create(global::Android.App.Application.Context, Android.Net.Uri.Parse(uri));
                    }
                    catch
                    {
                        mediaPlayer = null;
                    }

                    if (mediaPlayer != null)
                    {
                        // A playback error reloads the song, replacing this player.
                        mediaPlayer.Error += (s, e) => LoadSong(song);
                        _songs.Add(song, mediaPlayer);
                        return;
                    }
                }
                if (song != Songs.ClientInOrder && song != Songs.AccidentWarning && isUserSong)
                {
                    // An empty choice or the missed-song string means silence: the entry becomes
                    // null and no player is made. Trace on the next load: null gives isUserSong
                    // true, IsMediaExists false, then this branch again, so the song stays silent.
                    if (string.IsNullOrWhiteSpace(uri) || uri == Global.ResourceGetString(Resource.String.UserSongMissedRu))
                    {
                        Global.I?.UserData?.UserSongs?.Remove(song);
                        Global.I?.UserData?.UserSongs?.Add(song, null);
                        return;
                    }
                }
                // Any other case, including a user URI that no longer resolves, resets the stored
                // choice to the built-in marker before the raw resource is loaded.
                Global.I?.UserData?.UserSongs?.Remove(song);
                Global.I?.UserData?.UserSongs?.Add(song, song.ToString());

                var rawResource = GlobalResources.SongRawResource(song);
                // A negative id means no built-in sound exists, and the song is left without a
                // player.
                if (rawResource >= 0)
                {
                    try
                    {
                        mediaPlayer = MediaPlayer.Create(global::Android.App.Application.Context, rawResource);
                    }
                    catch
                    {
                        mediaPlayer = null;
                    }

                    if (mediaPlayer != null)
                    {
                        mediaPlayer.Error += (s, e) => LoadSong(song);
                        _songs.Add(song, mediaPlayer);
                    }
                }
            }
        }

        /// <summary>
        /// Проверяет, существует и доступен ли файл с указанной ссылкой.
        /// </summary>
        /// <param name="uri">Ссылка.</param>
        /// <param name="context">Контекст активности.</param>
        /// <returns>true - файл существует и доступен.</returns>
        public bool IsMediaExists(string uri, Context context)
        {
            if (string.IsNullOrWhiteSpace(uri))
                return false;
            return IsMediaExists(Android.Net.Uri.Parse(uri), context);
        }

        /// <summary>
        /// Проверяет, существует и доступен ли файл с указанной ссылкой.
        /// </summary>
        /// <param name="uri">Ссылка.</param>
        /// <param name="context">Контекст активности.</param>
        /// <returns>true - файл существует и доступен.</returns>
        public bool IsMediaExists(Android.Net.Uri uri, Context context)
        {
            try
            {
                // The URI counts as playable only if the query returns at least one row whose MIME
                // type column exists and is non-empty; any exception is logged and yields false.
                using (var cursor = context.ContentResolver.Query(uri, null, null, null, null))
                {
                    if (cursor == null)
                        return false;
                    if (cursor.Count <= 0)
                        return false;
                    cursor.MoveToFirst();
                    string isMedia = null;
                    var mimeTypeCol = cursor.GetColumnIndex(global::Android.Provider.MediaStore.MediaColumns.MimeType);
                    if (mimeTypeCol >= 0)
                        isMedia = cursor.GetString(mimeTypeCol);
                    return !string.IsNullOrWhiteSpace(isMedia);
                }
            }
            catch (Exception e)
            {
                Logger.Exception(e);
                return false;
            }
        }

        /// <summary>
        /// Проверяет, воспроизводится ли звук в данный момент.
        /// </summary>
        /// <param name="song">Определяет звук.</param>
        /// <returns>true - звук воспроизводится.</returns>
        public bool IsPlaying(Songs song)
        {
            lock (_songs)
            {
                return _songs.TryGetValue(song, out var mediaPlayer) && mediaPlayer.IsPlaying;
            }
        }

        /// <summary>
        /// Проверяет, воспроизводится ли что-то в данный момент.
        /// </summary>
        /// <returns>true - какой-либо звук воспроизводится.</returns>
        public bool IsPlaying()
        {
            lock (_songs)
            {
                // Play calls this while already holding the lock, which the reentrant lock allows.
                return _songs.Any(x => x.Value.IsPlaying);
            }
        }

        /// <summary>
        /// Уничтожает все созданные ранее звуки.
        /// </summary>
        public void Dispose()
        {
            lock (_songs)
            {
                // Stop(true) pauses every playing sound, looping or not, but only while _needStop
                // is set.
                Stop(true);

                var keys = _songs.Keys;
                foreach (var key in keys)
                {
                    var mediaPlayer = _songs[key];
                    try
                    {
                        if (mediaPlayer.IsPlaying)
                            mediaPlayer.Stop();
                    }
                    catch { }
                    try
                    {
                        mediaPlayer.Dispose();
                    }
                    catch { }
                }
                // Resetting _needStop along with the dictionary lets the next looping Stop return
                // early until Play starts something again.
                _songs.Clear();
                _needStop = false;
            }
        }

        /// <summary>
        /// Запускает проигрывание звука.
        /// </summary>
        /// <param name="song">Определяет звук.</param>
        /// <param name="looping">Воспроизводить в цикле.</param>
        /// <param name="whenNotPlaying">Если true и другой звук воспроизводится - звук не воспроизводится.</param>
        public bool Play(Songs song, bool looping = false, bool whenNotPlaying = false)
        {
            lock (_songs)
            {
                //  Вкл/Выкл вибрацию
                if (Global.I?.UserData?.Vibration == true)
                    Vibration.I?.Vibrate(GlobalResources.VibrationDuration(song));

                // Returns false only when the song has no loaded player; every other path returns
                // true, even when nothing is started.
                if (!_songs.TryGetValue(song, out var mediaPlayer))
                    return false;

                // A sound already playing in the requested looping mode keeps running instead of
                // restarting.
                if (mediaPlayer.Looping == looping && mediaPlayer.IsPlaying)
                    return true;

                if (whenNotPlaying && IsPlaying())
                    return true;

                // A non-looping request pauses only other non-looping sounds; a looping request
                // pauses all sounds, looping ones included, provided _needStop is set.
                Stop(looping);

                // Stop cancels vibration, so it is started again for the new sound.
                if (Global.I?.UserData?.Vibration == true)
                    Vibration.I?.Vibrate(GlobalResources.VibrationDuration(song));

                // With v the user's SoundVolume capped at 100, volume is 1 - log(100 -
                // v)/log(100); v = 100, ClientInOrder and AccidentWarning get 1. Examples: v = 90
                // gives 1 - log 10/log 100 = 0.5, v = 10 gives about 0.023, and v = 0 gives 0.
                var volume = 1f - (song == Songs.ClientInOrder || song == Songs.AccidentWarning
                                        ? 0
                                        : MaxVolume == Math.Min(MaxVolume, Global.I?.UserData?.SoundVolume ?? 0)
                                            ? 0
                                            : (float)(Math.Log(MaxVolume - Math.Min(MaxVolume, Global.I?.UserData?.SoundVolume ?? 0)) / Math.Log(MaxVolume)));
                // A zero or negative volume, as from SoundVolume 0, skips playback yet still
                // reports true.
                if (volume <= 0)
                    return true;
                if (volume > 1)
                    volume = 1;

                try
                {
                    mediaPlayer.Looping = looping;
                    // Rewinding makes every Play start from the beginning, even after an earlier
                    // pause.
                    mediaPlayer.SeekTo(0);
                    mediaPlayer.SetVolume(volume, volume);
                    mediaPlayer.Start();
                    // Tells a later looping Stop that there is something to pause.
                    _needStop = true;
                }
                catch (Exception e)
                {
                    Logger.Exception(e);
                    // The call still returns true after this rebuild.
                    LoadSong(song);                    
                }
            }
            return true;
        }

        /// <summary>
        /// Останавливает проигрывание зацикленных звуков.
        /// </summary>
        /// <param name="looping">Порверять, нужно ли остановить проигрывание.</param>
        /// <param name="song">Определяет звук. null - проигрывается любой звук.</param>
        public void Stop(bool looping = false, Songs? song = null)
        {
            // Checked once without the lock as a fast path, then again inside it, where _needStop
            // is read and cleared safely.
            if (looping && song == null && !_needStop)
                return;
            lock (_songs)
            {
                if (looping && song == null)
                {
                    if (!_needStop)
                        return;
                    _needStop = false;
                }

                Vibration.I?.Stop();

                // For a single song, only that player is paused and loses its looping, and
                // _needStop is left unchanged.
                if (song.HasValue)
                {
                    var mp = _songs.Keys.Any(x => x == song.Value) ? _songs[song.Value] : null;
                    if (mp != null)
                    {
                        try
                        {
                            mp.Looping = false;
                            // Pause, unlike Stop, leaves the MediaPlayer startable, so Play can
                            // SeekTo and Start it again without preparing it anew.
                            if (mp.IsPlaying)
                                mp.Pause();
                        }
                        catch (Exception e)
                        {
                            Logger.Exception(e);
                        }
                    }
                    return;
                }

                // When looping is false only non-looping players are selected, so a looping sound
                // keeps playing through an ordinary Stop.
                foreach (var mp in _songs.Values.Where(mp => (looping || !mp.Looping) && mp.IsPlaying))
                {
                    try
                    {
                        mp.Looping = false;
                        if (mp.IsPlaying)
                            mp.Pause();
                    }
                    catch (Exception e)
                    {
                        Logger.Exception(e);
                    }
                }
            }
        }

        /// <summary>
        /// Ссылка на этот класс - единственный экземпляр (паттерн Singleton).
        /// </summary>
        public static readonly AudioPlayer I = new AudioPlayer();
    }
}
