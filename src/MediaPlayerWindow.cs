/*
 * Hosts a MediaElement in a WPF window and plays one media file at a time under manual control,
 * while callers on other threads drive it through async methods that queue work onto the UI
 * dispatcher. Mute, volume, speed and visibility are cached in fields so their getters return at
 * once, and the element is updated later on the UI thread. OpenMediaFileAsync records the path and
 * sets the Source, and only then can PlayAsync start playback; Play refuses while Source is null.
 * A 100 ms timer runs whenever the state is Playing or Paused and raises SyncMediaPlayer with the
 * position. The element's opened, ended and failed events update Length, IsMediaOpened and
 * MediaState and raise matching events; a failure keeps a snapshot in MediaError and closes the
 * window.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using ZenriVel.DotNetShared;
using ZenriVel.DotNetShared.OS.Interfaces;
using ZenriVel.DotNetShared.Threading;
using RestoreWindowPlace;
using Res = ZenriVel.DotNetShared.Properties.Resources;

namespace ZenriVel.Tray;

public class MediaPlayerWindow : Window
{
	readonly ILogger logger;
	readonly ILORActivation lorActivation;
	readonly DispatcherTimer mediaPlayerSyncTimer;
	readonly MediaElement mediaElement;
	readonly WindowPlace windowPlace;

	/// <summary>
	/// The windowed state to return to when fullscreen ends; it is saved only while the window
	/// still has a border.
	/// </summary>
	WindowState lastWindowState;
	/// <summary>
	/// The requested fullscreen flag, kept even when fullscreen is not supported, so F11 and
	/// double-click toggle from what was asked for.
	/// </summary>
	bool lastFullScreen;

	/// <summary>
	/// Changed only through the MediaState setter, so the sync timer stays in step with it.
	/// </summary>
	LorMediaState mediaState;
	bool isMuted;
	int volume;
	double speedRatio = 1.0;
	bool isWindowVisible;

	internal MediaPlayerWindow(ILORActivation lorActivation, WindowPlace windowPlace)
	{
		logger = Global.LogFactory.CreateLogger<MediaPlayerWindow>();

		Title = Res.VideoPlayback;
		Width = 800;
		Height = 450;
		Background = Brushes.Black;
		// Hidden until Play shows it; Stop collapses it again.
		Content = mediaElement = new MediaElement { Visibility = Visibility.Collapsed, ScrubbingEnabled = false };
		this.lorActivation = lorActivation;
		this.windowPlace = windowPlace;

		mediaPlayerSyncTimer = new DispatcherTimer(DispatcherPriority.Send)
		{
			Interval = TimeSpan.FromMilliseconds(100),
			IsEnabled = false,
		};
		mediaPlayerSyncTimer.Tick += MediaPlayerSyncTimer_Tick;

		mediaElement.MediaFailed += MediaElement_MediaFailed;
		mediaElement.MediaOpened += MediaElement_MediaOpened;
		mediaElement.MediaEnded += MediaElement_MediaEnded;
		// Manual behavior lets the Play, Pause and Stop calls control the element, and the media
		// does not start by itself when loaded.
		mediaElement.LoadedBehavior = System.Windows.Controls.MediaState.Manual;
		mediaElement.UnloadedBehavior = System.Windows.Controls.MediaState.Manual;
		isMuted = mediaElement.IsMuted;
		// Element volume runs from 0 to 1 and is scaled to 0..100, for example 0.5 becomes 50.
		volume = Convert.ToInt32(mediaElement.Volume * 100);

		MouseDoubleClick += MediaPlayerWindow_MouseDoubleClick;
		KeyDown += MediaPlayerWindow_KeyDown;
		IsVisibleChanged += MediaPlayerWindow_IsVisibleChanged;
	}

	internal event EventHandler<MediaSyncEventArgs>? SyncMediaPlayer;
	internal event EventHandler<MediaOpenedEventArgs>? MediaOpened;
	internal event EventHandler<MediaEndedEventArgs>? MediaEnded;
	internal string? MediaFilepath { get; private set; }

	internal LorMediaState MediaState
	{
		get { return mediaState; }
		private set
		{
			if (mediaState != value)
			{
				mediaState = value;
				// The timer ticks for Playing and Paused and stops only for Stopped; it is touched
				// only when the state really changes.
				mediaPlayerSyncTimer.IsEnabled = mediaState != LorMediaState.Stopped;
			}
		}
	}

	internal bool IsMediaOpened
	{
		get;
		private set;
	}

	internal MediaFailedEventArgs? MediaError
	{
		get;
		private set;
	}

	internal TimeSpan? Length
	{
		get;
		private set;
	}

	internal TimeSpan PlayerTime
	{
		// Blocks the caller until the UI thread has read Position.
		get => SendToDispatcher(() => mediaElement.Position);
	}

	internal bool IsMuted
	{
		get { return isMuted; }
		set
		{
			if (isMuted != value)
			{
				isMuted = value;
				// The cached value changes at once and the element follows later, so a read
				// straight after the set already sees the new value.
				PostToDispatcher(() => mediaElement.IsMuted = value);
			}
		}
	}

	internal int Volume
	{
		get { return volume; }
		set
		{
			if (volume != value)
			{
				volume = value;
				// The stored value is not clamped, but the element's is: 150 is kept as 150 while
				// the element gets 1.0, and -5 gives 0.0.
				PostToDispatcher(() => mediaElement.Volume = Math.Clamp(value, 0, 100) / 100.0);
			}
		}
	}

	internal double SpeedRatio
	{
		get { return speedRatio; }
		set
		{
			// The 0.0001 tolerance ignores floating-point noise between nearly equal ratios.
			if (Math.Abs(speedRatio - value) > 0.0001)
			{
				speedRatio = value;
				UIDispatcher.QueueActionAsync(() =>
				{
					try
					{
						// Reads the field when the action runs, so a ratio set again before this
						// runs wins; errors from the element are swallowed and the cached ratio
						// keeps the new value.
						mediaElement.SpeedRatio = speedRatio;
					}
					catch (Exception)
					{
					}
				});
			}
		}
	}

	internal bool HasMediaFile => SendToDispatcher(() => mediaElement.Source != null);

	internal void SetFullScreen(bool fullscreen)
	{
		// Recorded before the queued call so the next toggle already reads the requested state.
		lastFullScreen = fullscreen;
		UIDispatcher.QueueActionAsync(() =>
		{
			SetWindowFullscreen(fullscreen);
		});
	}

	internal bool IsWindowVisible
	{
		get { return isWindowVisible; }
		set
		{
			bool showWindow = value;
			// Without video support the window is kept hidden whatever is asked.
			if (!lorActivation.SupportsVideo)
			{
				showWindow = false;
			}
			if (isWindowVisible != showWindow)
			{
				isWindowVisible = showWindow;
				UIDispatcher.QueueActionAsync(() =>
				{
					SetWindowVisible(showWindow);
				});
			}
		}
	}

	internal Task PauseAsync()
	{
		return UIDispatcher.QueueActionAsync(() =>
		{
			try
			{
				mediaElement.Pause();
				MediaState = LorMediaState.Paused;
			}
			catch (Exception e)
			{
				LogUtils.Instance.SendErrorToLOR(logger, e, "PausePlayback");
			}
		});
	}

	internal Task OpenMediaFileAsync(string mediaFilename)
	{
		logger.LogInformation("OpenMediaFileAsync: " + mediaFilename);
		// Resets the cached state on the caller's thread before the Source change is queued on the
		// UI thread.
		SetMediaFilepath(mediaFilename);
		return UIDispatcher.QueueActionAsync(() =>
		{
			SetMediaSource(mediaFilename);
		});
	}

	void SetMediaFilepath(string mediaFilename)
	{
		// Reopening the same path keeps Length and IsMediaOpened; a new path stops the timer and
		// clears them until MediaOpened fires again.
		if (!string.Equals(mediaFilename, MediaFilepath))
		{
			MediaState = LorMediaState.Stopped;
			MediaFilepath = mediaFilename;
			Length = null;
			IsMediaOpened = false;
		}
	}

	void SetMediaSource(string mediaFilename)
	{
		try
		{
			mediaElement.Stop();
			// The Uri constructor throws on a path it cannot parse, which lands in the catch
			// below.
			var uri = new Uri(mediaFilename);
			// The same Uri leaves Source alone, so the file is not reloaded and MediaOpened does
			// not fire again; Length and IsMediaOpened then keep their values because SetMediaFilepath
			// resets them only for a new path.
			if (!uri.Equals(mediaElement.Source))
			{
				logger.LogInformation($"{nameof(SetMediaSource)}: setting Source = {uri}");
				mediaElement.Source = uri;
				Title = System.IO.Path.GetFileName(mediaFilename);
			}
			else
			{
				logger.LogInformation($"{nameof(SetMediaSource)} replay: {mediaElement.Source}");
			}
		}
		catch (Exception e)
		{
			logger.LogError(e, "SetMediaSource: setting Source = " + mediaFilename);
			// The old file must not stay loaded under the new path, or Play would play it.
			mediaElement.Source = null;
		}
	}

	internal async Task CheckMediaFileAsync()
	{
		await UIDispatcher.QueueActionAsync(() =>
		{
			// Loads the recorded path again when the Source was cleared, for example after
			// SetMediaSource failed to build a Uri.
			if (mediaElement.Source == null && string.IsNullOrEmpty(MediaFilepath) == false)
			{
				logger.LogInformation($"{nameof(CheckMediaFileAsync)}: {mediaElement.Source}");
				SetMediaFilepath(MediaFilepath);
				SetMediaSource(MediaFilepath);
			}
		});
	}

	internal Task<MediaPlayResult> PlayAsync(MediaPlayArgs args)
	{
		// On the UI thread Play runs inline and a completed task is returned.
		return PostToDispatcher(() => Play(args));
	}

	internal MediaPlayResult Play(MediaPlayArgs args)
	{
		if (mediaElement.Source == null)
		{
			return new MediaPlayResult("No media file to play");
		}
		string? errorMessage = null;
		Exception? exception = null;
		try
		{
			// A null SpeedRatio in the args keeps the current ratio. A failure here is recorded
			// but playback is still tried; if both steps fail, the second message replaces the
			// first.
			double speedParam = args.SpeedRatio ?? this.speedRatio;
			mediaElement.SpeedRatio = speedParam;
			speedRatio = speedParam;
		}
		catch (Exception e)
		{
			LogUtils.Instance.SendErrorToLOR(logger, e, "StartPlayback");
			exception = e;
			errorMessage = "Unable to set the playback speed" + Environment.NewLine + Environment.NewLine + e.Message;
		}
		try
		{
			TimeSpan time = args.StartTime ?? TimeSpan.Zero;
			logger.LogInformation($"{nameof(Play)}: {mediaElement.Source} StartTime-{time.ToString("hh\\:mm\\:ss", CultureInfo.InvariantCulture)}");
			mediaElement.Visibility = Visibility.Visible;
			// Position is set before Play, so playback starts at StartTime, or at zero when none
			// is given.
			mediaElement.Position = time;
			mediaElement.Play();
			MediaState = LorMediaState.Playing;
		}
		catch (Exception e)
		{
			logger.LogWarning($"{nameof(Play)}: {mediaElement.Source} Error-{e}");
			exception = e;
			errorMessage = "Unable to start playback:" + Environment.NewLine + Environment.NewLine + e.Message;
		}
		// Message and exception are both null when both steps succeed.
		return new MediaPlayResult(errorMessage, exception);
	}

	internal Task StopAsync()
	{
		// Queues the stop and returns; StopSync below blocks until the stop has run on the UI
		// thread.
		return UIDispatcher.QueueActionAsync(Stop);
	}

	internal void StopSync()
	{
		UIDispatcher.SendAction(Stop);
	}

	void Stop()
	{
		try
		{
			mediaElement.Visibility = Visibility.Collapsed;
			// With no Source the window only hides the element and the state is left as it is.
			if (mediaElement.Source != null)
			{
				mediaElement.Stop();
				MediaState = LorMediaState.Stopped;
				logger.LogInformation($"{nameof(Stop)}: {mediaElement.Source}");
			}
		}
		catch (Exception e)
		{
			LogUtils.Instance.SendErrorToLOR(logger, e, "Stop Playback");
		}
	}

	internal Task ResumeAsync()
	{
		return UIDispatcher.QueueActionAsync(() =>
		{
			try
			{
				// Position is not reset, so playback continues from where Pause left it.
				if (mediaElement.Source != null)
				{
					logger.LogInformation($"{nameof(ResumeAsync)}: {mediaElement.Source}");
					mediaElement.Play();
					MediaState = LorMediaState.Playing;
				}
			}
			catch (Exception e)
			{
				LogUtils.Instance.SendErrorToLOR(logger, e, "Resume");
			}
		});
	}

	protected override void OnClosing(CancelEventArgs e)
	{
		// Saved under the same key that IsVisibleChanged uses to restore it.
		windowPlace.Store(this, "MediaPlayerWindow");
		base.OnClosing(e);
	}

	void SetWindowFullscreen(bool fullscreen)
	{
		if (!lorActivation.SupportsFullScreenVideo)
		{
			fullscreen = false;
		}
		// Saving only while bordered keeps a second fullscreen request from storing Maximized:
		// Normal, then fullscreen, saves Normal and leaving returns to Normal.
		if (WindowStyle != WindowStyle.None)
		{
			lastWindowState = WindowState;
		}
		WindowStyle = fullscreen ? WindowStyle.None : WindowStyle.SingleBorderWindow;
		WindowState = fullscreen ? WindowState.Maximized : lastWindowState;
		Cursor = fullscreen ? Cursors.None : Cursors.Arrow;
	}

	void SetWindowVisible(bool isVisible)
	{
		if (!lorActivation.SupportsVideo)
		{
			isVisible = false;
		}
		// Keeps the cached flag in step with what is really shown.
		isWindowVisible = isVisible;
		if (isVisible)
		{
			Show();
			return;
		}
		Hide();
	}

	void MediaPlayerWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
	{
		// The window is made bordered and Normal before the placement is restored, so the saved
		// windowed placement is used, and then fullscreen is applied again as requested.
		if (IsVisible)
		{
			bool wasFullScreen = lastFullScreen;
			WindowStyle = WindowStyle.SingleBorderWindow;
			WindowState = WindowState.Normal;
			windowPlace.Restore(this, "MediaPlayerWindow");
			SetWindowFullscreen(wasFullScreen);
			return;
		}
		// Leaving fullscreen before storing keeps the maximized borderless layout out of the saved
		// placement.
		WindowStyle = WindowStyle.SingleBorderWindow;
		WindowState = WindowState.Normal;
		windowPlace.Store(this, "MediaPlayerWindow");
	}

	void MediaPlayerWindow_KeyDown(object sender, KeyEventArgs e)
	{
		if (e.Key == Key.F11)
		{
			SetFullScreen(!lastFullScreen);
		}
	}

	void MediaPlayerWindow_MouseDoubleClick(object sender, MouseButtonEventArgs e)
	{
		SetFullScreen(!lastFullScreen);
	}
	
	void MediaPlayerSyncTimer_Tick(object? sender, EventArgs e)
	{
		// DispatcherTimer ticks on the window's thread, so Position can be read directly here.
		SyncMediaPlayer?.Invoke(this, new MediaSyncEventArgs(MediaFilepath ?? String.Empty)
		{
			Length = Length ?? TimeSpan.Zero,
			IsMediaOpened = IsMediaOpened,
			MediaState = MediaState,
			PlayerTime = mediaElement.Position,
		});
	}

	void MediaElement_MediaOpened(object sender, RoutedEventArgs e)
	{
		// The mm:ss format drops hours; it is used only for the log line.
		string timeString = mediaElement.NaturalDuration.HasTimeSpan ? mediaElement.NaturalDuration.TimeSpan.ToString("mm\\:ss") : mediaElement.NaturalDuration.ToString();
		logger.LogInformation($"{nameof(MediaElement_MediaOpened)}: {mediaElement.Source} Duration-{timeString}");
		IsMediaOpened = true;
		// Media without a time span leaves Length null, which the events report as zero.
		if (mediaElement.NaturalDuration.HasTimeSpan)
		{
			Length = mediaElement.NaturalDuration.TimeSpan;
		}
		MediaOpened?.Invoke(this, new MediaOpenedEventArgs(MediaFilepath ?? string.Empty)
		{
			Length = Length ?? TimeSpan.Zero,
			IsMediaOpened = IsMediaOpened,
			MediaState = MediaState,
			PlayerTime = mediaElement.Position,
		});
	}

	void MediaElement_MediaEnded(object sender, RoutedEventArgs e)
	{
		logger.LogInformation($"{nameof(MediaElement_MediaEnded)}: {mediaElement.Source}");
		// Stopping turns the sync timer off before listeners hear of the end.
		MediaState = LorMediaState.Stopped;
		MediaEnded?.Invoke(this, new MediaEndedEventArgs(MediaFilepath ?? string.Empty)
		{
			Length = Length ?? TimeSpan.Zero,
			IsMediaOpened = IsMediaOpened,
			MediaState = MediaState,
			PlayerTime = mediaElement.Position,
		});
	}

	void MediaElement_MediaFailed(object sender, ExceptionRoutedEventArgs e)
	{
		logger.LogWarning($"{nameof(MediaElement_MediaFailed)}: '{mediaElement.Source}' Error-{e.ErrorException}");
		MediaState = LorMediaState.Stopped;
		// Takes a snapshot of playback and window settings before Close, which in turn stores the
		// window placement in OnClosing.
		MediaError = new MediaFailedEventArgs(MediaFilepath ?? string.Empty, e.ErrorException)
		{
			Length = Length ?? TimeSpan.Zero,
			IsMediaOpened = IsMediaOpened,
			MediaState = MediaState,
			PlayerTime = mediaElement.Position,
			IsFullScreen = lastFullScreen,
			IsWindowVisible = IsWindowVisible,
			IsMuted = IsMuted,
			Volume = Volume,
		};
		Close();
	}

	Task<T> PostToDispatcher<T>(Func<T> func)
	{
		// Already on the UI thread, the function runs inline instead of being queued.
		if (Dispatcher.CheckAccess())
		{
			return Task.FromResult(func());
		}
		return Dispatcher.InvokeAsync(func, DispatcherPriority.Normal).Task;
	}

	/// <summary>
	/// Unlike PostToDispatcher, this blocks the calling thread until the UI thread returns the
	/// value.
	/// </summary>
	T SendToDispatcher<T>(Func<T> func)
	{
		if (Dispatcher.CheckAccess())
		{
			return func();
		}
		return Dispatcher.Invoke(func, DispatcherPriority.Normal);
	}
}
