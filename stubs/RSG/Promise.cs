// Stand-in for RSG promises: the small subset the game and PromiseTimer use.
using System;
using System.Collections.Generic;

namespace RSG
{
    public enum PromiseState
    {
        Pending,
        Rejected,
        Resolved
    }

    public class ExceptionEventArgs : EventArgs
    {
        public ExceptionEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; private set; }
    }

    public interface IPromise
    {
        void Done(Action onResolved);
    }

    public interface IPromise<T>
    {
        void Done(Action<T> onResolved);
    }

    public interface IPendingPromise
    {
        void Resolve();
        void Reject(Exception ex);
    }

    public struct TimeData
    {
        public float elapsedTime;
        public float deltaTime;
    }

    public interface IPromiseTimer
    {
        IPromise WaitFor(float seconds);
        IPromise WaitWhile(Func<TimeData, bool> predicate);
        IPromise WaitUntil(Func<TimeData, bool> predicate);
        void Update(float deltaTime);
    }

    public class Promise<T> : IPromise<T>
    {
        private List<Action<T>> waiting = new List<Action<T>>();
        private T value;
        private Exception rejection;

        public PromiseState CurState { get; private set; }

        public void Resolve(T value)
        {
            Settle(PromiseState.Resolved, value, null);
        }

        public void Reject(Exception ex)
        {
            Settle(PromiseState.Rejected, default(T), ex);
        }

        public void Done(Action<T> onResolved)
        {
            if (CurState == PromiseState.Pending)
                waiting.Add(onResolved);
            else
                Run(onResolved);
        }

        private void Settle(PromiseState state, T result, Exception ex)
        {
            // Settling a promise twice throws InvalidOperationException here, where RSG throws its
            // own PromiseStateException.
            if (CurState != PromiseState.Pending)
                throw new InvalidOperationException("Promise is already " + CurState);

            CurState = state;
            value = result;
            rejection = ex;
            var callbacks = waiting;
            waiting = null;
            foreach (var callback in callbacks)
                Run(callback);
        }

        private void Run(Action<T> onResolved)
        {
            if (CurState == PromiseState.Rejected)
            {
                Promise.ReportUnhandled(this, rejection);
                return;
            }

            try
            {
                onResolved(value);
            }
            catch (Exception ex)
            {
                Promise.ReportUnhandled(this, ex);
            }
        }
    }

    /// <summary>
    /// Wraps a Promise&lt;object&gt; and offers only Done, Resolve and Reject, unlike RSG's
    /// Promise, which also has Then, Catch and its other chaining methods.
    /// </summary>
    public class Promise : IPromise, IPendingPromise
    {
        private readonly Promise<object> inner = new Promise<object>();

        public static event EventHandler<ExceptionEventArgs> UnhandledException;

        public PromiseState CurState
        {
            get { return inner.CurState; }
        }

        public void Resolve()
        {
            inner.Resolve(null);
        }

        public void Reject(Exception ex)
        {
            inner.Reject(ex);
        }

        public void Done(Action onResolved)
        {
            inner.Done(value => onResolved());
        }

        internal static void ReportUnhandled(object sender, Exception ex)
        {
            UnhandledException?.Invoke(sender, new ExceptionEventArgs(ex));
        }
    }
}
