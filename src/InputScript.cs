using UnityEngine;
using UnityEngine.UI;                     // to use UI classes (like UI components)
using UnityEngine.SceneManagement; 
/// <summary>
/// Button handlers that replace all loaded scenes with "Outdoor" or "scene2".
/// </summary>
public class InputScript : MonoBehaviour
{
    public void OnLevelChangeClick(){
        SceneManager.LoadScene("Outdoor");
    }

    public void OnReturnClick(){
        SceneManager.LoadScene("scene2");
    }

}
