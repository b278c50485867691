/*
 * Shows a floor number on a TextMeshPro text, replacing it on each ChangeFloor call.
 */
using UnityEngine;
using TMPro;

public class LiftNumberChange : MonoBehaviour
{
    [SerializeField] private TextMeshPro text;
    
    private void Start()
    {
        
    }

    public void ChangeFloor(int floor)
    {
        text.text = floor.ToString();
    }
}
