/*
 * Button handler that switches to "Scene 1" through SimpleSceneFader's fade.
 */
using UnityEngine;

public class MainCamScene2 : MonoBehaviour
{
	public void OpenScene1Button () {
		SimpleSceneFader.ChangeSceneWithFade ("Scene 1");
	}
}
