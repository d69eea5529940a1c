/*
 * Video form of a plot detail media view. It opens a cached asset's URL without autoplay, sizes
 * the video and its background to the aspect ratio once the metadata is ready, and toggles play
 * and pause on a single click. A double click forwards the asset through OnClick and pauses
 * playback. Play and pause each flash their icon with a scale-and-fade animation.
 */
using System;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using RenderHeads.Media.AVProVideo;
using BraviLor.Scripts.Models;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BraviLor.Scripts.Views
{
    public class PlotDetailVideo : PlotDetailMedia
    {
        [SerializeField] private MediaPlayer mediaPlayer;
        [SerializeField] private RectTransform videoRectTransform;
        [SerializeField] private AspectRatioFitter aspectRatioFitter;
        [SerializeField] private AspectRatioFitter bgAspectRatioFitter;
        [SerializeField] private CanvasGroup playButton;
        [SerializeField] private CanvasGroup pauseButton;
        
        private CachedAsset _asset;
        /// <summary>
        /// Starting at MinValue means the first click can never count as a double click.
        /// </summary>
        private DateTime _timeAtLastClick = DateTime.MinValue;

        public override Color mediaBackgroundColour { set { } }

        public override Action<CachedAsset> OnClick { get; set; }
        public bool IsPlaying => mediaPlayer.Control.IsPlaying();

        public override float HorizontalAlignment
        {
            get => videoRectTransform.pivot.x;
            // Only pivot.x changes, and it is clamped to 0..1.
            set => videoRectTransform.pivot = new Vector2(Mathf.Clamp01(value), videoRectTransform.pivot.y);
        }

        private void Awake()
        {
            mediaPlayer.Events.AddListener(OnMediaEvents);
        }
        
        /// <summary>
        /// Polls once per frame and completes when the player can play or reports any error. It
        /// does not throw on an error.
        /// </summary>
        public override async UniTask LoadMedia(CachedAsset asset)
        {
            _asset = asset;
            mediaPlayer.OpenMedia(MediaPathType.AbsolutePathOrURL, asset.CachedUrl, false);
            while (!mediaPlayer.Control.CanPlay() && mediaPlayer.Control.GetLastError() == ErrorCode.None) await UniTask.Yield();
        }

        private void OnMediaEvents(MediaPlayer player, MediaPlayerEvent.EventType eventType, ErrorCode errorCode)
        {
            if (eventType != MediaPlayerEvent.EventType.MetaDataReady)
            {
                return;
            }

            var videoSize = new Vector2(mediaPlayer.Info.GetVideoWidth(), mediaPlayer.Info.GetVideoHeight());
            // Example: 1920x1080 gives about 1.778. A zero height gives positive infinity, which
            // the clamp turns into 1000.
            var aspectRatio = Mathf.Clamp(videoSize.x / videoSize.y, 0.001f, 1000);
            aspectRatioFitter.aspectRatio = aspectRatio;
            bgAspectRatioFitter.aspectRatio = aspectRatio;
        }

        /// <summary>
        /// Clicks closer than 0.5 s count as a double click. A double click does not update the
        /// timestamp, so clicks at 0, 0.3 and 0.6 s give play, then forward-and-pause, then play
        /// again, because 0.6 s is measured from the first click.
        /// </summary>
        public override void OnPointerClick(PointerEventData eventData)
        {
            var now = DateTime.Now;
            var isDoubleClick = (now - _timeAtLastClick).TotalSeconds < 0.5f;
            if (isDoubleClick)
            {
                OnClick?.Invoke(_asset);
                if (mediaPlayer.Control.IsPlaying())
                {
                    PauseVideo();
                }
            }
            else
            {
                _timeAtLastClick = now;
                if (mediaPlayer.Control.IsPlaying())
                {
                    PauseVideo();
                }
                else
                {
                    PlayVideo();
                }   
            }
            
        }

        public void PlayVideo()
        {
            mediaPlayer.Control.Play();
            AnimateButton(playButton, 0.5f);
        }
        
        public void PauseVideo()
        {
            mediaPlayer.Control.Pause();
            AnimateButton(pauseButton, 0.5f);
        }

        /// <summary>
        /// Kills running tweens without completing them, then grows the icon from zero to double
        /// size over the duration. Example: with 0.5 s, the icon fades in for 0.125 s, waits 0.25 s
        /// and fades out for 0.125 s, ending with the scale.
        /// </summary>
        private void AnimateButton(CanvasGroup buttonCanvasGroup, float duration)
        {
            var rectTransform = buttonCanvasGroup.transform;
            buttonCanvasGroup.DOKill(false);
            rectTransform.DOKill(false);
            rectTransform.localScale = Vector3.zero;
            buttonCanvasGroup.transform.DOScale(new Vector3(2, 2, 1), duration);
            buttonCanvasGroup.DOFade(1, duration * 0.25f).OnComplete(() =>
            {
                buttonCanvasGroup.DOFade(0, duration * 0.25f).SetDelay((duration * 0.5f));
            });
        }
    }
}
