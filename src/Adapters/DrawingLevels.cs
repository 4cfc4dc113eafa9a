using Bentley.Interop.MicroStationDGN;
using Bentley.MstnPlatformNET.InteropServices;

namespace Adapters
{
    public static class DrawingLevels
    {
        /// <summary>
        /// The level of the active design file with this name (as the file's level table finds it).
        /// </summary>
        public static Level LevelFromName(string levelName)
        {
            return Utilities.ComApp.ActiveDesignFile.Levels.Find(levelName);
        }
    }
}
