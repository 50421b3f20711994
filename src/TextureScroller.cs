/*
 * Scrolls a line renderer's main texture horizontally at scrollSpeed units per second by
 * accumulating an offset. TextureScroller has empty Start and Update bodies.
 */
using UnityEngine;
public class TextureScroller : MonoBehaviour
{
    void Start() { }

    void Update() { }
}

public class LineRendererScroller : MonoBehaviour
{
    public float scrollSpeed = 0.5f;
    private LineRenderer lineRenderer;
    private Material lineMaterial;
    private float offset;

    void Start()
    {
        lineRenderer = GetComponent<LineRenderer>();
        if (lineRenderer != null)
        {
            lineMaterial = lineRenderer.material;
        }
    }

    void Update()
    {
        // Stays idle when no LineRenderer was found at Start.
        if (lineMaterial != null)
        {
            offset += Time.deltaTime * scrollSpeed;
            lineMaterial.SetTextureOffset("_MainTex", new Vector2(offset, 0));
        }
    }

    void OnDestroy()
    {
        // The instance made by reading .material goes with this renderer.
        Destroy(lineMaterial);
    }
}
