using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This class represents a UI arrow pointer in the game, providing visual cues to the player.
/// </summary>
public class ArrowPointer : GameAssets
{
    /// <summary>
    /// Singleton instance of the ArrowPointer.
    /// </summary>
    internal static ArrowPointer instance;

    /// <summary>
    /// Gets the singleton instance of the ArrowPointer.
    /// </summary>
    public static ArrowPointer Instance
    {
        // Lazily looks the instance up with FindObjectOfType on first access, or again after the
        // cached one was destroyed; it returns null when no ArrowPointer is in the scene.
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<ArrowPointer>();
            }
            return instance;
        }
    }

    /// <summary>
    /// The target transform that the arrow points towards.
    /// </summary>
    private static Transform target;

    /// <summary>
    /// The RectTransform component of the arrow.
    /// </summary>
    private RectTransform arrowRectTransform;

    /// <summary>
    /// The Image component of the arrow.
    /// </summary>
    private Image arrowImage;

    /// <summary>
    /// Flag to control beep sound playback.
    /// </summary>
    private bool beepPlayed;

    [Header("Arrow Settings")]

    /// <summary>
    /// Text displayed alongside the arrow.
    /// </summary>
    [SerializeField]
    private Text exitText;

    /// <summary>
    /// Image displayed alongside the arrow.
    /// </summary>
    [SerializeField]
    private Image keyImage;

    /// <summary>
    /// Original color of the arrow.
    /// </summary>
    [SerializeField]
    private Color orgColor = Color.green;

    /// <summary>
    /// Lerped color of the arrow.
    /// </summary>
    [SerializeField]
    private Color lerpColor = Color.yellow;

    /// <summary>
    /// Grow divider for arrow animation.
    /// </summary>
    [SerializeField]
    private float arrowGrowDivider = 2f;

    /// <summary>
    /// Size of the arrow.
    /// </summary>
    [SerializeField]
    private float arrowSize = 1f;

    /// <summary>
    /// Initializes components.
    /// </summary>
    private void Start()
    {
        arrowRectTransform = GetComponent<RectTransform>();
        arrowImage = GetComponent<Image>();
    }

    /// <summary>
    /// Updates the arrow's position, rotation, color, and size.
    /// </summary>
    private void Update()
    {
        // The target is static, so SetTarget can run before Start and still take effect; with no
        // target the arrow keeps its last pose.
        if (target != null)
        {
            // Calculate direction to the target and align the arrow accordingly
            Vector3 toTarget = Vector3.ProjectOnPlane(target.position - PlayerStats.Instance.gameObject.transform.position, Vector3.up);
            // Both vectors are flattened onto the horizontal plane, so height differences never
            // tilt the angle; a target to the player's right gives a positive angle.
            float signedAngle = Vector3.SignedAngle(PlayerStats.Instance.gameObject.transform.forward, toTarget.normalized, Vector3.up);
            // The angle is negated because a UI Z rotation turns counter-clockwise, so a target
            // 90° to the right rotates the arrow by -90°.
            arrowRectTransform.localEulerAngles = new Vector3(0, 0, -signedAngle);

            // Arrow color and size animation
            float lerpFactor = Mathf.PingPong(Time.time * 3f, 1f);

            // Play a beep sound effect when the lerpFactor is near its peak and it wasn't played yet
            if (lerpFactor >= 0.9f && !beepPlayed)
            {
                // The flag makes the beep play once per pulse: PingPong at Time.time * 3 peaks
                // every 2/3 s, so there is roughly one beep each 0.67 s.
                _audioManager.PlaySoundFX(SFXType.ArrowBeep, "SOUND", false, 256, 0.25f, 1.25f);
                beepPlayed = true;
            }
            else if (lerpFactor < 0.9f && beepPlayed)
            {
                beepPlayed = false;
            }

            // Arrow color and size animation
            arrowImage.color = Color.Lerp(orgColor, lerpColor, lerpFactor);

            // With the defaults the scale swings from 1 at lerpFactor 0 to 1 + 1/2 = 1.5 at the
            // peak; a divider of zero would give infinite scale.
            var arrowGrow = arrowSize + lerpFactor / arrowGrowDivider;
            arrowImage.rectTransform.localScale = new Vector3(arrowGrow, arrowGrow, arrowGrow);
        }
    }

    /// <summary>
    /// Sets the new target for the arrow pointer.
    /// </summary>
    /// <param name="newTarget">The transform to point at, or null to hide the arrow.</param>
    /// <param name="isKey">Whether the target is a key rather than the exit.</param>
    public void SetTarget(Transform newTarget, bool isKey)
    {
        target = newTarget;

        // Set arrow's visibility based on whether there's a target
        if (arrowImage != null)
        {
            // Before Start has cached the Image this block is skipped, so the exit text and key
            // image keep their current state even though the target is stored.
            arrowImage.enabled = target != null;
            if (!arrowImage.enabled)
            {
                exitText.enabled = false;
                keyImage.enabled = false;
            }

            if (target != null)
            {
                // With a target the arrow is shown with exactly one label: the exit text, or the
                // key image when isKey is true.
                arrowImage.enabled = true;
                exitText.enabled = !isKey;
                keyImage.enabled = isKey;
            }
        }
    }
}
