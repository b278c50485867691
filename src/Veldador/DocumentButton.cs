/*
 * Shows a document button whose click runs one action supplied by the caller, and a count badge
 * when several documents are behind it.
 */
using UnityEngine;
using UnityEngine.UI;


namespace Veldador
{
   public class DocumentButton : MonoBehaviour
   {
      [SerializeField] private Button   Button;
      [SerializeField] private GameObject DocumentCountGameObject;
      [SerializeField] private TMPro.TextMeshProUGUI DocumentCount;




      /// <summary>
      /// All earlier listeners are removed first, so calling again replaces the action. A count of
      /// 0 or 1 hides the badge, and 2 or more shows the number.
      /// </summary>
      public void SetDocument(int count, UnityEngine.Events.UnityAction onClick)
      {
         Button.onClick.RemoveAllListeners();
         Button.onClick.AddListener(onClick);

         if (count > 1)
         {
            DocumentCountGameObject.SetActive(true);
            DocumentCount.text = count.ToString();
         }
         else
         {
            DocumentCountGameObject.SetActive(false);
         }
      }

      public void Hide()
      {
         Button.gameObject.SetActive(false);
      }
   }
}
