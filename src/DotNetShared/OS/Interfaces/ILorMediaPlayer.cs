/*
 * Declares the player's members, its four playback states, the event arguments it raises and the
 * types of a play request and its result. Every event argument carries the file path with a
 * snapshot of length, opened flag, state and player time. A failure also carries the exception and
 * the full-screen, window, mute and volume settings. Play and PlayAsync take an optional speed
 * ratio and start time and return a result holding an error message and an optional exception.
 */
namespace ZenriVel.DotNetShared.OS.Interfaces;

/// <summary>
/// The media player that other programs command to play a show's audio and video.
/// </summary>
public interface ILorMediaPlayer
{
    event EventHandler<MediaSyncEventArgs>? SyncMediaPlayer;
    event EventHandler<MediaFailedEventArgs>? MediaFailed;
    event EventHandler<MediaOpenedEventArgs>? MediaOpened;
    event EventHandler<MediaEndedEventArgs>? MediaEnded;

    bool IsMediaPlayerPresent { get; }
    bool IsWindowVisible { get; set; }
    TimeSpan PlayerTime { get; }
    /// <summary>
    /// Nullable here, while the event arguments carry Length as a plain TimeSpan.
    /// </summary>
    TimeSpan? Length { get; }
    string? MediaFilepath { get; }
    bool HasMediaFile { get; }
    bool IsMediaOpened { get; }
    LorMediaState MediaState { get; }
    bool IsMuted { get; set; }
    int Volume { get; set; }

    void SetFullScreen(bool fullscreen);
    void OpenMediaFile(string mediaFilepath);
    Task CheckMediaFileAsync();
    Task<MediaPlayResult> PlayAsync(MediaPlayArgs args);
    MediaPlayResult Play(MediaPlayArgs args);
    Task StopAsync();
    Task PauseAsync();
    Task ResumeAsync();
    void ProgramClose();
}

public enum LorMediaState
{
    Empty,
    Stopped,
    Playing,
    Paused,
}

/// <summary>
/// The player's state when an event is raised.
/// </summary>
public abstract class MediaEventArgs(string mediaFilepath) : EventArgs
{
    public string MediaFilepath { get; } = mediaFilepath;
    public TimeSpan Length { get; init; }
    public bool IsMediaOpened { get; init; }
    public LorMediaState MediaState { get; init; }
    public TimeSpan PlayerTime { get; init; }
}

public class MediaSyncEventArgs(string mediaFilepath) : MediaEventArgs(mediaFilepath);

public class MediaOpenedEventArgs(string mediaFilepath) : MediaEventArgs(mediaFilepath);

public class MediaEndedEventArgs(string mediaFilepath) : MediaEventArgs(mediaFilepath);

public class MediaFailedEventArgs(string mediaFilepath, Exception errorException) : MediaEventArgs(mediaFilepath)
{
    public Exception ErrorException { get; } = errorException;
    public bool IsFullScreen { get; init; }
    public bool IsWindowVisible { get; init; }
    public bool IsMuted { get; init; }
    public int Volume { get; init; }
}

public class MediaPlayArgs
{
    public double? SpeedRatio { get; init; }
    public TimeSpan? StartTime { get; init; }
}

/// <summary>
/// ErrorMessage must be given; Exception is null when left out.
/// </summary>
public record MediaPlayResult(string? ErrorMessage, Exception? Exception = null);
