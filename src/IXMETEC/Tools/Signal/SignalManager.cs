/*
 * Global registry mapping string ids to receivers, kept in two static dictionaries: one for
 * SignalCatcher components and one for bare delegates. The first registration of an id wins, and
 * later ones are refused with a warning. Sending looks in the catcher table first and then the
 * delegate table, so an id present in both reaches only the catcher. Unregister likewise removes
 * the catcher entry before the delegate one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace IXMETEC.Tools.Signal
{

    public static class SignalManager
    {
        private static Dictionary<string, SignalCatcher> SignalDico = new Dictionary<string, SignalCatcher>();
        private static Dictionary<string, Action> SignalDicoRawAction = new Dictionary<string, Action>();

        public static bool Register(string _id, SignalCatcher signal)
        {
            if (SignalDico.ContainsKey(_id))
            {
                Debug.LogWarning("Signal Catcher failed to register, ID already exists" + "\n" + "Id: " + _id + "\n" +
                               "GameObject's name: " + signal.gameObject.name);
                return false;
            }
            SignalDico.Add(_id, signal);
            return true;
        }

        public static bool Register(string _id, Action action)
        {
            if (SignalDicoRawAction.ContainsKey(_id))
            {
                Debug.LogWarning("Signal Catcher failed to register, ID already exists" + "\n" + "Id: " + _id);
                return false;
            }
            SignalDicoRawAction.Add(_id, action);
            return true;
        }

        public static bool Unregister(string _id)
        {
            if (SignalDico.ContainsKey(_id))
            {
                SignalDico.Remove(_id);
                return true;
            }
            if (SignalDicoRawAction.ContainsKey(_id))
            {
                SignalDicoRawAction.Remove(_id);
                return true;
            }
            return false;
        }

        public static bool SendSignal(string signalID)
        {
            if (SignalDico.ContainsKey(signalID))
            {
                SignalDico[signalID].TriggerSelf();
                return true;
            }
            else if (SignalDicoRawAction.ContainsKey(signalID))
            {
                SignalDicoRawAction[signalID]();
                return true;
            }

            Debug.LogWarning("Trigger target failed to get, ID does not exists" + "\n" + "Id: " + signalID);
            return false;
        }

        public static void Clear()
        {
            if (SignalDico != null)
            {
                // Iterates over a copy because Unregister removes entries from the live dictionary
                // during the loop.
                foreach (var kvp in new Dictionary<string, SignalCatcher>(SignalDico))
                {
                    // Entries whose component is already destroyed compare equal to null under
                    // Unity's equality and stay in the table. Delegate entries are never touched
                    // here.
                    if (kvp.Value != null)
                    {
                        // Catchers in scenes with build index -1, such as the DontDestroyOnLoad
                        // scene, keep their ids.
                        if (kvp.Value.gameObject.scene.buildIndex != -1)
                        {
                            Unregister(kvp.Key);
                        }
                    }
                }
            }
        }
    }
}
