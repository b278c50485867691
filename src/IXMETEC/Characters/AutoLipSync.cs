using UnityEngine;

namespace IXMETEC.Characters
{
    /// <summary>
    /// Moves the jaw with the voice played by the AudioSource on the same object. Each frame the
    /// jaw bone's local angle on coordinateToAffect is its rest angle plus the loudness of the
    /// samples being played (their root mean square) times rotationFactor, in degrees. Silence
    /// gives the rest angle.
    /// </summary>
    public class AutoLipSync : MonoBehaviour
    {
        public enum Coord { X, Y, Z }

        public Coord coordinateToAffect = Coord.X;
        public Transform jawBone;
        public float rotationFactor;

        private AudioSource Source;
        private float[] Samples = new float[256];
        private Vector3 RestAngles;

        void Start()
        {
            // AddComponent runs Awake before the caller sets jawBone, so the rest angles are read
            // here.
            Source = GetComponent<AudioSource>();
            RestAngles = jawBone.localEulerAngles;
        }

        /// <summary>
        /// Runs after the animation so the jaw angle is not overwritten in the same frame.
        /// </summary>
        void LateUpdate()
        {
            float loudness = 0;
            if (Source.isPlaying)
            {
                Source.GetOutputData(Samples, 0);
                float sum = 0;
                for (int i = 0; i < Samples.Length; i++)
                {
                    sum += Samples[i] * Samples[i];
                }
                loudness = Mathf.Sqrt(sum / Samples.Length);
            }

            Vector3 angles = RestAngles;
            switch (coordinateToAffect)
            {
                case Coord.X:
                    angles.x += loudness * rotationFactor;
                    break;
                case Coord.Y:
                    angles.y += loudness * rotationFactor;
                    break;
                case Coord.Z:
                    angles.z += loudness * rotationFactor;
                    break;
            }
            jawBone.localEulerAngles = angles;
        }
    }
}
