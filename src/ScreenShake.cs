/*
 * Shakes the main camera by moving it to a random local position each frame while a duration
 * counts down, then restores the position captured in Awake. TriggerShake replaces the duration
 * and strength of any running shake. Instance finds an existing component or creates one on a new
 * object.
 */
using UnityEngine;

public class ScreenShake : GameAssets
{
    // General
    static ScreenShake instance;

    // Shake
    Transform camTransform;
    Vector3 originalPos;
    float shakeDuration, shakeAmount = 0.7f, decreaseFactor = 1.0f;

    internal static ScreenShake Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<ScreenShake>();
                if (instance == null)
                {
                    instance = new GameObject("ScreenShake").AddComponent<ScreenShake>();
                }
            }
            return instance;
        }
    }

    void Awake()
    {
        //General
        camTransform = Camera.main.transform;

        originalPos = camTransform.localPosition;
    }

    void Update()
    {
        if (!_gameManager.IsGameReady)
            return;

        if (shakeDuration > 0)
        {
            // Each frame picks a fresh point inside a sphere of radius shakeAmount around the rest
            // position.
            camTransform.localPosition = originalPos + Random.insideUnitSphere * shakeAmount;

            // With decreaseFactor 1, a duration of 0.5 lasts about half a second.
            shakeDuration -= Time.deltaTime * decreaseFactor;
        }
        else
        {
            shakeDuration = 0f;
            camTransform.localPosition = originalPos;
        }
    }

    public void TriggerShake(float duration, float amount)
    {
        shakeDuration = duration;

        shakeAmount = amount;
    }
}
