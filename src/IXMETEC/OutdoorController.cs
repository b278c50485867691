/*
 * Sets up the outdoor scene and keeps one static handle to the active controller. Awake removes
 * the starting spawn point, removes the RS office panel when the job is Gardien, and then
 * registers Instance. Start makes this scene active, shows the minimap, sets player speed to 6,
 * and sends three signals in order: the configured load signal, "Outdoor_Enter", then a spawn
 * signal chosen from the previous place. OnDestroy hides the minimap again.
 */
using System;
using System.Collections.Generic;
using Veldador.Config;
using Veldador.Player;
using IXMETEC.Places;
using IXMETEC.Services;
using IXMETEC.Tools;
using IXMETEC.Tools.Signal;
using IXMETEC.UI;
using UnityEngine;
using Random = UnityEngine.Random;
using PlaceName = Veldador.PlaceManager.PlaceName;

namespace IXMETEC
{
	public class OutdoorController : MonoBehaviour
	{
		[SerializeField] private Transform RSOfficeTransform;
		[SerializeField] private SpawnPoint StartingPoint;
		[SerializeField] private string OnLoadSignalId;

		[Header("Panels")]
		[SerializeField] private UI.InteractionPanelScript RSOfficeInteractivePanel;

		/// <summary>
		/// Keys are the place the player came from, and values are signal ids sent from Start. For
		/// example, arriving from Alizee_Floor3 sends "Hall_Alizee_Outdoor_Spawn". A place missing
		/// from this table sends no spawn signal.
		/// </summary>
		private Dictionary<PlaceName, string> SpawnPointByPreviousPlace = new Dictionary<PlaceName, string>
		{
			{ PlaceName.Marin_Hall, "Hall_Marin_Outdoor_Spawn" },
			{ PlaceName.Marin_Parking, "Hall_Marin_Outdoor_Spawn" },
			{ PlaceName.Marin_Stairs, "Hall_Marin_Outdoor_Spawn" },
			{ PlaceName.Marin_Floor1, "Hall_Marin_Outdoor_Spawn" },
			{ PlaceName.Marin_Floor2, "Hall_Marin_Outdoor_Spawn" },
			{ PlaceName.Alizee_Appart, "Hall_Marin_Outdoor_Spawn" },

			{ PlaceName.Alizee_Floor1, "Hall_Alizee_Outdoor_Spawn" },
			{ PlaceName.Alizee_Floor2, "Hall_Alizee_Outdoor_Spawn" },
			{ PlaceName.Alizee_Floor3, "Hall_Alizee_Outdoor_Spawn" },
			{ PlaceName.Alizee_Floor4, "Hall_Alizee_Outdoor_Spawn" },
			{ PlaceName.Alizee_Floor5, "Hall_Alizee_Outdoor_Spawn" },
			{ PlaceName.Alizee_Floor6, "Hall_Alizee_Outdoor_Spawn" },
			{ PlaceName.Alizee_Floor7, "Hall_Alizee_Outdoor_Spawn" },
			{ PlaceName.Alizee_Hall, "Hall_Alizee_Outdoor_Spawn" },
			{ PlaceName.Alizee_Stairs, "Hall_Alizee_Outdoor_Spawn" },

			{ PlaceName.Loge, "Loge_LocalTechnique_Outdoor_Spawn" },
			{ PlaceName.HomeDesk, "Loge_LocalTechniqueRS_Outdoor_Spawn" },
			
		};

		public static OutdoorController Instance { get; private set; }
		/// <summary>
		/// Returns null while no controller has registered, and also after the controller is
		/// destroyed, because Unity's overloaded null check treats destroyed objects as null.
		/// </summary>
		public static Transform RSOfficePosition
		{
			get
			{
				if (Instance != null)
				{
					return Instance.RSOfficeTransform;
				}
				return null;
			}
		}

		
		public void Awake()
		{
			if (StartingPoint != null)
			{
				Destroy(StartingPoint);
			}
			if (Veldador.Config.VeldadorConfig.CurrentJob == Veldador.Config.VeldadorConfig.Job.Gardien)
			{
				// When the job is Gardien, the panel reference must be assigned or this line
				// throws.
				Destroy(RSOfficeInteractivePanel.gameObject);
			}
			// Registration comes after the removals, so any newer controller's Awake overwrites
			// this reference.
			Instance = this;
			
		}
		public void Start()		
		{
			// New objects are created in the active scene, so this makes later instantiations land
			// in the outdoor scene.
			UnityEngine.SceneManagement.SceneManager.SetActiveScene(gameObject.scene);
			Minimap.Show();
			VeldadorPlayer.SetSpeed(6);
			SignalManager.SendSignal(OnLoadSignalId);
			SignalManager.SendSignal("Outdoor_Enter");

			if (SpawnPointByPreviousPlace.ContainsKey(Veldador.PlaceManager.PreviousPlace))
			{
				SignalManager.SendSignal(SpawnPointByPreviousPlace[Veldador.PlaceManager.PreviousPlace]);
			}
		}

		public void ShowMinimap()
		{
			Minimap.Show();
		}

		public void GoBackInApt()
		{
			AppartController.QuitBalcon(null);
		}

		/// <summary>
		/// Reloads the "Outdoor" scene through GameManager; "Back_LogeRS" is sent and onEnd is
		/// invoked inside the completion callback rather than immediately.
		/// </summary>
		public static void TeleportBackLoge(Action onEnd = null)
		{
			GameManager.Instance.LoadSceneAsync("Outdoor", () =>
			{
				SignalManager.SendSignal("Back_LogeRS");
				onEnd?.Invoke();
			});
		}

		private void OnDestroy()
		{
			Minimap.Hide();
		}
	}
}
