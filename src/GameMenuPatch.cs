using HarmonyLib;

namespace QuZhongJianAccessibility.Patches
{
    /// <summary>
    /// Disable GameMenu.Update() entirely.
    /// </summary>
    [HarmonyPatch(typeof(GameMenu), "Update")]
    public static class GameMenuPatch
    {
        /// <summary>
        /// Returning false skips GameMenu.Update on every frame. Harmony postfixes on it would
        /// still run.
        /// </summary>
        public static bool Prefix()
        {
            return false; // skip original
        }
    }
}
