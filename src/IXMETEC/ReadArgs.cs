/*
 * Reads the command line once per process: "--devlauncher" switches LauncherUpdater.DevLauncher on
 * and "--debug" sets Debug.
 */
using System;
using UnityEngine;
using MHLab.Patch.Launcher.Scripts;

namespace IXMETEC
{
    public class ReadArgs : MonoBehaviour
    {
        public static bool Debug { get; private set; } = false;

        /// <summary>
        /// Static, so every ReadArgs placed in later scenes skips the parsing after the first
        /// Awake.
        /// </summary>
        private static bool Done;

        private void Awake()
        {
            if (Done) return;

            Debug = true;

            string[] args = Environment.GetCommandLineArgs();

            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--free")
                {
                    // Not implemented;
                }
                else if (args[i] == "--devlauncher")
                {
                    LauncherUpdater.DevLauncher = true;
                }
                else if (args[i] == "--debug")
                {
                    Debug = true;
                }
            }

            Done = true;
        }

    }

}
