/*
 * Detects a typed key sequence. Pressing the first character of Secret starts Listen, which waits
 * up to TimeOut seconds for each next character, restarting the window after every hit, and raises
 * OnCode when the whole sequence arrives in order. Characters are upper-cased and parsed as
 * KeyCode names. Stop aborts a listen in progress.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace Veldador.Tools
{
    public class Necronomicon : MonoBehaviour
    {
        public string Secret;

        public float TimeOut = 1;

        private bool Taping;

        public event Action OnCode;

        void Update()
        {
            if (!Taping)
            {
                // Taping keeps a second listen from starting while one runs. Listen is started
                // without being awaited and polls the keys on its own.
                if (Input.GetKeyDown((KeyCode)Enum.Parse(typeof(KeyCode), Secret[0].ToString().ToUpper())))
                {
                    Listen();
                }
            }
        }

        private async Task Listen()
        {
            Taping = true;
            DateTime timeout = DateTime.Now;
            for (int i = 1; i < Secret.Length; i++)
            {
                var pushed = false;
                // Example: with TimeOut 1 and "abc", B must come within a second of A, then C
                // within a second of B; a miss ends the listen without raising OnCode.
                while(!pushed && (DateTime.Now - timeout).TotalSeconds < TimeOut)
                {
                    if (Input.GetKeyDown((KeyCode)Enum.Parse(typeof(KeyCode), Secret[i].ToString().ToUpper())))
                    {
                        pushed = true;
                        timeout = DateTime.Now;
                    }
                    await Task.Delay(1);
                    // Checked after every poll, so Stop ends the listen within about one delay.
                    if(!Taping)
                    {
                        return;
                    }
                }
                
                if (!pushed)
                {
                    Taping = false;
                    return;
                }
            }
            OnCode?.Invoke();
            Taping = false;
        }
        public void Stop()
        {
            Taping = false;
        }
    }
}
