/*
 * Begin freezes the player, sets Bao, Farid and Ludovic idle, facing the camera's floor position,
 * and turns the player toward Bao; EllipseTP unfreezes the player and runs a fade-out, signal,
 * fade-in, signal sequence.
 */
using Veldador.Player;
using IXMETEC.Characters;
using IXMETEC.Tools;
using IXMETEC.Tools.Signal;
using IXMETEC.UI;
using UnityEngine;

namespace IXMETEC.MES
{
	public class MES27_Interaction : MonoBehaviour
	{
		[SerializeField]
		private Transform Bao;
		[SerializeField]
		private Transform Farid;
		[SerializeField]
		private Transform Ludovic;

		public void Begin()
        {
			VeldadorPlayer.Instance.FreezePlayer();

			var camTransform = Camera.main.transform;
			// Y is 0 so the three characters face the camera's spot on the floor rather than its
			// height.
			var lookAtPoint = new Vector3(camTransform.position.x, 0f, camTransform.position.z);

			Bao.GetComponent<Animator>().SetBool("Idle", true);
			Bao.GetComponent<NPCLookAt>().LookAtTarget(lookAtPoint);
			Farid.GetComponent<Animator>().SetBool("Idle", true);
			Farid.GetComponent<NPCLookAt>().LookAtTarget(lookAtPoint);
			Ludovic.GetComponent<Animator>().SetBool("Idle", true);
			Ludovic.GetComponent<NPCLookAt>().LookAtTarget(lookAtPoint);

            VeldadorPlayer.Instance.SmoothLookAt(Bao.transform);
		}

		public void EllipseTP()
        {
			VeldadorPlayer.Instance.UnfreezePlayer();
			// Front_LogeRS is sent after the 2 s fade-out, and Ellipse_End after the 2 s fade-in,
			// 4 s after EllipseTP.
			SceneTransition.FadeOut(2f, () => {
				SignalManager.SendSignal("Front_LogeRS");
				SceneTransition.FadeIn(2f, () => {
					SignalManager.SendSignal("Ellipse_End");
				});
			}, false);
        }
	}
}
