/*
 * Tells whether the game is set to Chinese, answering false before SettingManager exists or when
 * the check throws.
 */
using GameCore.HotUpdate;

namespace LootAllPreDisaster.Adapters;

internal static class GameLanguage
{
    public static bool IsChinese()
    {
        try
        {
            return GameSingleton.Existing<SettingManager>()?.IsChinese() == true;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
