/*
 * Sends the technical-door opening signal, then "M17_Ouvrir_Placard_Clic" 1.5 seconds later, so
 * the second signal always follows the first by that delay.
 */
using System.Collections;
using System.Collections.Generic;
using IXMETEC.Tools.Signal;
using UnityEngine;

namespace IXMETEC.MES
{
	public class MES17_Interactions : MonoBehaviour
	{

		public void OpenPlacards()
        {
			SignalManager.SendSignal("Alizee_7_Ouvrir_Porte_Technique");
			StartCoroutine(AfterOpeningPlacards());
		}

		private IEnumerator AfterOpeningPlacards()
        {
			yield return new WaitForSeconds(1.5f);
			SignalManager.SendSignal("M17_Ouvrir_Placard_Clic");
		}
    }
}
