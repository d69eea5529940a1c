// Stand-in for UnityEngine.AsyncOperation: an operation that finishes later. isDone turns true and
// `completed` is raised once the owner (a derived operation, such as a web request's) calls Complete;
// a handler added after that is called at once, as in Unity.
using System;

namespace UnityEngine
{
    public class AsyncOperation
    {
        private readonly object _lock = new();
        private Action<AsyncOperation> _completed;

        public bool isDone { get; private set; }

        public event Action<AsyncOperation> completed
        {
            add
            {
                lock (_lock)
                {
                    if (!isDone)
                    {
                        _completed += value;
                        return;
                    }
                }
                value?.Invoke(this);
            }
            remove
            {
                lock (_lock)
                    _completed -= value;
            }
        }

        protected internal void Complete()
        {
            Action<AsyncOperation> handlers;
            lock (_lock)
            {
                if (isDone)
                    return;
                isDone = true;
                handlers = _completed;
                _completed = null;
            }
            handlers?.Invoke(this);
        }
    }
}
