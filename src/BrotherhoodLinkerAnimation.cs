/*
 * When its animator state is entered, finds a sibling object by name under the animator's parent
 * and fires a trigger on that sibling's Animator.
 */
using UnityEngine;

public class BrotherhoodLinkerAnimation : StateMachineBehaviour
{
    [SerializeField]
    private string m_LightName;

    [SerializeField]
    private string m_LightTriggerName;

    private Transform m_LightTransform;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // The lookup runs only on the first entry, and later entries reuse the cached Transform.
        if (m_LightTransform == null)
        {
            m_LightTransform = animator.transform.parent.Find(m_LightName);
        }

        m_LightTransform.GetComponent<Animator>().SetTrigger(m_LightTriggerName);
    }
}
