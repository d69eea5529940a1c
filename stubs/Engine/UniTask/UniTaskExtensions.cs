// Stand-in for UniTask's bridges: awaiting a UnityEngine.AsyncOperation (a web request's operation)
// and awaiting a DOTween tween (ToUniTask, WithCancellation), which completes when the tween completes
// or is killed; with TweenCancelBehaviour.Kill a cancelled token kills the tween and the await completes.
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using DG.Tweening;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public enum TweenCancelBehaviour
    {
        Kill
    }

    public static class UnityAsyncExtensions
    {
        public static UniTask ToUniTask(this AsyncOperation asyncOperation)
        {
            var source = new TaskCompletionSource();
            asyncOperation.completed += _ => source.TrySetResult();
            return new UniTask(source.Task);
        }

        public static TaskAwaiter GetAwaiter(this AsyncOperation asyncOperation) => asyncOperation.ToUniTask().GetAwaiter();

        public static UniTask ToUniTask(this Tween tween, TweenCancelBehaviour tweenCancelBehaviour = TweenCancelBehaviour.Kill,
            CancellationToken cancellationToken = default)
        {
            if (!tween.IsActive)
                return UniTask.CompletedTask;
            var source = new TaskCompletionSource();
            tween.Finished += () => source.TrySetResult();
            if (cancellationToken.CanBeCanceled)
            {
                CancellationTokenRegistration registration = cancellationToken.Register(() => tween.Kill());
                source.Task.ContinueWith(_ => registration.Dispose(), TaskContinuationOptions.ExecuteSynchronously);
            }
            return new UniTask(source.Task);
        }

        public static UniTask WithCancellation(this Tween tween, CancellationToken cancellationToken) =>
            tween.ToUniTask(TweenCancelBehaviour.Kill, cancellationToken);
    }
}
