using UnityEngine;

public class fixdag : MonoBehaviour
{
    public Camera m_MainCamera;

    // Start is called before the first frame update
    void Start()
    {
         m_MainCamera = Camera.main;
         // Turns off physical camera mode so the main camera uses its field of view.
         m_MainCamera.usePhysicalProperties = false;
    }
    // Update is called once per frame
    void Update()
    {

    }
}
