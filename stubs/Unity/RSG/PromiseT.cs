// Stand-in for the RSG promises library (C-Sharp-Promise, namespace RSG): the promise of a value
// and its interface, holding only what the game's scripts call. Same rules as Promise: callbacks
// run on the settling thread (at once when already settled), a rejection skips Then callbacks down
// to the next Catch, and an exception thrown by a callback rejects the returned promise.
using System;

namespace RSG
{
    public interface IPromise<PromisedT>
    {
        IPromise Then(Action<PromisedT> onResolved);
        IPromise Catch(Action<Exception> onRejected);
    }

    public class Promise<PromisedT> : IPromise<PromisedT>
    {
        private readonly Settlement<PromisedT> settlement = new Settlement<PromisedT>();

        public void Resolve(PromisedT value)
        {
            settlement.Resolve(value);
        }

        public void Reject(Exception ex)
        {
            settlement.Reject(ex);
        }

        public IPromise Then(Action<PromisedT> onResolved)
        {
            var next = new Promise();
            settlement.Subscribe(
                value =>
                {
                    try { onResolved(value); }
                    catch (Exception ex) { next.Reject(ex); return; }
                    next.Resolve();
                },
                next.Reject);
            return next;
        }

        public IPromise<ConvertedT> Then<ConvertedT>(Func<PromisedT, ConvertedT> transform)
        {
            var next = new Promise<ConvertedT>();
            settlement.Subscribe(
                value =>
                {
                    ConvertedT converted;
                    try { converted = transform(value); }
                    catch (Exception ex) { next.Reject(ex); return; }
                    next.Resolve(converted);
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
}
