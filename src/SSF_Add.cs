/*
 * On Awake, creates the fader prefab at the origin unless an object tagged SceneFader already
 * exists, avoiding duplicates.
 */
using UnityEngine;

public class SSF_Add : MonoBehaviour
{
    // Prefab SSF
    public GameObject SSFPrefab;
    
    // Use this for initialization
    void Awake () {
        if (GameObject.FindGameObjectWithTag("SceneFader") == null)
        {
            Instantiate(SSFPrefab, new Vector3(0, 0, 0), Quaternion.identity);
        }
	}
	
}
