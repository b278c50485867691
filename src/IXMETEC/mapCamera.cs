/*
 * Keeps a single camera object alive across scene loads and exposes its Camera statically. Any
 * later duplicate destroys its whole GameObject.
 */
using UnityEngine;

namespace IXMETEC
{
	public class mapCamera : MonoBehaviour
	{
		private static mapCamera Instance;

		private Camera m_Camera;
		private void Awake()
		{
			if(Instance != null)
			{
				Destroy(gameObject);
			}
			else
			{
				Instance = this;
				m_Camera = GetComponent<Camera>();
				// DontDestroyOnLoad only applies to root objects, so the camera is detached from
				// its parent first.
				transform.SetParent(null);
				DontDestroyOnLoad(gameObject);
			}
		}

		public static void Destroy()
		{
			if (Instance != null)
			{
				Destroy(Instance.gameObject);
			}
		}

		/// <summary>
		/// Returns null when no instance exists or it has been destroyed.
		/// </summary>
		public static Camera GetCamera()
		{
			if(Instance == null)
			{
				return null;
			}
			else
			{
				return Instance.m_Camera;
			}
		}
	}
}
