/*
 * Downloads an image with UnityWebRequestTexture and hands it to the caller as a Sprite. The
 * request runs as a coroutine on the GameManager instance, so the result arrives frames later
 * through the callback. A blank url or a network or HTTP error yields null.
 */
using System;
using System.Collections;
using IXMETEC.Tools;
using UnityEngine;
using UnityEngine.Networking;

namespace IXMETEC.Services
{
	public static class WebDownloading
	{
		#region Gameobject
		public static void Sprite(string url, Action<Sprite> callback)
		{
			if (string.IsNullOrWhiteSpace(url))
			{
				// Invoked synchronously, before any request or coroutine starts.
				callback(null);
				return;
			}

			GameManager.Instance.StartCoroutine(Texture_Coroutine(url, callback));
		}

		public static IEnumerator Texture_Coroutine(string url, Action<Sprite> callback)
		{
			UnityWebRequest request = UnityWebRequestTexture.GetTexture(url);
			yield return request.SendWebRequest();
			if(request.isNetworkError || request.isHttpError)
			{
				TaggedLog.Log(TaggedLog.LogTag.WebRequestError, $"Texture failed to download. Url : {url}\n{request.error}");
				Debug.LogError(request.error);
				callback(null);
			}
			else
			{
				Texture2D t = DownloadHandlerTexture.GetContent(request);
				// Uses the full texture rect with a centred pivot.
				Sprite s = UnityEngine.Sprite.Create(t, new Rect(0, 0, t.width, t.height), new Vector2(0.5f, 0.5f));
				callback?.Invoke(s);
			}
		}
		#endregion
	}
}
