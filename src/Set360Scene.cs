/*
 * At start, freezes the player's movement and moves it to the first child sphere. Space switches
 * to the second sphere, and Q switches back to the first.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class Set360Scene : MonoBehaviour
{
    private Transform player;
    
    private Transform[] spheres;
    void Start()
    {
        player = Veldador.Player.VeldadorPlayer.Instance.transform;
        // GetComponentsInChildren returns this object's own transform at index 0, so spheres are
        // counted from 1, and deeper descendants are included too.
        spheres = GetComponentsInChildren<Transform>();
        
        player.GetComponent<Veldador.Player.PlayerLegs>().FreezeMovement();
        ActivateSphere(1);
    }
    
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            ActivateSphere(2);
        }
        else if (Input.GetKeyDown(KeyCode.Q))
        {
            ActivateSphere(1);
        }
        
    }
    
    private void ActivateSphere(int index)
    {
        // Turns off every active sphere and turns on only the one at index, moving the player onto
        // it.
        for(int i=1;i<spheres.Length;i++)
        {
            if(spheres[i].gameObject.activeSelf)
            {
                spheres[i].gameObject.SetActive(false);
            }
            
            if (index == i)
            {
                spheres[i].gameObject.SetActive(true);
                player.transform.position = spheres[i].transform.position;
            }
        }
    }
}
