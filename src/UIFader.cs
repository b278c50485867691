/*
 * Fades a CanvasGroup's alpha from its current value to 1 or 0 over 0.5 seconds with a coroutine.
 * Fading out also destroys the object named Removeelement after one second.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIFader : MonoBehaviour
{
    public CanvasGroup uiElement;

    public void FadeIn()
    {
        StartCoroutine(FadeCanvasGroup(uiElement, uiElement.alpha, 1f, 0.5f));
    }

    public void FadeOut()
    {
        StartCoroutine(FadeCanvasGroup(uiElement, uiElement.alpha, 0f, 0.5f));
        // The one-second delay outlasts the 0.5-second fade.
        Destroy(GameObject.Find("Removeelement"), 1f);

    }

    public IEnumerator FadeCanvasGroup(CanvasGroup cg, float start, float end, float lerpTime = 1f)
    {
        float _timeStartedLerping = Time.time;
        float _timeSinceStarted = Time.time - _timeStartedLerping;
        float percentageComplete = _timeSinceStarted / lerpTime;

        while (true)
        {
            _timeSinceStarted = Time.time - _timeStartedLerping;
            percentageComplete = _timeSinceStarted / lerpTime;
            // Mathf.Lerp clamps its fraction to 1, so the final pass sets alpha exactly to end.
            cg.alpha = Mathf.Lerp(start, end, percentageComplete);

            if (percentageComplete >= 1) break;

            yield return new WaitForFixedUpdate();
        }
        print("done");
    }
}
