/*
 * Fades the Chariot object out over 0.5 seconds and only then sends "M06-signal-BA-clicked"; the
 * two video hooks do nothing.
 */
using IXMETEC.Tools;
using IXMETEC.Tools.Signal;
using UnityEngine;

namespace IXMETEC.MES
{
	public class MES06_Interactions : MonoBehaviour
	{
		[SerializeField]
		private GameObject Chariot;

		public void FadeChariot()
		{
			Objects.FadeAway(Chariot.transform, 0.5f, () => {
				SignalManager.SendSignal("M06-signal-BA-clicked");
			});
		}

		public void HideForVideo()
        {
		}

		public void ShowAfterVideo()
        {
		}
	}
}
