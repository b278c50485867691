/*
 * Shows a text message on the phone with the sender's avatar, name and job, then rebuilds the
 * layout and scrolls to the top.
 */
using Veldador.Tools;
using IXMETEC.Tools;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;
using Text = TMPro.TextMeshProUGUI;

namespace IXMETEC.UI 
{
    public class SMSPhone : MonoBehaviour 
    {
        #region serializeField
        [SerializeField] private Image Avatar = null ;
        [SerializeField] private Text Name = null ;
        [SerializeField] private Text Job = null ;
        [SerializeField] private Text Message = null ;
        #endregion

		[SerializeField] RectTransform m_Layout;
		[SerializeField] ScrollRect m_ScrollRect;

		public void Display(string name, string job, string avatarUrl, string message)
		{
			Services.WebDownloading.Sprite(avatarUrl, sprite => Avatar.sprite = sprite) ;

			Name.text = name ;
			Job.text = job ;

			Message.text = Utilities.NormalizeString(message) ;

			// Runs on GameManager's instance because Phone.ShowSMS calls Display before this
			// screen is activated, and an inactive object cannot run its own coroutine.
			GameManager.Instance.StartCoroutine(Rebuild());

			m_ScrollRect.verticalNormalizedPosition = 1;
		}

		/// <summary>
		/// Rebuilds now and again one frame later, so the message text's new size reaches the
		/// scroll content.
		/// </summary>
		System.Collections.IEnumerator Rebuild()
		{
			LayoutRebuilder.ForceRebuildLayoutImmediate(m_Layout);
			yield return 0;
			LayoutRebuilder.ForceRebuildLayoutImmediate(m_Layout);
		}
	}
}
