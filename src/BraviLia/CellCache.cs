/*
 * Keeps one cell element per block name, loaded from a cell library the first time that name is
 * asked for. It hands out clones, so callers can transform or edit their copy without changing the
 * cached cell. Posts load from the user post block library. Panels load from the custom guide when
 * their class contains "spec" in any case, and otherwise from the panel block folder joined to the
 * panel's library name.
 */
using Bentley.Interop.MicroStationDGN;
using Bentley.MstnPlatformNET.InteropServices;
using BraviLia;
using SignsCommon;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BraviLia
{
    public static class CellCache
    {
        /// <summary>
        /// Keyed by block name alone and shared by posts and panels. It is never cleared, so if two
        /// libraries hold the same name, the cell loaded first is served from then on.
        /// </summary>
        private static Dictionary<string, CellElement> ElementCache { get; set; } = new Dictionary<string, CellElement>();

        public static CellElement GetCellElement(SignPost post)
        {
            var blockName = post.BlockName;
            if (ElementCache.ContainsKey(blockName))
            {
                return ElementCache[blockName].Clone().AsCellElement();
            }
            ORDSignsApp.microstation.AttachCellLibrary(Dralelin.Properties.Settings.Default.userPostBlockLib, MsdConversionMode.msdConversionModeNormal);
            var newCell = ORDSignsApp.microstation.CreateCellElement3(blockName, ORDSignsApp.microstation.Point3dZero(), true);
            ElementCache.Add(blockName, newCell);
            return newCell.Clone().AsCellElement();
        }

        public static CellElement GetCellElement(SignPanel panel)
        {
            var blockName = panel.BlockName;
            if (ElementCache.ContainsKey(blockName))
            {
                return ElementCache[blockName].Clone().AsCellElement();
            }

            string libraryPath = string.Empty;
            if (panel.PanelClass.ToLower().Contains("spec"))
            {
                libraryPath = Dralelin.Properties.Settings.Default.userCustomGuide;
            }
            else
            {
                if (string.IsNullOrWhiteSpace(Dralelin.Properties.Settings.Default.userPanelBlockFolder))
                {
                    // With no panel block folder set, a panel that is not "spec" gets null, and
                    // nothing is attached or cached.
                    return null;
                }
                libraryPath = Dralelin.Properties.Settings.Default.userPanelBlockFolder + panel.BlockLibrary;
            }

            ORDSignsApp.microstation.AttachCellLibrary(libraryPath, MsdConversionMode.msdConversionModeNormal);
            // A failed creation is logged and returns null without caching, so the next request
            // for that name tries the library again.
            try
            {
                var newCell = ORDSignsApp.microstation.CreateCellElement3(blockName, ORDSignsApp.microstation.Point3dZero(), true);
                ElementCache.Add(blockName, newCell);
                return newCell.Clone().AsCellElement();
            }
            catch (System.Exception ex)
            {
                ORDSignsApp.Log($"CellCache.GetCellElement():  {ex.Message}");
                return null;
            }
        }
    }
}
