using UnityEngine;
using IXMETEC.Tools.Signal;

#if UNITY_EDITOR
using UnityEditor;
#endif

namespace IXMETEC
{
    [RequireComponent(typeof(Animator))]
    public class IXMETECAnimation : MonoBehaviour
    {
        public Animator anim;

        void Awake()
        {
            anim = GetComponent<Animator>();
        }

        public void SendSignal(string signalID)
        {
            SignalManager.SendSignal(signalID);
        }

        public void SetBoolON (string paramName)
        {
            anim.SetBool(paramName, true);
        }
        public void SetBoolOFF (string paramName)
        {
            anim.SetBool(paramName, false);
        }
        public void ToggleBool(string paramName)
        {
            if (anim.GetBool(paramName))
            {
                SetBoolOFF(paramName);
            }
            else
            {
                SetBoolON(paramName);
            }
        }
    }

}
