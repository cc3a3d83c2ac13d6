using DavyKager;

namespace QuZhongJianAccessibility
{
    /// <summary>
    /// Hands text to the screen reader through Tolk.
    /// </summary>
    public static class TolkBridge
    {
        public static void Load() => Tolk.Load();

        public static void Unload() => Tolk.Unload();

        /// <summary>
        /// Interrupts what was being said. An empty text says nothing.
        /// </summary>
        public static void Speak(string text)
        {
            if (string.IsNullOrEmpty(text)) return;
            DebugLogger.Log("Speak: " + text);
            Tolk.Output(text, true);
        }
    }
}
