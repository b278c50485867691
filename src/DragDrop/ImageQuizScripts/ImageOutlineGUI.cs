/*
 * A slot for an image answer, holding the index that SetIndex assigns.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DragDrop.ImageQuizScripts
{
	public class ImageOutlineGUI : MonoBehaviour
	{
		public int Index { get; private set; }

		public void SetIndex (int newIndex)
		{
			Index = newIndex;
		}

		
	}
}
