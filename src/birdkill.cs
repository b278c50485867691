/*
 * On each left click, casts a ray from the main camera through the cursor. For the first
 * lb_bird-tagged collider in the RaycastAll results, it sends KillBirdWithForce with the ray
 * direction scaled by 500.
 */
using UnityEngine;
   
public class birdkill : MonoBehaviour {

    Camera currentCamera;
    Ray ray;
    RaycastHit[] hits;

    void Start()
    {
        currentCamera = Camera.main;
    }
    void Update()
        {
            if (Input.GetMouseButtonDown(0))
            {
        
                ray = currentCamera.ScreenPointToRay(Input.mousePosition);
                hits = Physics.RaycastAll(ray);
                
                foreach (RaycastHit hit in hits)
                {
                    if (hit.collider.tag == "lb_bird")
                    {
                        hit.transform.SendMessage("KillBirdWithForce", ray.direction * 500);
                        return;
                    }

                }
            }
            return;
    }
}
