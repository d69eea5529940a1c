/*
 * Shows cache download progress and hands over to the wall-mode canvas when the view model reports
 * completion. On Start it records the progress bar's starting size, subscribes to
 * DownloadCompleted, binds the status message, description and progress to view-model properties,
 * and then awaits the view model's Init. On completion it creates the wall-mode canvas behind
 * itself, waits for its theme, then fades out and destroys its own GameObject.
 */
using System;
using DG.Tweening;
using Peppermint.DataBinding;
using BraviLor.Scripts.ViewModels;
using TMPro;
using UnityEngine;

namespace BraviLor.Scripts.Views
{
    public class CacheCanvasView : View<CacheCanvasViewModel>
    {
        [SerializeField]
        private CanvasGroup canvasGroup;
        [SerializeField]
        private RectTransform progressImage;
        [SerializeField]
        private TMP_Text statusMessage;
        [SerializeField]
        private TMP_Text statusDescription;
        [SerializeField]
        private WallModeCanvasView wallModeCanvasPrefab;

        private Vector2 _initialProgressImageSize;

        private double _progress;
        /// <summary>
        /// Write-only binding target that scales the bar's width and keeps its height: a progress
        /// of 0.25 with a starting width of 800 gives a width of 200. No clamping is applied.
        /// </summary>
        public double Progress
        {
            set
            {
                _progress = value;
                progressImage.sizeDelta = new Vector2((float) (_progress * _initialProgressImageSize.x),
                    _initialProgressImageSize.y);
            }
        }
        
        public string StatusMessage
        {
            set => statusMessage.SetText(value, true);
        }
        
        public string StatusDescription
        {
            set => statusDescription.SetText(value, true);
        }
        
        private void Start() => Init();

        protected override async void Init(CacheCanvasViewModel canvasViewModel = null)
        {
            base.Init(canvasViewModel);
            
            // Read before any binding can set Progress, because Progress scales from this size.
            _initialProgressImageSize = progressImage.sizeDelta;
            ViewModel.DownloadCompleted += OnDownloadCompleted;

            CreateBindings();
            await ViewModel.Init();
        }

        protected override void CreateBindings()
        {
            Bindings.Add(new Binding(nameof(ViewModel.StatusMessage), this, nameof(StatusMessage)));
            Bindings.Add(new Binding(nameof(ViewModel.StatusDescription), this, nameof(StatusDescription)));
            Bindings.Add(new Binding(nameof(ViewModel.DownloadProgress), this, nameof(Progress)));
            base.CreateBindings();
        }

        private async void OnDownloadCompleted()
        {
            var parent = transform.parent;
            var wallMode = Instantiate(wallModeCanvasPrefab, parent);
            // Moved to the first sibling position, behind this canvas in hierarchy order, before
            // the fade starts.
            wallMode.transform.SetAsFirstSibling();
            await wallMode.LoadTheme();
            
            // Fade out canvas
            FadeOut();
        }

        private void FadeOut()
        {
            // Fades alpha to 0 over half a second and destroys the GameObject only when the tween
            // completes, which in turn runs OnDestroy.
            canvasGroup.DOFade(0, 0.5f).OnComplete(() =>
            {
                // Destroy Canvases
                Destroy(gameObject);
            });
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            ViewModel.DownloadCompleted -= OnDownloadCompleted;
        }

        /// <summary>
        /// The view model's Destroy runs only on application quit; destroying this view in FadeOut
        /// does not call it.
        /// </summary>
        private void OnApplicationQuit()
        {
            ViewModel.Destroy();
        }
    }
}
