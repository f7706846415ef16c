/*
 * A MonoBehaviour whose Start and Update methods are empty.
 */
using UnityEngine;

public class Unit_FireCircus : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
