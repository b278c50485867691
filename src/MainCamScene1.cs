/*
 * Button handler that switches to "Scene 2" through SimpleSceneFader's fade.
 */
using UnityEngine;

public class MainCamScene1 : MonoBehaviour {

    public void OpenScene2Button()
    {
        SimpleSceneFader.ChangeSceneWithFade("Scene 2");
    }
}
