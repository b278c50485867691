/*
 * While enabled, cycles the player's movement speed on each Shift press. DebugageManager enables
 * it only while its panel is shown.
 */
using Veldador.Player;
using UnityEngine;

namespace Veldador.Debugage
{
    public class PlayerDebugage : MonoBehaviour
    {

        float DefaultMovementSpeed;
        // Update is called once per frame
        void Update()
        {
            MovementSpeed();
        }

        /// <summary>
        /// The cycle depends on the current speed. Below 10, the speed is stored as the default and
        /// set to 15. From 10 up to 20 it becomes 25, and from 20 up it returns to the stored
        /// default. For example, 5 goes to 15, then 25, then back to 5.
        /// </summary>
        void MovementSpeed()
        {
            if (Tools.InputKeys.ShiftDown)
            {
                float speed = VeldadorPlayer.GetSpeed();
                if (speed < 10)
                {
                    DefaultMovementSpeed = speed;
                    VeldadorPlayer.SetSpeed(15);
                }
                else if (speed < 20)
                    VeldadorPlayer.SetSpeed(25);
                else
                    VeldadorPlayer.SetSpeed(DefaultMovementSpeed);
            }
        }
    }
}
