/*
 * Holds the label of a number badge, which needs a GUITransformFollower on the same object.
 */
using TMPro;
using UnityEngine;
using DragDrop.UI;

namespace DragDrop.ImageQuizScripts
{
	[RequireComponent(typeof(GUITransformFollower))]
	public class ImageNumberGUI : MonoBehaviour
	{
		public TextMeshProUGUI text;
	}
}
