/*
 * Shows a video from a URL through an AVPro MediaPlayer inside a toolbar-equipped container.
 * Setting VideoUrl, including through data binding, opens the media. The container opens only once
 * metadata arrives, so its size can follow the video's resolution. At that point volume is set to
 * the default and linked to the toolbar slider. The Play button toggles playback and keeps the
 * toolbar's button state matched to it.
 */
using Cysharp.Threading.Tasks;
using Peppermint.DataBinding;
using RenderHeads.Media.AVProVideo;
using BraviLor.Scripts.Utilities;
using BraviLor.Scripts.ViewModels;
using BraviLor.Scripts.Views;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class VideoContainerView : ContainerView
{
    [SerializeField]
    MediaPlayer mediaPlayer;

    public string VideoUrl
    {
        // Write-only. The true argument asks the player to start playback as soon as the media
        // opens.
        set => mediaPlayer.OpenMedia(MediaPathType.AbsolutePathOrURL, value, true);
    }

    Vector2 VideoResolution => new(mediaPlayer.Info.GetVideoWidth(), mediaPlayer.Info.GetVideoHeight());

    protected override void Awake()
    {
        base.Awake();
        // Starts fully transparent, before any media has opened.
        Opacity = 0f;
        mediaPlayer.Events.AddListener(OnMediaEvents);
        ButtonTypes.Add(ContainerToolbar.ButtonType.Volume);
        ButtonTypes.Add(ContainerToolbar.ButtonType.Play);
    }

    protected override void OnButtonRelease(ContainerToolbar.ButtonType buttonType)
    {
        base.OnButtonRelease(buttonType);
        if (buttonType == ContainerToolbar.ButtonType.Play)
        {
            TogglePlayVideo();
        }
    }

    void TogglePlayVideo()
    {
        bool isPlaying = mediaPlayer.Control.IsPlaying();
        if (isPlaying)
        {
            mediaPlayer.Control.Pause();
        }
        else
        {
            mediaPlayer.Control.Play();
        }

        // isPlaying is the state before the toggle. If the toolbar still shows that state, it is
        // stale and gets flipped, so after pausing a playing video a button showing true becomes
        // false.
        if (toolbar.GetButtonState(ContainerToolbar.ButtonType.Play) == isPlaying)
        {
            toolbar.ToggleButton(ContainerToolbar.ButtonType.Play);
        }
    }

    protected override void AddBindings()
    {
        base.AddBindings();
        // Binds the view model's VideoUrl to this property, so URL changes reopen media.
        Bindings.Add(new Binding(nameof(VideoUrl), this, nameof(VideoUrl)));
    }

    void OnMediaEvents(MediaPlayer player, MediaPlayerEvent.EventType eventType, ErrorCode errorCode)
    {
        if (eventType == MediaPlayerEvent.EventType.MetaDataReady)
        {
            OnMetaDataReady();
        }
    }

    void OnMetaDataReady()
    {
        // Sizes the container from the video resolution within the view model's min and max, then
        // keeps it on screen at its current position.
        Vector2 size = VectorUtility.FitY(VideoResolution, ContainerViewModel.MinSize, ContainerViewModel.MaxSize);
        Vector2 position = VectorUtility.ClampPosition(Position, size, Vector2.zero, VectorUtility.ScreenSize);
        OpenContainer(size, position).Forget();
        mediaPlayer.Control.SetVolume(VideoContainerViewModel.DefaultVolume);
        toolbar.SetVolume(mediaPlayer.Control.GetVolume());
        // Removing before adding keeps a single handler when metadata arrives again for newly
        // opened media.
        toolbar.VolumeChanged -= OnVolumeChanged;
        toolbar.VolumeChanged += OnVolumeChanged;
    }

    void OnVolumeChanged(float value)
    {
        // Changing the volume also raises this container above the others.
        BringToFront();
        mediaPlayer.Control.SetVolume(value);
    }
}
