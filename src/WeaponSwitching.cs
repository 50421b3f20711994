/*
 * Runs a swap between two weapons. A button press swaps which of two UI icons sits at the centre,
 * shows the matching weapon object and hides the other. It then animates the icons sliding and an
 * arrow image spinning. SwapWeapons only flips the state and starts the timers, and Update moves
 * the animations forward each frame using unscaled time. While isSwapping is set, further swaps
 * are blocked until the timer runs out or both icons arrive; swapWeapon tracks the arrow spin on
 * its own.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class WeaponSwitching : GameAssets
{
    private static WeaponSwitching instance;
    /// <summary>
    /// Finds the component in the scene on first access and caches it.
    /// </summary>
    internal static WeaponSwitching Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<WeaponSwitching>();
            }
            
            return instance;
        }
    }

    public Image[] weaponSlots = new Image[2];
    public Image switchArrows;
    public GameObject weaponSwitchObj;
    public WeaponBase[] weapons = new WeaponBase[2];
    public float moveSpeed = 600f;
    [SerializeField] private float swapTime = 0.5f;
    public float rotationSpeed = 600f;
    public float rotationAmount = 180f;

    [Space]
    public float iconWidth;
    /// <summary>
    /// Entry i is the slotPositions index where icon i belongs. The values are always 0 and 1 in
    /// some order, and the weapon whose icon targets index 0 is the one shown.
    /// </summary>
    private int[] activeSlot = new int[] { 0, 1 };
    private Vector2[] slotPositions = new Vector2[3];
    const string swapName = " F ";
    const string swapMName = "Tap";
    public TextMeshProUGUI swapText;

    private float swapTimer;
    private bool isSwapping;
    private bool swapWeapon;

    private void Start()
    {
        CheckIconWidth();
    }

    public void ActivateWeaponUI(bool active)
    {
        weaponSwitchObj.SetActive(active);
    }

    public void Reset()
    {
        swapText.text = MobileActive ? swapMName : swapName;

        swapWeapon = false;
        isSwapping = false;

        weaponSlots[0].rectTransform.anchoredPosition = slotPositions[0];
        weaponSlots[1].rectTransform.anchoredPosition = slotPositions[1];

        switchArrows.rectTransform.rotation = Quaternion.identity;

        activeSlot[0] = 0;
        activeSlot[1] = 1;

        foreach (var weap in weapons)
        {
            if (weap.weapon.weaponObj.activeInHierarchy)
                weap.weapon.animator.Rebind();
        }

        weapons[0].weapon.weaponObj.SetActive(true);
        weapons[1].weapon.weaponObj.SetActive(false);

        ActivateWeaponUI(false);
    }

    void Update()
    {
        // This runs before the game-ready check, so the layout follows resizing even while the
        // game is not ready.
        CheckIconWidth();

        if (!_gameManager.IsGameReady)
            return;

        // The timer ticks before input is read, so if a swap ends this frame, a press in the same
        // frame can start a new one.
        SwapWeapon();

        if (inputPlayer.GetButtonDown("SwitchWeapon"))
        {
            SwapWeapons();
        }

        MoveIcons();
        RotateWeapon();
    }

    private void CheckIconWidth()
    {
        // Positions are rebuilt only when the width changes, and the icons snap to their current
        // slots.
        if (iconWidth != weaponSlots[0].rectTransform.rect.width)
        {
            iconWidth = weaponSlots[0].rectTransform.rect.width;

            // For example, a width of 100 gives (0,0), (100,0) and (-100,0).
            slotPositions[0] = Vector2.zero;
            slotPositions[1] = Vector2.right * iconWidth;
            slotPositions[2] = Vector2.right * -iconWidth;

            weaponSlots[0].rectTransform.anchoredPosition = slotPositions[activeSlot[0]];
            weaponSlots[1].rectTransform.anchoredPosition = slotPositions[activeSlot[1]];
        }
    }

    private void SwapWeapon()
    {
        if (!isSwapping)
            return;

        // The clamp makes the timer stop at exactly 0. With swapTime 0.5, the swap lock ends after
        // half a second.
        swapTimer -= unscaledDeltaTime;
        swapTimer = Mathf.Clamp(swapTimer, 0, swapTime);

        if (swapTimer == 0)
        {
            isSwapping = false;
        }
    }

    private void MoveIcons()
    {
        if (!isSwapping)
            return;

        bool[] moveComplete = { false, false };

        for (int i = 0; i < weaponSlots.Length; i++)
        {
            // At a moveSpeed of 600 per second and an icon width of 100, each icon covers the
            // distance in about 0.17 s.
            weaponSlots[i].rectTransform.anchoredPosition = Vector2.MoveTowards(weaponSlots[i].rectTransform.anchoredPosition, slotPositions[activeSlot[i]], moveSpeed * unscaledDeltaTime);

            if (weaponSlots[i].rectTransform.anchoredPosition == slotPositions[activeSlot[i]])
            {
                moveComplete[i] = true;
            }
        }

        // The swap ends when either this completes or the timer in SwapWeapon reaches zero,
        // whichever comes first.
        if (moveComplete[0] && moveComplete[1])
        {
            isSwapping = false;
        }
    }

    private void RotateWeapon()
    {
        if (!swapWeapon)
            return;

        // With 180 degrees at 600 degrees per second, the spin takes 0.3 s. The arrow then snaps
        // back to identity, so the next spin starts from 0.
        Quaternion targetRot = Quaternion.Euler(0, 0, rotationAmount);

        switchArrows.rectTransform.rotation = Quaternion.RotateTowards(switchArrows.rectTransform.rotation, targetRot, rotationSpeed * unscaledDeltaTime);

        if (switchArrows.rectTransform.rotation == targetRot)
        {
            switchArrows.rectTransform.rotation = Quaternion.identity;
            swapWeapon = false;
        }
    }

    public void SwapWeapons()
    {
        if (!_gameManager.IsGameReady || isSwapping)
            return;

        int slot1 = activeSlot[0];
        int slot2 = activeSlot[1];

        activeSlot[0] = slot2;
        activeSlot[1] = slot1;

        // Weapon 0 is shown when its icon targets the centre. For example, {0,1} becomes {1,0},
        // which hides weapon 0 and shows weapon 1.
        bool weapon1 = (activeSlot[1] == 1);
        bool weapon2 = (activeSlot[0] == 1);

        // The weapon being hidden has its animator rebound before it is deactivated.
        if (!weapon1)
            weapons[0].weapon.animator.Rebind();
        if (!weapon2)
            weapons[1].weapon.animator.Rebind();

        weapons[0].weapon.weaponObj.SetActive(weapon1);
        weapons[1].weapon.weaponObj.SetActive(weapon2);

        swapTimer = swapTime;
        swapWeapon = true;
        isSwapping = true;
    }
}
