// Stand-in for Tolk, the screen-reader library: what it would hand to the screen reader is
// printed as "[Tolk] text". Not Tolk's code.
using System;

namespace DavyKager
{
    public static class Tolk
    {
        private static bool _loaded;

        public static void Load() => _loaded = true;
        public static void Unload() => _loaded = false;

        /// <summary>Says nothing until Load.</summary>
        public static void Output(string str, bool interrupt)
        {
            if (_loaded) Console.WriteLine("[Tolk] " + str);
        }
    }
}
