using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Controls the display of the find-key text during its animation.
/// </summary>
public class FindKeyAnimation : GameAssets
{
    /// <summary>
    /// Text element for "GO TO THE KEY" message.
    /// </summary>
    [SerializeField]
    private Text findKeyText;

    /// <summary>
    /// Enables the find-key text when the given index is 1 and disables it otherwise.
    /// </summary>
    public void FindKeyTextAnimation(int index = 1)
    {
        // Any index other than 1, including 0 or a negative value, hides the text.
        findKeyText.enabled = index == 1;
    }
}
