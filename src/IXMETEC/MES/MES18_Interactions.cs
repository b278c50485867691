/*
 * Knock plays a sound, waits its length plus 3 seconds, then opens door "106" by -90 and signals
 * once the opening completes; CloseDoor closes the same door, signals after 1 second and drops the
 * player's second look target.
 */
using System.Collections;
using System.Collections.Generic;
using IXMETEC.Places;
using IXMETEC.Tools;
using IXMETEC.Tools.Signal;
using IXMETEC.UI;
using UnityEngine;

namespace IXMETEC.MES
{
	public class MES18_Interactions : MonoBehaviour
	{
		[SerializeField]
		private Transform FaceVideoPosition;

		[SerializeField]
		private AudioSource KnockSound;

		[SerializeField]
		private Transform LookAtDavis;

		public void Knock()
        {
			KnockSound.Play();
			StartCoroutine(WaitKnocking());
		}

		public void CloseDoor()
        {
			StartCoroutine(_CloseDoor());
		}

		private IEnumerator WaitKnocking()
		{
			// A 1 s knock clip opens the door 4 s after Knock.
			yield return new WaitForSeconds(KnockSound.clip.length + 3f);
			AlizeeController.Doors["106"].Open(-90, () => {
				SignalManager.SendSignal("M18_Toque_Porte_Activated");
			});
		}

		private IEnumerator _CloseDoor()
        {
			AlizeeController.Doors["106"].Close();
			yield return new WaitForSeconds(1f);
			SignalManager.SendSignal("M18-door-closed");
			Veldador.Player.VeldadorPlayer.Instance.UnlookSecondTarget();
		}
	}
}
