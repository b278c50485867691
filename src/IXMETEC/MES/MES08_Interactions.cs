/*
 * Scene hooks: Knock plays a knock sound and signals one second after the clip ends, EndAnimation
 * signals and unfreezes the player, and Progression stops the video player, opens the phone's
 * progression screen and listens for the phone closing.
 */
using Veldador.Player;
using System.Collections;
using System.Collections.Generic;
using IXMETEC.Media;
using IXMETEC.Tools;
using IXMETEC.Tools.Signal;
using IXMETEC.UI;
using UnityEngine;

namespace IXMETEC.MES
{
	public class MES08_Interactions : MonoBehaviour
	{
		[SerializeField]
		private CYOPPlayer CYOP;
		[SerializeField]
		private string VideoUrl;

		[SerializeField]
		private AudioSource m_Knock;
		
		public void Knock()
		{
			m_Knock.Play();

			StartCoroutine(WaitKnocking());
		}

		private IEnumerator WaitKnocking()
		{
			// Waits the clip length plus 1 s; a 2.5 s clip sends the signal 3.5 s after Knock.
			yield return new WaitForSeconds(m_Knock.clip.length + 1f);
			SignalManager.SendSignal("M08-signal-EndKnock");
		}

		public void EndAnimation()
		{
			SignalManager.SendSignal("M08_EndAnimation");
			VeldadorPlayer.Instance.FreezePlayer(false);
		}

		#region expert

		private void OnCloseVideoExpert()
		{
			SignalManager.SendSignal("MES32_EndVideoExpert");
			Phone.OnClose -= OnCloseVideoExpert;
		}

		#endregion

		public void Progression()
        {
			CYOP.Stop();
			Phone.Instance.OnProgressionClick();
			Phone.OnClose += OnCloseProgression;
		}

		/// <summary>
		/// Removes itself, so the handler runs for one close only.
		/// </summary>
		private void OnCloseProgression()
        {
			Phone.OnClose -= OnCloseProgression;
		}
	}
}
