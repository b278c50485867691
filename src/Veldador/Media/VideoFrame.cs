/*
 * Keeps a static map from FrameID to the enabled VideoFrame carrying it. The video player looks
 * frames up by ID and reads their pivot and player-position transforms.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Veldador.Media
{
    public class VideoFrame : MonoBehaviour
    {
        /// <summary>
        /// Static, so it is shared across scenes. Only enabled frames with a non-blank ID are
        /// entered.
        /// </summary>
        static Dictionary<string, VideoFrame> Frames = new Dictionary<string, VideoFrame>();

        [SerializeField]
        private string FrameID;

        [SerializeField] Transform m_Pivot;
        [SerializeField] Transform m_PlayerPosition;

        public Transform Pivot
        {
            get
            {
                return m_Pivot;
            }
        }

        public Transform PlayerPosition
        {
            get
            {
                return m_PlayerPosition;
            }
        }

        public static VideoFrame GetFrame(string frameID)
        {
            // Returns null for a blank or unregistered ID.
            if (string.IsNullOrWhiteSpace(frameID) || !Frames.ContainsKey(frameID))
                return null;
            return Frames[frameID];
        }

        private void OnEnable()
        {
            if (string.IsNullOrWhiteSpace(FrameID))
                return;
            // With duplicate IDs, the most recently enabled frame wins.
            if (Frames.ContainsKey(FrameID))
            {
                Frames[FrameID] = this;
                return;
            }
            Frames.Add(FrameID, this);
        }

        private void OnDisable()
        {
            if (string.IsNullOrWhiteSpace(FrameID))
                return;
            // Removal goes by ID alone: disabling any frame with this ID removes the entry, even
            // when another frame with the same ID replaced it.
            if (Frames.ContainsKey(FrameID))
            {
                Frames.Remove(FrameID);
            }
        }
    }
}
