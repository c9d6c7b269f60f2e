/*
 * Component whose Start and Update are empty, so it has no effect.
 */
using UnityEngine;

public class PageManager : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
