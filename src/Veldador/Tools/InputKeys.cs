/*
 * Offers static modifier-key checks and a stack of listeners for each of Escape and Tab. Listeners
 * are pushed with AddSpecialKeyListener. When the key is pressed, Update passes it only to the
 * most recently added listener, which returns true to be removed or false to stay. Dispatch needs
 * an active InputKeys component, but the stacks are static and shared.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Veldador.Tools
{
    public class InputKeys : MonoBehaviour
    {
        /// <summary>
        /// AltGr counts as Alt here, so holding AltGr alone makes Alt true.
        /// </summary>
        public static bool Alt { get { return Input.GetKey(KeyCode.RightAlt) || Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.AltGr); } }

        public static bool AltDown { get { return Input.GetKeyDown(KeyCode.RightAlt) || Input.GetKeyDown(KeyCode.LeftAlt) || Input.GetKeyDown(KeyCode.AltGr); } }

        public static bool AltUp { get { return Input.GetKeyUp(KeyCode.RightAlt) || Input.GetKeyUp(KeyCode.LeftAlt) || Input.GetKeyUp(KeyCode.AltGr); } }

        public static bool Shift { get { return Input.GetKey(KeyCode.RightShift) || Input.GetKey(KeyCode.LeftShift); } }

        public static bool ShiftDown { get { return Input.GetKeyDown(KeyCode.RightShift) || Input.GetKeyDown(KeyCode.LeftShift); } }

        public static bool ShiftUp { get { return Input.GetKeyUp(KeyCode.RightShift) || Input.GetKeyUp(KeyCode.LeftShift); } }

        public static bool Control { get { return Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl); } }

        public static bool Command { get { return Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand); } }

        public static bool ControlOrCommand { get { return Control || Command; } }
        public enum SpecialKey { Escape, Tab}
        private static Dictionary<SpecialKey, Stack<Func<bool>>> OnSpecialKey = new Dictionary<SpecialKey, Stack<Func<bool>>>();

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
                SpecialKeyDown(SpecialKey.Escape);
            if (Input.GetKeyDown(KeyCode.Tab))
                SpecialKeyDown(SpecialKey.Tab);
        }

        public static void AddSpecialKeyListener(SpecialKey key, Func<bool> listener)
        {
            if (!OnSpecialKey.ContainsKey(key))
                OnSpecialKey.Add(key, new Stack<Func<bool>>());
            OnSpecialKey[key].Push(listener);
        }

        public static void RemoveSpecialKeyListener(SpecialKey key, Func<bool> listener)
        {
            if (!OnSpecialKey.ContainsKey(key) || OnSpecialKey[key].Count == 0)
                return;
            // Pops from the top until the listener is found. The matching entry is dropped, and
            // everything above it is pushed back in its old order. If the listener is absent,
            // every entry is restored; if it occurs twice, only the upper one is removed.
            Func<bool> func = OnSpecialKey[key].Pop();
            Stack<Func<bool>> popped = new Stack<Func<bool>>();
            while(func != listener)
            {
                popped.Push(func);
                if (OnSpecialKey[key].Count <= 0)
                    break;
                func = OnSpecialKey[key].Pop();
            }
            while (popped.Count > 0)
            {
                OnSpecialKey[key].Push(popped.Pop());
            }
        }

        private void SpecialKeyDown(SpecialKey key)
        {
            if (!OnSpecialKey.ContainsKey(key) || OnSpecialKey[key].Count == 0)
                return;
            Func<bool> func = OnSpecialKey[key].Pop();
            // A true result consumes the listener, so the next press goes to the listener beneath
            // it. A false result pushes it back on top. A null entry is discarded without being
            // called.
            if (func != null && !func())
                OnSpecialKey[key].Push(func);
        }
    }
}
