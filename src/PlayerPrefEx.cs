using UnityEngine;

/// <summary>
/// PlayerPrefs writes that are saved at once.
/// </summary>
public static class PlayerPrefEx
{
    public static void setInt(string key, int value)
    {
        PlayerPrefs.SetInt(key, value);
        PlayerPrefs.Save();
    }
}
