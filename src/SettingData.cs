/// <summary>
/// Serializable bundle of look sensitivities, music and sound volumes, and invert and mute flags; a
/// default instance holds zeros and false.
/// </summary>
[System.Serializable]
public struct SettingData
{
    public float xSensitivity;
    public float ySensitivity;
    public float musicVol;
    public float soundVol;
    public bool invert;
    public bool mute;
}
