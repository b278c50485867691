/*
 * Keeps one object per GameObject name across scene loads. The first Awake for a name registers
 * the object and marks it DontDestroyOnLoad, and later objects with the same name destroy
 * themselves.
 */
using System.Collections.Generic;
using UnityEngine;

public class PersistentObject : MonoBehaviour
{
    public static Dictionary<string, GameObject> persistentObjects;

    void Awake()
    {
        if (persistentObjects == null)
            persistentObjects = new Dictionary<string, GameObject>();
        
        if (persistentObjects.ContainsKey(name))
        {
            Destroy(gameObject);
            return;
        }

        persistentObjects.Add(name, gameObject);
        DontDestroyOnLoad(transform.gameObject);
    }
    
}
