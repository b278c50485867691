/*
 * A scene singleton that holds the inspector-set colour and font-style palettes for every
 * vocabulary label state. Awake stores the component in the static Instance, and each static
 * getter returns that instance's palette, or null before any instance has woken. UIWord reads
 * these getters whenever it recolours, so every label shares one set of palettes.
 */
using UnityEngine;
using TMPro;
using System;

namespace Veldador.MiniGame
{
    public class VocabularyLabelColorStates : MonoBehaviour
    {
        public static VocabularyLabelColorStates Instance;

        #region ColorState

        /// <summary>
        /// This is a class, so each getter hands out the shared object itself. Changing a field on
        /// it changes that state for every label.
        /// </summary>
        [Serializable]
		public class ColorState
		{
			[Header("Colors")]
			public Color Border;
			public Color Background;
			public Color Text;
            
			[Space]
			public FontStyles Style;
		}
        #endregion

		[SerializeField]
		private ColorState normalColorState;
        public static ColorState NormalColorState
        {
            get
            {
                // Instance is null until some Awake runs, so a label that recolours earlier gets
                // null here.
                if (Instance==null)
                {
                    return null;
                }
                else
                {
                    return Instance.normalColorState;
                }
            }
        }

        [SerializeField]
        private ColorState selectedColorState;
        public static ColorState SelectedColorState
        {
            get
            {
                if (Instance == null)
                {
                    return null;
                }
                else
                {
                    return Instance.selectedColorState;
                }
            }
        }

        [SerializeField]
        private ColorState dragColorState;
        public static ColorState DragColorState
        {
            get
            {
                if (Instance == null)
                {
                    return null;
                }
                else
                {
                    return Instance.dragColorState;
                }
            }
        }

        [SerializeField]
        private ColorState inDropZoneColorState;
        public static ColorState InDropZoneColorState
        {
            get
            {
                if (Instance == null)
                {
                    return null;
                }
                else
                {
                    return Instance.inDropZoneColorState;
                }
            }
        }

        [SerializeField]
        private ColorState correctionInDropZoneColorState;
        public static ColorState CorrectionInDropZoneColorState
        {
            get
            {
                if (Instance == null)
                {
                    return null;
                }
                else
                {
                    return Instance.correctionInDropZoneColorState;
                }
            }
        }

        [SerializeField]
        private ColorState errorInDropZoneColorState;
        public static ColorState ErrorInDropZoneColorState
        {
            get
            {
                if (Instance == null)
                {
                    return null;
                }
                else
                {
                    return Instance.errorInDropZoneColorState;
                }
            }
        }

        private void Awake()
        {
            // No check is made, so if several instances exist, whichever wakes last becomes the
            // one every getter reads.
            Instance = this;
        }
    }
}
