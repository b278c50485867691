/*
 * A ScrollRect whose drag can be switched off in the inspector.
 */
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DragDrop.UI
{
	public class CustomScrollRect : ScrollRect
	{
		[UnityEngine.SerializeField] private bool disableDrag;

		/// <summary>
		/// Set only when a drag was allowed to begin, so OnDrag and OnEndDrag ignore drags that
		/// began while dragging was disabled.
		/// </summary>
		private bool dragStarted;

		public override void OnBeginDrag(PointerEventData eventData) {
			if(!disableDrag) {
				dragStarted = true;
				base.OnBeginDrag(eventData);
			}
		}

		public override void OnDrag(PointerEventData eventData)
		{
			if(dragStarted) {
				base.OnDrag(eventData);
			}
		}

		public override void OnEndDrag(PointerEventData eventData)
		{
			if(dragStarted) {
				base.OnEndDrag(eventData);
				dragStarted = false;
			}
		}

	}

}
