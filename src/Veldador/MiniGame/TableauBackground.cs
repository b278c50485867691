/*
 * Sizes the two-column background grid behind the table: the first column matches the line head,
 * the second spans all question columns, and the centre fills the height left under the column
 * head.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace Veldador.MiniGame
{
	public class TableauBackground : MonoBehaviour
	{
		[SerializeField] private TableLayoutGroup TableLayout;
		[SerializeField] private LayoutElement Corner;
		[SerializeField] private LayoutElement Center;
		[SerializeField] private LayoutElement ColumnHead;

		public void SetSizes(float columnSize, int columnCount, bool lineHeadVisible, bool columnHeadVisible)
		{
			// Needs at least two column widths in TableLayout: with columnSize 225 and 3 columns,
			// the widths become 225 (or 0 with no line head) and 675.
			TableLayout.ColumnWidths[0] = (lineHeadVisible?columnSize:0);
			TableLayout.ColumnWidths[1] = columnSize * columnCount;
			Center.preferredHeight = (transform as RectTransform).rect.height - (columnHeadVisible? (ColumnHead.transform as RectTransform).rect.height : 0);
			Corner.gameObject.SetActive(columnHeadVisible);
			ColumnHead.gameObject.SetActive(columnHeadVisible);
		}

		public void SetColumnHeadRatio(float ratio)
		{
			// Called by Tableau when the table is shorter than its scroll view, to stretch the
			// column head by the same ratio as the cells.
			ColumnHead.preferredHeight *= ratio;
		}

	}
}
