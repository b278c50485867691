/*
 * A slot for a word card, with a label and a zero-based position set by SetIndex.
 */
using UnityEngine;
using TMPro;

namespace DragDrop.WordQuizScripts
{
	public class WordOutlineGUI : MonoBehaviour
	{
		public TextMeshProUGUI text;

		public int Index { get; private set; }

		public void SetIndex (int newIndex)
		{
			Index = newIndex;
		}

		
	}
}
