/*
 * On start it unloads the Outdoor scene and hides the minimap, sending the hide signal again one
 * frame later; OnDag reports whether the static Instance is set, and OnDestroy clears it.
 */
using System.Collections;
using System.Collections.Generic;
using Veldador.Player;
using IXMETEC.Characters;
using IXMETEC.Tools;
using IXMETEC.Tools.Signal;
using IXMETEC.UI;
using UnityEngine;

namespace IXMETEC.MES
{
	public class MESDAG_Interactions : MonoBehaviour
    {
		private static MESDAG_Interactions Instance;

		public static bool OnDag
        {
			get => Instance != null;
        }

		private IEnumerator Start()
        {
			GameManager.Instance.UnloadScene("Outdoor");
			SignalManager.SendSignal("Minimap_Hide");
			yield return null;
			SignalManager.SendSignal("Minimap_Hide");
		}

		private void OnDestroy()
        {
			Instance = null;
        }
	}
}
