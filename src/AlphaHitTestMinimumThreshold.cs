/*
 * Copies minAlpha onto the sibling Image at start, so pointer hits on pixels whose alpha is below
 * it are ignored.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class AlphaHitTestMinimumThreshold : MonoBehaviour
{ 
    public float minAlpha = 0.5f;
     
    void Start()
    {
        Image image = GetComponent<Image>();

        if (image)
        {
            image.alphaHitTestMinimumThreshold = minAlpha;
        }
    }
}
