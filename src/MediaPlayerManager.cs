/*
 * Wraps a single MediaPlayerWindow, passing playback commands and properties through to it and
 * re-raising its events. The window is built on the UI dispatcher and shares one WindowPlace,
 * which is stored in a config file under LocalApplicationData and saved in ProgramClose. When the
 * window closes, one COM error code marks the player as absent for good. Otherwise the current
 * window is replaced by a new one that gets the last volume, mute state, visibility and
 * full-screen mode, and a file that was still opening is reopened. A ManualResetEventSlim gate
 * blocks incoming commands while that replacement is being built.
 */
using ZenriVel.DotNetShared;
using ZenriVel.DotNetShared.OS.Interfaces;
using ZenriVel.DotNetShared.Threading;
using Microsoft.Extensions.Logging;
using System.Runtime.InteropServices;
using System.Windows;

namespace ZenriVel.Tray
{
    public sealed class MediaPlayerManager : ILorMediaPlayer, IDisposable
    {
        private readonly ILogger logger = Global.LogFactory.CreateLogger<MediaPlayerManager>();
        /// <summary>
        /// The gate starts signaled so commands run at once; it is reset only while
        /// MediaWindow_Closed builds a replacement window.
        /// </summary>
        private readonly ManualResetEventSlim mreCanProcessCommands = new ManualResetEventSlim(true);
        private readonly ILORActivation activation;

        private MediaPlayerWindow? mediaWindow;
        /// <summary>
        /// These keep the last volume and mute state set through this class, so a recreated window
        /// starts with them; changes made inside the window itself are not copied here.
        /// </summary>
        private int lastVolume;
        private bool lastIsMuted;
        private string? mediaFileOpening;
        /// <summary>
        /// This counter is bumped on each open so that a finishing open task can tell whether a
        /// newer open has started since.
        /// </summary>
        private int mediaFileOpeningVersion;

        /// <summary>
        /// This is returned by the commands when there is no window; MediaWindow_Closed replaces it
        /// with one that carries the player error message.
        /// </summary>
        private MediaPlayResult playerNotPresentResult = new MediaPlayResult(null, new Exception());

        public MediaPlayerManager(ILORActivation activation)
        {
            this.activation = activation;
            var placeFilepath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), 
                "ZenriVel", "cp_windows.config");
            FileUtils.CreateDirectoryForFile(placeFilepath);
            WindowPlace = new RestoreWindowPlace.WindowPlace(placeFilepath);
            // Creating the window here is what makes IsMediaPlayerPresent true once the manager is
            // constructed.
            CreateMediaPlayerWindow();
        }

        public event EventHandler<MediaSyncEventArgs>? SyncMediaPlayer;
        public event EventHandler<MediaFailedEventArgs>? MediaFailed;
        public event EventHandler<MediaOpenedEventArgs>? MediaOpened;
        public event EventHandler<MediaEndedEventArgs>? MediaEnded;

        
        public bool IsMediaPlayerPresent => mediaWindow != null;

        public RestoreWindowPlace.WindowPlace WindowPlace { get; }

        private bool isProgramClosing;
        public void ProgramClose()
        {
            if (isProgramClosing) return;
            try
            {
                // The flag is set before Close so that MediaWindow_Closed sees it and does not
                // recreate the window during shutdown.
                isProgramClosing = true;
                mediaWindow?.Close();
                WindowPlace.Save();
            }
            catch (Exception ex)
            {
                logger.LogError(ex, nameof(ProgramClose));
            }
        }

        private void CreateMediaPlayerWindow()
        {
            // The window is constructed and wired on the UI thread; the field is assigned last,
            // after all handlers are attached.
            UIDispatcher.SendAction(() =>
            {
                var mediaWindow = new MediaPlayerWindow(activation, WindowPlace)
                {
                    Volume = lastVolume,
                    IsMuted = lastIsMuted
                };
                mediaWindow.Closed += MediaWindow_Closed;
                mediaWindow.SyncMediaPlayer += MediaWindow_SyncMediaPlayer;
                mediaWindow.MediaEnded += MediaWindow_MediaEnded;
                mediaWindow.MediaOpened += MediaWindow_MediaOpened;
                this.mediaWindow = mediaWindow;
            },
            UIDispatcherPriority.Normal);
        }

        private void MediaWindow_MediaOpened(object? sender, MediaOpenedEventArgs e)
        {
            MediaOpened?.Invoke(sender, e);
        }

        private void MediaWindow_MediaEnded(object? sender, MediaEndedEventArgs e)
        {
            MediaEnded?.Invoke(sender, e);
        }

        private void MediaWindow_SyncMediaPlayer(object? sender, MediaSyncEventArgs e)
        {
            // These relays pass the window as sender, whereas MediaFailed is raised with the
            // manager itself as sender.
            SyncMediaPlayer?.Invoke(sender, e);
        }

        private void MediaWindow_Closed(object? sender, EventArgs e)
        {
            if (sender is not MediaPlayerWindow win) return;
            var lastError = win.MediaError;
            // The error and pending path are captured before anything else, because reopening
            // below sets mediaFileOpening again.
            var lastMediaFileOpening = mediaFileOpening;

            // Detaching the handlers keeps the closed window from raising events into this manager
            // or being held alive by it.
            win.Closed -= MediaWindow_Closed;
            win.SyncMediaPlayer -= MediaWindow_SyncMediaPlayer;
            win.MediaEnded -= MediaWindow_MediaEnded;
            win.MediaOpened -= MediaWindow_MediaOpened;

            if (lastError != null && lastError.ErrorException.GetBaseException() 
                is COMException comException && comException.ErrorCode == -2003303161)
            {
                // With this error the player is treated as absent: the window is not recreated,
                // and every later command returns playerNotPresentResult carrying this message.
                mediaWindow = null;
                var errMsg = lastError.ErrorException.Message;
                playerNotPresentResult = new MediaPlayResult(errMsg, new InvalidOperationException(errMsg));
                MediaFailed?.Invoke(this, lastError);
                return;
            }

            // if user's program causes an exception, this window will close. let's automatically reopen it
            if (win == mediaWindow && !isProgramClosing)
            {
                logger.LogInformation($"{nameof(MediaWindow_Closed)}: creating new player");
                mreCanProcessCommands.Reset();
                CreateMediaPlayerWindow();
                if (lastError != null)
                {
                    // The null-forgiving operator assumes CreateMediaPlayerWindow has already
                    // assigned the new window by this point.
                    mediaWindow!.IsWindowVisible = lastError.IsWindowVisible;
                    mediaWindow!.SetFullScreen(lastError.IsFullScreen);
                    MediaFailed?.Invoke(this, lastError);
                }
                // The gate must be signaled before OpenMediaFile, which waits on it; otherwise
                // this thread would block forever.
                mreCanProcessCommands.Set();
                logger.LogInformation($"{nameof(MediaWindow_Closed)}: new player created");

                if(lastMediaFileOpening != null)
                {
                    logger.LogInformation($"{nameof(MediaWindow_Closed)}: re-opening media file");
                    OpenMediaFile(lastMediaFileOpening);
                }
            }
        }

        public bool IsWindowVisible
        {
            get
            {
                return mediaWindow?.IsWindowVisible == true;
            }
            set
            {
                if (mediaWindow is MediaPlayerWindow win)
                {
                    win.IsWindowVisible = value;
                }
            }
        }

        public TimeSpan PlayerTime => mediaWindow?.PlayerTime ?? TimeSpan.Zero;

        public TimeSpan? Length => mediaWindow?.Length ?? TimeSpan.Zero;

        public string? MediaFilepath => mediaWindow?.MediaFilepath;

        public bool HasMediaFile => mediaWindow?.HasMediaFile == true;

        public bool IsMediaOpened => mediaWindow?.IsMediaOpened == true;

        public LorMediaState MediaState => mediaWindow?.MediaState ?? LorMediaState.Empty;

        public bool IsMuted
        {
            get
            {
                return mediaWindow?.IsMuted == true;
            }
            set
            {
                if (mediaWindow is MediaPlayerWindow win)
                {
                    // The value is remembered only when a window exists; with no window the
                    // assignment is ignored.
                    lastIsMuted = win.IsMuted = value;
                }
            }
        }

        public int Volume
        {
            get => mediaWindow?.Volume ?? 0;
            set
            {
                if (mediaWindow is MediaPlayerWindow win)
                {
                    lastVolume = win.Volume = value;
                }
            }
        }

        public void SetFullScreen(bool fullscreen)
        {
            mediaWindow?.SetFullScreen(fullscreen);
        }

        public void OpenMediaFile(string mediaFilepath)
        {
            // With no window the call returns at once without waiting on the gate.
            if (mediaWindow == null) return;
            mreCanProcessCommands.Wait();
            mediaFileOpening = mediaFilepath;
            // mediaFileOpening is cleared when the latest open task finishes, whether it succeeded
            // or failed, so only a still-pending open is retried after a close.
            var openingVersion = Interlocked.Increment(ref mediaFileOpeningVersion);
            // The null-conditional operator re-checks the field, which the Closed handler may have
            // cleared while this thread was waiting on the gate.
            mediaWindow?.OpenMediaFileAsync(mediaFilepath).ContinueWith(_ =>
            {
                if (openingVersion == Volatile.Read(ref mediaFileOpeningVersion)) mediaFileOpening = null;
            });
        }

        public async Task CheckMediaFileAsync()
        {
            // A local copy is used so that a change to the field cannot affect the await; this
            // call does not wait on the gate.
            var win = mediaWindow;
            if (win == null) return;
            await win.CheckMediaFileAsync();
        }

        public Task<MediaPlayResult> PlayAsync(MediaPlayArgs args)
        {
            // The commands below share this pattern: return at once with no window, otherwise wait
            // for any recreation to finish, then re-check the field, which may have become null
            // during the wait.
            if (mediaWindow == null)
            {
                return Task.FromResult(playerNotPresentResult);
            }
            mreCanProcessCommands.Wait();
            return mediaWindow?.PlayAsync(args) ?? Task.FromResult(playerNotPresentResult);
        }

        public MediaPlayResult Play(MediaPlayArgs args)
        {
            if (mediaWindow == null)
            {
                return playerNotPresentResult;
            }
            mreCanProcessCommands.Wait();
            return mediaWindow?.Play(args) ?? playerNotPresentResult;
        }

        public Task StopAsync()
        {
            if (mediaWindow == null)
            {
                return Task.CompletedTask;
            }
            mreCanProcessCommands.Wait();
            return mediaWindow?.StopAsync() ?? Task.CompletedTask;
        }

        public Task PauseAsync()
        {
            if (mediaWindow == null)
            {
                return Task.CompletedTask;
            }
            mreCanProcessCommands.Wait();
            return mediaWindow?.PauseAsync() ?? Task.CompletedTask;
        }

        public Task ResumeAsync()
        {
            if (mediaWindow == null)
            {
                return Task.CompletedTask;
            }
            mreCanProcessCommands.Wait();
            return mediaWindow?.ResumeAsync() ?? Task.CompletedTask;
        }

        public void Dispose()
        {
            // Only the gate is disposed; the window is closed by ProgramClose.
            mreCanProcessCommands.Dispose();
        }
    }
}
