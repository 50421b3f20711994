/*
 * Shows a pop-up for a collected item: an icon, a localized message, a voice line and spinning
 * spiral images. The pop-up fades in, holds, then fades out. SetItemPop picks the sprite, sound
 * and message for the item type and then calls SetItemPopActive. That call resets the timers and
 * spirals and starts the sequence, which Update advances each frame through Fade. Fade raises
 * alpha to 1, holds it for waitTime, lowers it back to 0, and then hides the images and clears the
 * message.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;

public class ItemPop : GameAssets
{
    private static ItemPop instance;

    [SerializeField] private float[] spiralSpeeds = new float[3];
    [SerializeField] private Image[] timeSpirals = new Image[3];
    [SerializeField] private Image popIcon;
    [SerializeField] private LocalizeStringEvent popEvent;
    [SerializeField] private Text popText;
    [SerializeField] private float waitTime = 2f;
    [SerializeField] private float fadeSpeed = 1f;
    
    public ItemTypeData[] itemTypeDatas;

    private float fadeTimer      = 0f;
    private float waitTimer      = 0f;

    private bool fade            = false;
    private bool fadeOut         = false;
    private bool wait            = false;

    public LocalizedString[] itemPopupLocalizedMessages;

    private System.Collections.Generic.List<Image> fadeImages = new System.Collections.Generic.List<Image>();
    /// <summary>
    /// Built on first use from the spirals plus the icon; the text is faded separately in Fade.
    /// </summary>
    private System.Collections.Generic.List<Image> FadeImages 
    {
        get
        {
            if (fadeImages.Count < 1)
            {
                for (int i = 0; i < timeSpirals.Length; i++)
                {
                    fadeImages.Add(timeSpirals[i]);
                }
                fadeImages.Add(popIcon);
            }
            return fadeImages;
        }
    }

    public static ItemPop Instance 
    {
        get
        {
            if( instance == null )
            {
                instance = FindObjectOfType<ItemPop>();
            }
            return instance;
        }
    }

    private void Update()
    {
        Fade();
    }

    public void Reset()
    {
        SetItemPopActive(Color.clear, false);
    }

    private void Fade()
    {
        if (!fade)
        {
            return;
        }

        for (int i = 0; i < timeSpirals.Length; i++)
        {
            var eulers = new Vector3(0, 0, deltaTime * spiralSpeeds[i]);
            timeSpirals[i].rectTransform.Rotate(eulers);
        }

        if (wait)
        {
            waitTimer -= deltaTime;
            // The clamp lets the timer land exactly on 0, so the equality check below ends the
            // hold.
            waitTimer = Mathf.Clamp(waitTimer, 0f, waitTime );
            if (waitTimer == 0f)
            {
                wait = false;
                fadeOut = true;
            }
            return;
        }
        else
        {
            // The sign follows fadeOut: with fadeSpeed 1 at 60 frames per second, alpha moves
            // about 1/60 per frame, so a full fade takes about one second.
            fadeTimer += deltaTime * fadeSpeed * (fadeOut ? -1 : 1);
        }

        // Clamping makes the timer reach exactly 1 or 0, which the equality checks below depend
        // on.
        fadeTimer = Mathf.Clamp01(fadeTimer);

        float alpha = Mathf.Lerp(0f, 1f, fadeTimer);

        foreach (var image in FadeImages)
        {
            image.color = new Color(image.color.r, image.color.g, image.color.b, alpha);
        }

        popText.color = new Color(popText.color.r, popText.color.g, popText.color.b, alpha);

        // Full opacity starts the hold; while waiting, Fade returns early and the alpha stays at
        // 1.
        if (fadeTimer == 1)
        {
            waitTimer = waitTime;
            wait      = true;
        }
        else if (fadeTimer == 0f)
        {
            // Reaching 0 ends the sequence and hides the icon and spirals again.
            fadeOut = false;
            fade    = false;
            SetItemPopActive(Color.clear, false);
        }
    }

    public void SetItemPopActive(Color color, bool active = true)
    {
        // Every call resets the sequence, so a new pop interrupts a running one and starts again
        // from transparent.
        wait = false;
        fadeOut = false;

        fadeTimer = 0f;
        waitTimer = 0f;

        for (int i = 0; i < timeSpirals.Length; i++)
        {
            // The given colour tints the spirals, but Fade overwrites its alpha every frame.
            timeSpirals[i].color = color;

            timeSpirals[i].rectTransform.rotation = Quaternion.identity;
        }

        foreach (var image in FadeImages)
        {
            image.enabled = active;
        }

        if (!active)
        {
            popEvent.StringReference = null;
        }

        // Passing false leaves fade off, so Fade does nothing until the next activation.
        fade = active;

    }

    public void SetItemPop(ItemType type, Color color)
    {
        // Uses the enum value as an index, so itemTypeDatas must be ordered to match ItemType.
        int index = (int)type;

        ItemTypeData itemData = itemTypeDatas[index];

        popIcon.sprite = itemData.sprite;

        // -1 means no message; types not listed play no voice and leave the message reference as
        // it was.
        int value = -1;

        switch(type)
        {
            case ItemType.Frenzy:
                _audioManager.PlaySoundFX(SFXType.VO_Frenzy, "SOUND");
                value = 0;
                break;
            case ItemType.Time:
                _audioManager.PlaySoundFX(SFXType.VO_Timer, "SOUND");
                value = 1;
                break;
            case ItemType.Multiplier:
                _audioManager.PlaySoundFX(SFXType.VO_Multiplier, "SOUND");
                value = 2;
                break;
            case ItemType.Nuke:
                _audioManager.PlaySoundFX(SFXType.VO_Nuke, "SOUND");
                value = 3;
                break;
            case ItemType.Key:
                _audioManager.PlaySoundFX(SFXType.VO_KeyFound, "SOUND");
                value = 4;
                break;
            case ItemType.SuperCash:
                _audioManager.PlaySoundFX(SFXType.VO_Cash, "SOUND");
                value = 5;
                break;
            // Cash shares the voice line and message index 5 with SuperCash.
            case ItemType.Cash:
                _audioManager.PlaySoundFX(SFXType.VO_Cash, "SOUND");
                value = 5;
                break;
            case ItemType.Bomb:
                _audioManager.PlaySoundFX(SFXType.VO_Bomb, "SOUND");
                value = 6;
                break;
        }

        if (value > -1)
        {
            // itemPopupLocalizedMessages needs at least seven entries, in the order of the values
            // above.
            popEvent.StringReference = itemPopupLocalizedMessages[value];
        }

        SetItemPopActive(color);
    }
}
