/*
 * Stages Gerald and a mattress: Gerald looks at a target, lifts the mattress, takes it along as a
 * child and resumes patrol. A loading screen then hides the trash container, destroys the mattress
 * and brings Gerald back, who gives a thumbs-up and patrols again. Other hooks make the player
 * look at Gerald and signal the end, or fade him away.
 */
using Veldador.Player;
using System;
using System.Collections;
using System.Collections.Generic;
using IXMETEC.Characters;
using IXMETEC.Module;
using IXMETEC.Tools;
using IXMETEC.Tools.Signal;
using UnityEngine;

namespace IXMETEC.MES
{
	public class MES11_Interactions : MonoBehaviour
	{
		public Transform gerald;
		public Transform targetToLookAt;

		public Animator matelas;
		public Animator geraldAnim;

		public Transform trashContainer;

		public void RotateThenGrabMatelat()
		{
			StartCoroutine(WaitGrabAndWalk());
		}

		private IEnumerator WaitGrabAndWalk()
		{
			gerald.GetComponent<NPCLookAt>().LookAtTarget(targetToLookAt);

			// Gerald looks at the target for 2 seconds before the lift starts.
			yield return new WaitForSeconds(2f);
			gerald.GetComponent<NPCLookAt>().StopLooking();

			// geraldAnim is overwritten with Gerald's own Animator here, and ThumbsupAndGo later
			// reuses it.
			geraldAnim = gerald.GetComponent<Animator>();
			geraldAnim.SetTrigger("Souleve");

			matelas.SetTrigger("Souleve");
			// Waits 2.857 s for the lift before patrol resumes and the mattress switches to
			// Marche.
			yield return new WaitForSeconds(2.857f);
			gerald.GetComponent<NPCMove>().ResumePatrol();
			matelas.SetTrigger("Marche");

			// As Gerald's child, the mattress follows him while he patrols.
			matelas.transform.SetParent(gerald);
			geraldAnim.SetTrigger("Tire");
		}

		public void GeraldTakeMatelat()
		{

		}

		public void ReloadSceneAndMoveGerald()
        {
			bool animationTerminated = false;
			// The loading screen stays until HideTrashAndShowGerald sets the flag, which happens after Gerald
			// reappears.
			LoadingScreen.Loading(() => {
				HideTrashAndShowGerald(() => {
					animationTerminated = true;
				});
			}, () => {
				return animationTerminated;
			});
		}

		private void HideTrashAndShowGerald(Action callback)
		{
			trashContainer.gameObject.SetActive(false);
			Destroy(matelas.gameObject);
			// The callback ends the loading screen once Gerald has appeared; the AfterReload
			// signal and thumbs-up follow.
			Objects.AppearInstant(gerald, 0.1f, () => {
				callback();
				SignalManager.SendSignal("AfterReload");
				VeldadorPlayer.Instance.SmoothLookAt(gerald, false);
				StartCoroutine(ThumbsupAndGo());
			});
		}

		private IEnumerator ThumbsupAndGo()
        {
			geraldAnim.SetTrigger("Pouce");
			// Gerald waits 2.5 s after the thumbs-up trigger before patrolling.
			yield return new WaitForSeconds(2.5f);
			gerald.GetComponent<NPCMove>().ResumePatrol();
		}

		public void GeraldOver()
		{
			VeldadorPlayer.Instance.SmoothLookAt(gerald, false);
			SignalManager.SendSignal("M11_Gerald_End");
		}

		public void GeraldDisappear()
        {
			Objects.FadeAway(gerald);
        }
	}
}
