/*
 * Draws a wire sphere with the set radius and color as an editor gizmo.
 */
using UnityEngine;

public class DrawSphere : MonoBehaviour
{
    [SerializeField] private float radius;
    [SerializeField] private Color color;

    private void OnDrawGizmos() 
    {
        Gizmos.color = color;
        Gizmos.DrawWireSphere(transform.position, radius);
    }
}
