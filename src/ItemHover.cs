/*
 * Bobs and spins the object each frame along axes chosen in the inspector, unless Deactivate is
 * set. Bobbing overwrites the local position and spinning rotates the transform. Setting
 * Deactivate to true also snaps the local position and rotation back to identity.
 */
using UnityEngine;
public class ItemHover : GameAssets
{
    [Header("Hovering")]
    [Range(1, 10)][SerializeField] float hoverSpeed = 3f;
    /// <summary>
    /// The sine wave is divided by upDownAmount, so a larger value gives a smaller bob. At 10 the
    /// offset stays within ±0.1.
    /// </summary>
    [Range(1, 10)][SerializeField] float upDownAmount = 10f;
    [SerializeField] Axis hoverAxis = Axis.Y;

    [Space]
    [Header("Rotating")]
    [Range(1, 10)][SerializeField] float rotationSpeed = 4f;
    [SerializeField] Axis rotationAxis = Axis.Y;
    bool deactivate;

    public enum Axis
    {
        /// <summary>
        /// None is set to 7, which equals its implicit value after XYZ at 6.
        /// </summary>
        X, Y, Z, XY, XZ, YZ, XYZ, None = 7
    }

    void Update()
    {
        if (Deactivate)
            return;

        Hover(hoverAxis);
        Rotate(rotationAxis);
    }

    void Hover(Axis hoverAxis)
    {
        // sin wave value shared across all axes — computed once
        float upDown = Mathf.Sin(time * hoverSpeed) / upDownAmount;
        Vector3 pos = Vector3.zero;

        switch (hoverAxis)
        {
            case Axis.X:   pos = new Vector3(upDown, 0f, 0f);        break;
            case Axis.Y:   pos = new Vector3(0f, upDown, 0f);        break;
            case Axis.Z:   pos = new Vector3(0f, 0f, upDown);        break;
            case Axis.XY:  pos = new Vector3(upDown, upDown, 0f);    break;
            case Axis.XZ:  pos = new Vector3(upDown, 0f, upDown);    break;
            case Axis.YZ:  pos = new Vector3(0f, upDown, upDown);    break;
            case Axis.XYZ: pos = new Vector3(upDown, upDown, upDown); break;
            case Axis.None: pos = Vector3.zero;                      break;
        }

        // The local position is overwritten, not offset, so the object oscillates around its
        // parent's origin.
        transform.localPosition = pos;
    }

    void Rotate(Axis rotationAxis)
    {
        Vector3 axisVec = Vector3.zero;

        switch (rotationAxis)
        {
            case Axis.X:   axisVec = Vector3.right;       break;
            case Axis.Y:   axisVec = Vector3.up;          break;
            case Axis.Z:   axisVec = Vector3.forward;     break;
            case Axis.XY:  axisVec = new Vector3(1f, 1f, 0f); break;
            case Axis.XZ:  axisVec = new Vector3(1f, 0f, 1f); break;
            case Axis.YZ:  axisVec = new Vector3(0f, 1f, 1f); break;
            case Axis.XYZ: axisVec = Vector3.one;         break;
            case Axis.None: axisVec = Vector3.zero;       break;
        }

        // The rotation is per frame, not per second: rotationSpeed 4 turns 0.4 degrees each frame,
        // so the spin rate follows the frame rate.
        transform.Rotate(axisVec * rotationSpeed / 10f);
    }

    /// <summary>
    /// Unity also calls Reset when the component is reset in the editor, which zeroes the transform
    /// then too.
    /// </summary>
    void Reset()
    {
        transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.identity;
    }

    public bool Deactivate
    {
        get => deactivate;
        set
        {
            deactivate = value;
            if (deactivate)
                Reset();
        }
    }
}
