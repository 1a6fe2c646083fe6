/*
 * Holds global configuration as static fields: a store license public key, a zone id and reward
 * key, and gameplay switches read elsewhere.
 */
using UnityEngine;

public static class Settings
{
    #region Security
    public const string PUBLIC_KEY = "YOUR_STORE_LICENSE_PUBLIC_KEY";
    #endregion

    #region Everyplay
    public static string EVERYPLAY_ZONE_ID = "YOUR_EVERYPLAY_ZONE_ID";
    public static string EVERYPLAY_REWARD_KEY = "default";
    #endregion

    #region Gameplay
    public static bool GUI_SETTINGS = false;
    public static bool SEED = false;
    public static bool JUMPER_CONTROL = true;
    public static bool OTHERS_CONTROL = false;
    public static bool BEST_SCORES = false;
    public static bool ALWAYS_GIFT = false;
    /// <summary>
    /// Set from Debug.isDebugBuild, so it is true only in debug builds.
    /// </summary>
    public static bool CAN_SETTINGS = Debug.isDebugBuild;
    #endregion
}
