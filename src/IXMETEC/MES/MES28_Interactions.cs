/*
 * Opens door "103" by -90 or closes it, as event hooks.
 */
using IXMETEC.Places;
using UnityEngine;

namespace IXMETEC.MES
{
	public class MES28_Interactions : MonoBehaviour
    {
		public void OpenDoor()
        {
			AlizeeController.Doors["103"].Open(-90);
        }

		public void CloseDoor()
        {
			AlizeeController.Doors["103"].Close();
		}
	}
}
