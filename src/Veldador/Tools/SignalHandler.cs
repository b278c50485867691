/*
 * Activates one entity's signal and returns a promise that resolves with the TriggeredNodeID of
 * whichever awaited trigger's signal is caught first. The listeners are set up before the
 * activation runs, and the handler is then passed to the callback so the caller can cancel with
 * ClearSignals. The handler sits on its own persistent GameObject with one SignalCatcher per
 * awaited trigger, and the first catch destroys them all.
 */
using IXMETEC.Tools.Signal;
using UnityEngine;
using System.Collections.Generic;
using System;
using IXMETEC.Module;
using Veldador.Modele;
using RSG;
using Trigger = Veldador.Modele.Trigger;

namespace Veldador.Tools
{
    public class SignalHandler : MonoBehaviour
    {
        private SignalCatcher[] SignalCatchers;

        /// <summary>
        /// With no triggers to wait for, the promise resolves with null right away and the callback
        /// receives null.
        /// </summary>
        public static Promise<string> Create(Entity activate, Trigger[] waiting, Action<SignalHandler> callback)
        {
            Promise<string> promise = new Promise<string>();
            SignalHandler handler = SetSignals(waiting, promise);
            ActivateSignal(activate);
            callback?.Invoke(handler);

            return promise;
        }

        private static void ActivateSignal(Entity activate)
        {
            // Slug is used when it is not empty, otherwise Identifier. Nothing is sent for a null
            // entity or a blank name.
            string identifierOrSlug = activate == null
                ? null
                : string.IsNullOrEmpty(activate.Slug)
                    ? activate.Identifier
                    : activate.Slug;
            
            if (activate == null || string.IsNullOrWhiteSpace(identifierOrSlug))
            {
                return;
            }

            // A name that TriggerManager.Activate refuses (returns false for) is sent as a plain
            // signal instead.
            if (!TriggerManager.Activate(identifierOrSlug))
            {
                SignalManager.SendSignal(identifierOrSlug);
            }
        }

        private static SignalHandler SetSignals(Trigger[] waiting, Promise<string> promise)
        {
            if (waiting == null || waiting.Length == 0)
            {
                promise.Resolve(null);

                return null;
            }
            
            List<Trigger> waitingList = new List<Trigger>();
            for (int index = 0; index < waiting.Length; index++)
            {
                // Triggers with a blank SignalID are skipped. The catcher's id still comes from
                // the trigger's Signal Slug or Identifier, not from SignalID.
                if (!string.IsNullOrWhiteSpace(waiting[index].SignalID))
                {
                    waitingList.Add(waiting[index]);
                }
            }
            if (waitingList.Count == 0)
            {
                promise.Resolve(null);
            }

            GameObject obj = new GameObject("SignalHandler");
            DontDestroyOnLoad(obj);
            SignalHandler handler = obj.AddComponent<SignalHandler>();
            handler.SignalCatchers = new SignalCatcher[waitingList.Count];
            for (int i = 0; i < handler.SignalCatchers.Length; i++)
            {
                handler.SignalCatchers[i] = handler.CreateCatcher(waitingList[i], promise);
            }

            return handler;
        }

        private SignalCatcher CreateCatcher(Trigger waiting, Promise<string> promise)
        {
            SignalCatcher signalCatcher = this.gameObject.AddComponent<SignalCatcher>();

            if (String.IsNullOrEmpty(waiting.Signal.Slug))
            {
                signalCatcher.SetId(waiting.Signal.Identifier);
            }
            else
            {
                signalCatcher.SetId(waiting.Signal.Slug);
            }

            // The first catcher to fire clears every catcher and the handler object, then resolves
            // with its own trigger's TriggeredNodeID.
            signalCatcher.AddListener(delegate ()
            {
                ClearSignals();                
                promise.Resolve(waiting.TriggeredNodeID);
            });

            return signalCatcher;
        }

        public void ClearSignals()
        {
            if (SignalCatchers != null && SignalCatchers.Length > 0)
            {
                for (int i = 0; i < SignalCatchers.Length; i++)
                {
                    Destroy(SignalCatchers[i]);
                }
            }

            // Destroying the GameObject removes the handler with it, so a handler can be cleared
            // only once.
            Destroy(this.gameObject);
        }
    }
}
