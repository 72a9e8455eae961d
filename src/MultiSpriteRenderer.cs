/*
 * Forwards a layer or sprite assignment to every SpriteRenderer in the array, so several renderers
 * change together; a null array makes both setters do nothing, and neither value can be read back.
 */
using UnityEngine;

public class MultiSpriteRenderer : MonoBehaviour
{
    public SpriteRenderer[] SpriteRenderers;

    public int layer
    {
        set
        {
            if (SpriteRenderers != null)
            {
                for (int i = 0; i < SpriteRenderers.Length; ++i)
                {
                    SpriteRenderers[i].gameObject.layer = value;
                }
            }
        }
    }
    public Sprite sprite
    {
        set
        {
            if (SpriteRenderers != null)
            {
                for (int i = 0; i < SpriteRenderers.Length; ++i)
                {
                    SpriteRenderers[i].sprite = value;
                }
            }
        }
    }

}
