// Stand-in for UniTask (Cysharp.Threading.Tasks): an awaitable that is complete by default,
// and the completion source the game's own work completes later.
using System;
using System.Runtime.CompilerServices;

namespace Cysharp.Threading.Tasks
{
    public readonly struct UniTask
    {
        private readonly UniTaskCompletionSource _source;

        internal UniTask(UniTaskCompletionSource source)
        {
            _source = source;
        }

        public Awaiter GetAwaiter()
        {
            return new Awaiter(_source);
        }

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            private readonly UniTaskCompletionSource _source;

            internal Awaiter(UniTaskCompletionSource source)
            {
                _source = source;
            }

            public bool IsCompleted => _source == null || _source.Done;

            /// <summary>
            /// GetResult never throws in this stub, since its source can't be faulted or canceled;
            /// in UniTask it rethrows the exception or cancellation that the task ended with.
            /// </summary>
            public void GetResult()
            {
            }

            public void OnCompleted(Action continuation)
            {
                if (IsCompleted)
                {
                    continuation();
                }
                else
                {
                    _source.Continuations += continuation;
                }
            }

            public void UnsafeOnCompleted(Action continuation)
            {
                OnCompleted(continuation);
            }
        }
    }

    public sealed class UniTaskCompletionSource
    {
        internal bool Done;
        internal Action Continuations;

        public UniTask Task => new UniTask(this);

        public bool TrySetResult()
        {
            if (Done)
            {
                return false;
            }
            Done = true;
            var continuations = Continuations;
            Continuations = null;
            continuations?.Invoke();
            return true;
        }
    }
}
