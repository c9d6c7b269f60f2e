/*
 * Every frame, sets this RectTransform's anchored Y to minus its own height and takes X from its
 * local position.
 */
using UnityEngine;

public class FixYByHeight : MonoBehaviour
{
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        RectTransform rect = (transform as RectTransform);

        rect.anchoredPosition = new Vector3(transform.localPosition.x, -rect.rect.height, transform.localPosition.z);
    }
}
