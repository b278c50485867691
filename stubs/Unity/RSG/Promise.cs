// Stand-in for the RSG promises library (C-Sharp-Promise, namespace RSG): the non-generic promise
// and its interface, holding only what the game's scripts call. Callbacks run on the thread that
// settles the promise, at once when it is already settled; a rejection skips Then callbacks and
// reaches the next Catch; an exception thrown by a callback rejects the promise that the call
// returned. A rejection that nothing catches is dropped silently.
using System;
using System.Collections.Generic;

namespace RSG
{
    public interface IPromise
    {
        IPromise Catch(Action<Exception> onRejected);
    }

    public class Promise : IPromise
    {
        private readonly Settlement<bool> settlement = new Settlement<bool>();

        public void Resolve()
        {
            settlement.Resolve(true);
        }

        public void Reject(Exception ex)
        {
            settlement.Reject(ex);
        }

        public IPromise Then(Action onResolved)
        {
            var next = new Promise();
            settlement.Subscribe(
                _ =>
                {
                    try { onResolved(); }
                    catch (Exception ex) { next.Reject(ex); return; }
                    next.Resolve();
                },
                next.Reject);
            return next;
        }

        public IPromise Catch(Action<Exception> onRejected)
        {
            var next = new Promise();
            settlement.Subscribe(
                _ => next.Resolve(),
                err =>
                {
                    try { onRejected(err); }
                    catch (Exception ex) { next.Reject(ex); return; }
                    next.Resolve();
                });
            return next;
        }
    }

    /// <summary>
    /// The state shared by both promise kinds: pending, resolved with a value or rejected with an
    /// exception, and the callbacks waiting for it. Settling twice throws, as the library does.
    /// </summary>
    internal sealed class Settlement<T>
    {
        private enum State { Pending, Resolved, Rejected }

        private readonly object gate = new object();
        private State state = State.Pending;
        private T value;
        private Exception error;
        private List<(Action<T> resolved, Action<Exception> rejected)> waiting =
            new List<(Action<T>, Action<Exception>)>();

        public void Resolve(T result)
        {
            List<(Action<T> resolved, Action<Exception> rejected)> toRun;
            lock (gate)
            {
                if (state != State.Pending)
                    throw new InvalidOperationException(
                        "Attempt to resolve a promise that is already " + state + "; a promise can only be resolved while it is pending.");
                state = State.Resolved;
                value = result;
                toRun = waiting;
                waiting = null;
            }
            foreach (var w in toRun)
                w.resolved(result);
        }

        public void Reject(Exception ex)
        {
            List<(Action<T> resolved, Action<Exception> rejected)> toRun;
            lock (gate)
            {
                if (state != State.Pending)
                    throw new InvalidOperationException(
                        "Attempt to reject a promise that is already " + state + "; a promise can only be rejected while it is pending.",
                        ex);
                state = State.Rejected;
                error = ex;
                toRun = waiting;
                waiting = null;
            }
            foreach (var w in toRun)
                w.rejected(ex);
        }

        /// <summary>Runs one of the two callbacks once settled: at once if that has already happened.</summary>
        public void Subscribe(Action<T> onResolved, Action<Exception> onRejected)
        {
            State now;
            lock (gate)
            {
                now = state;
                if (now == State.Pending)
                {
                    waiting.Add((onResolved, onRejected));
                    return;
                }
            }
            if (now == State.Resolved)
                onResolved(value);
            else
                onRejected(error);
        }
    }
}
