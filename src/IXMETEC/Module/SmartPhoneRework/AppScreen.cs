/*
 * Adds an icon for each app screen to the home screen when it wakes, keyed by its concrete type so
 * the icon opens that screen.
 */
using UnityEngine;

namespace IXMETEC.Module.SmartPhoneRework
{
    public abstract class AppScreen : AScreen
    {
#pragma warning disable 0649
        [SerializeField]
        private Sprite Icon;
        [SerializeField]
        private Color Color;
        [SerializeField]
        private string Title;
#pragma warning restore 0649

        protected virtual void Awake()
        {
            // AddApp drops the app when no HomeScreen has woken yet, and an override of Awake must
            // call this base to register at all.
            HomeScreen.AddApp(GetType(), Icon, Color, Title);
        }
    }
}
