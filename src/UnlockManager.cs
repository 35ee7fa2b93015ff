/*
 * Keeps purchase, unlock and progress flags in PlayerPrefs behind a lazily created singleton.
 * Purchase flags are ints set to 1. full_version opens every unlock check, while all_content and
 * all_level each open their own group. Time-limited unlocks store the moment they were granted, as
 * whole minutes in an int for map scenes or as raw ticks in a string for icons and tools, and stay
 * open for 24 hours after it. currentLv is static state that Init loads and SaveCurrentlv writes
 * back.
 */
using DG.Tweening;
using System;
using UnityEngine;

public class UnlockManager
{
    public static int currentLv = 1;

    /// <summary>
    /// These strings are used directly as PlayerPrefs keys.
    /// </summary>
    public static string full_version = "full_version";
    public static string all_content = "all_content";
    public static string all_level = "all_level";
    public static string no_ads = "no_ads";
    private static UnlockManager m_instance;

    /// <summary>
    /// Created on first access; callers share the one instance, though the state it works on lives
    /// in PlayerPrefs and static fields.
    /// </summary>
    public static UnlockManager instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = new UnlockManager();
            }
            return m_instance;
                         
        }
    }

    public void Init()
    {
        currentLv = PlayerPrefs.GetInt("CurrentLv", 1);
    }

    public void SaveCurrentlv()
    {
        PlayerPrefs.SetInt("CurrentLv", currentLv);
        PlayerPrefs.Save();
    }

    public int GetUnlockMapLevel()
    {
        return PlayerPrefs.GetInt("UnlockMapLevel", 1);
    }

    /// <summary>
    /// Only raises the stored level. With 3 stored, 2 is ignored and 5 is saved.
    /// </summary>
    public void SetUnlockMapLevel(int value)
    {
        if (GetUnlockMapLevel() < value)
        {
            PlayerPrefs.SetInt("UnlockMapLevel", value);
            PlayerPrefs.Save();
        }
    }


    public void SaveAllLevelFinished()
    {
        PlayerPrefs.SetInt("allLevelFinished", 1);
        PlayerPrefs.Save();
    }

    public int GetAllLevelFinished()
    {
        return PlayerPrefs.GetInt("allLevelFinished", 0);
    }

    /// <summary>
    /// Clears map progress and the finished flag but leaves the purchase flags and the counters as
    /// they are.
    /// </summary>
    public void ResetMapLevel()
    {
        PlayerPrefs.SetInt("UnlockMapLevel", 1);
        currentLv = 1;
        PlayerPrefs.SetInt("CurrentLv", currentLv);
        PlayerPrefs.SetInt("allLevelFinished", 0);
        PlayerPrefs.Save();
    }

    public bool GetUnlockFullVersion()
    {
        if (PlayerPrefs.GetInt(full_version, 0) == 1)
        {
            return true;
        }
        // Without the full_version flag, all three parts are needed: all_content, all_level and
        // the IsAdRemovedByIAP flag from PluginManager.
        if (PlayerPrefs.GetInt(all_content, 0) == 1 && PlayerPrefs.GetInt(all_level, 0) == 1 && PluginManager.Instance.IsAdRemovedByIAP)
        {
            return true;
        }
        return false;
    }

    public void SaveUnlockFullVersion()
    {
        PlayerPrefs.SetInt(UnlockManager.full_version, 1);
        PlayerPrefs.Save();
    }

    public bool GetUnlockAllContent()
    {
        if (PlayerPrefs.GetInt(full_version, 0) == 1)
        {
            return true;
        }

        if (PlayerPrefs.GetInt(UnlockManager.all_content, 0) == 1)
        {
            return true;
        }
        return false;
    }

    public void SaveUnlockAllContent()
    {
        PlayerPrefs.SetInt(UnlockManager.all_content, 1);
        PlayerPrefs.Save();
    }

    public bool GetUnlockAllLevel()
    {
        if (PlayerPrefs.GetInt(full_version, 0) == 1)
        {
            return true;
        }

        if (PlayerPrefs.GetInt(UnlockManager.all_level, 0) == 1)
        {
            return true;
        }
        return false;
    }

    public void SaveUnlockAllLevel()
    {
        PlayerPrefs.SetInt(UnlockManager.all_level, 1);
        PlayerPrefs.Save();
    }


    public bool GetMapSceneUnlockStatus(string id)
    {
        if (GetUnlockFullVersion())
        {
            return true;
        }

        if (GetUnlockAllLevel())
        {
            return true;
        }

        // Ticks are 100 ns, so multiplying by 1e-7 and dividing by 60 gives minutes.
        int cur = (int)(DateTime.Now.Ticks * 1e-7f / 60f);
        // A missing key defaults to two days (2880 minutes) ago, which fails the one-day
        // (1440-minute) test, so scenes never saved stay locked. A scene saved 600 minutes ago
        // passes.
        int unlocked = PlayerPrefs.GetInt(id, cur - 60 * 24 * 2);
        if (cur - unlocked < 60 * 24 * 1)
        {
            return true;
        }
        return false;
    }

    public void SaveMapSceneUnlocked(string id)
    {
        int cur = (int)(DateTime.Now.Ticks * 1e-7f / 60f);
        PlayerPrefs.SetInt(id, cur);
    }

    /// <summary>
    /// The checks run in order: full_version, then the purchase group matching iapShopType, then a
    /// video unlock less than 24 hours old. Anything else is locked.
    /// </summary>
    public bool GetSideIconUnlockStatus(ToolIconButton icon)
    {
        if (PlayerPrefs.GetInt(full_version, 0) == 1)
        {
            return true;
        }

        if (icon.iapShopType == IapPopUp.IapShopType.Full_Decora)
        {
            if (PlayerPrefs.GetInt(all_content, 0) == 1)
            {
                return true;
            }
        }

        if (icon.iapShopType == IapPopUp.IapShopType.Full_Level)
        {
            if (PlayerPrefs.GetInt(all_level, 0) == 1)
            {
                return true;
            }
        }

        if (icon.lockType == ToolIconButton.LockType.Video)
        {
            if (!string.IsNullOrEmpty(icon.id))
            {
                if (PlayerPrefs.HasKey(icon.id))
                {
                    var lastUpdate = long.Parse(PlayerPrefs.GetString(icon.id));
                    // Elapsed ticks × 1e-7 / 3600 gives hours. Example: an unlock granted 30 hours
                    // ago fails, one granted 5 hours ago passes.
                    if ((DateTime.Now.Ticks - lastUpdate) * 1e-7f / 3600 < 24)
                    {
                        return true;
                    }
                }
            }
        }


        return false;
    }

    public void SaveSideIconUnlock(ToolIconButton icon)
    {
        if (!string.IsNullOrEmpty(icon.id))
        {
            PlayerPrefs.SetString(icon.id, DateTime.Now.Ticks.ToString());
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Uses the same ticks string as the icon and tool saves, so an id saved here is read by the
    /// 24-hour checks.
    /// </summary>
    public void SaveById(string id)
    {
        if (!string.IsNullOrEmpty(id))
        {
            PlayerPrefs.SetString(id, DateTime.Now.Ticks.ToString());
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Unlike side icons, tools open under all_level rather than all_content, and there is no
    /// iapShopType check.
    /// </summary>
    public bool GetToolUnlockStatus(BaseTool icon)
    {
        if (PlayerPrefs.GetInt(full_version, 0) == 1)
        {
            return true;
        }

        if (PlayerPrefs.GetInt(UnlockManager.all_level, 0) == 1)
        {
            return true;
        }

        if (icon.lockType == BaseTool.LockType.Video)
        {
            if (!string.IsNullOrEmpty(icon.id))
            {
                if (PlayerPrefs.HasKey(icon.id))
                {
                    var lastUpdate = long.Parse(PlayerPrefs.GetString(icon.id));
                    if ((DateTime.Now.Ticks - lastUpdate) * 1e-7f / 3600 < 24)
                    {
                        return true;
                    }
                }
            }
        }


        return false;
    }

    public void SaveToolUnlock(BaseTool icon)
    {
        if (!string.IsNullOrEmpty(icon.id))
        {
            PlayerPrefs.SetString(icon.id, DateTime.Now.Ticks.ToString());
            PlayerPrefs.Save();
        }
    }


    public void SaveRateused()
    {
        PlayerPrefs.SetInt("rate_us", 1);
        PlayerPrefs.Save();
    }

    public bool GetRateused()
    {
        return PlayerPrefs.GetInt("rate_us", 0) == 1;
    }


    /// <summary>
    /// Reads the stored count and writes it back plus one; with no key it starts from 0 and stores
    /// 1.
    /// </summary>
    public void SaveLvCompleteCount()
    {
        PlayerPrefs.SetInt("lv_complete_count", GetLvCompleteCount() + 1);
        PlayerPrefs.Save();
    }

    public void ResetLvCompleteCount()
    {
        PlayerPrefs.SetInt("lv_complete_count", 0);
        PlayerPrefs.Save();
    }

    public int GetLvCompleteCount()
    {
        return PlayerPrefs.GetInt("lv_complete_count", 0);
    }

    public void SaveLvInCount()
    {
        PlayerPrefs.SetInt("lv_in", GetLvInCount() + 1);
        PlayerPrefs.Save();
    }

    public int GetLvInCount()
    {
        return PlayerPrefs.GetInt("lv_in", 0);
    }
}
