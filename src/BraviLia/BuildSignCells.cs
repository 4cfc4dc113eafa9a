using Bentley.Interop.MicroStationDGN;
using Bentley.MstnPlatformNET.InteropServices;
using SignsCommon;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BraviLia
{
    public class BuildSignCells
    {
        #region Constructor
        public BuildSignCells()
        {
            // default constructor
        }
        #endregion

        #region Build A Cell
 
        /// <summary>
        /// Stores the panel location string as user attribute data on the cell under the sign
        /// attribute id, so the location can be read back from the placed element.
        /// </summary>
        private void SetLocation (CellElement cell, string location)
        {
            DataBlock db = (DataBlock)Utilities.ComApp.CreateObjectInMicroStation("MicroStationDGN.DataBlock");
            db.Offset = 0;
            db.CopyString(location, true);
            cell.AddUserAttributeData(PeltelinSigns.AttributeId, db);
        }

        /// <summary>
        /// Inserts the field values in to the panel cell
        /// GetPanelCell() must be called prior to this call to get a temporary cell element
        /// so that this method can update the attributes with field data
        /// </summary>
        public CellElement GetPanelCellWithFields(SignPanel panel)
        {
            // Retrieve a default cell from block library 
            CellElement cell = GetCellFromLibrary(panel);
            // The cache returns null when the panel block folder setting is blank or the cell
            // cannot be created from the library.
            if (cell == null)
            {
                ORDSignsApp.Log("Unable to get cell from userPanelBlockFolder.");
                return null;
            }
            SetLocation(cell, panel.Location);
            // A location starting with 'B' is a back panel. It is turned 180 degrees about the Z
            // axis through the cell origin, so it faces opposite to the front panels.
            if (panel.Location[0] == 'B')  // Panel On Back
            {
                var rotMat = ORDSignsApp.microstation.Matrix3dFromVectorAndRotationAngle(ORDSignsApp.microstation.Point3dFromXYZ(0, 0, 1), System.Math.PI);
                Transform3d transform = ORDSignsApp.microstation.Transform3dFromMatrix3dAndFixedPoint3d(ref rotMat,
                    cell.Origin);
                cell.Transform(transform);
            }
            // The level is set after the rotation and before fields are filled. A state with no
            // matching level leaves the cell on its current level.
            SetPanelLevel(ref cell, panel.State);
            FieldSetters fs = new FieldSetters();
            return fs.InsertFieldData(cell, panel);
        }

        /// <summary>
        /// Creates a cell element containing the panels from the provided SignAssembly.
        /// </summary>
        public CellElement BuildAssemblyCell(SignAssembly assembly)
        {
            try
            {
                // A null assembly or one with no panels yields null and builds no cell.
                if (assembly == null || assembly.Panels.Count == 0)
                {
                    return null;
                }

                var panelCells = new List<Element>();
                // The layout is refreshed first so that each panel's placement point and location
                // are current before its cell is built.
                PeltelinSigns.UpdateSignAssemblyLayout(assembly);

                // Create a cell for every panel in the assembly and add them to a list
                foreach (SignPanel panel in assembly.Panels)
                {
                    // A panel whose cell cannot be found adds null to the list. CreateCellElement1
                    // may then throw, and the catch below turns that into a null return.
                    panelCells.Add(GetPanelCellWithFields(panel));
                }
                // Create a new cell from the list of panel cells
                return ORDSignsApp.microstation.CreateCellElement1(assembly.Name, panelCells.ToArray(), ORDSignsApp.microstation.Point3dZero(), false);
            }

            catch (System.Exception ex)
            {
                ORDSignsApp.LogEx(ex);

            }
            return null;
        }

        /// <summary>
        /// Attaches all cell block libraries that the panels of an assembly might reside in.
        /// </summary>
        /// <param name="assembly"></param>
        public void AttachCellLibraries(SignAssembly assembly)
        {
            BuildSignCells bsc = new BuildSignCells();
            foreach (SignPanel panel in assembly.Panels)
            {
                string libraryPath = string.Empty;
                // Panel classes containing "spec" in any letter case come from the custom guide
                // library. All other panels use the block folder path joined directly to the
                // panel's library name.
                if (panel.PanelClass.ToLower().Contains("spec"))
                {
                    libraryPath = Dralelin.Properties.Settings.Default.userCustomGuide;
                }
                else
                {
                    if (string.IsNullOrWhiteSpace(Dralelin.Properties.Settings.Default.userPanelBlockFolder))
                    {
                        // A blank panel block folder ends the whole loop, so any later panels,
                        // special ones included, get no library attached.
                        return;
                    }
                    libraryPath = Dralelin.Properties.Settings.Default.userPanelBlockFolder + panel.BlockLibrary;
                }
                ORDSignsApp.microstation.AttachCellLibrary(libraryPath, MsdConversionMode.msdConversionModeNormal);

            }
        }
        #endregion

        /// <summary>
        /// Get the cell that represents the panel of the given type from the cell library
        /// </summary>
        /// <param name="panel">SignPanel wherein the cell library name can be derived</param>
        /// <returns>the single CellElement from the library with the panels derived name</returns>
        public CellElement GetCellFromLibrary(SignPanel panel)
        {
            CellElement cell = CellCache.GetCellElement(panel);
            if (cell == null)
            {
                return null;
            }
            // The cached cell is built at the zero point. Moving it by the placement point puts it
            // at the panel's position.
            cell.Transform(ORDSignsApp.microstation.Transform3dFromPoint3d(panel.BlockPlacementPoint));

            return cell;
        }

        /// <summary>
        /// Sets the level of the panel cell based on the panel state
        /// </summary>
        /// <param name="cell">The cell element of the panel</param>
        /// <param name="state">The state of the level</param>
        public void SetPanelLevel(ref CellElement cell, string state)
        {
            try
            {
                string levelName = ORDSignsApp.appSettings.GetStateLayer(state);
                cell.Level = ORDSignsApp.microstation.ActiveDesignFile.Levels.Find(levelName);
            }
            catch (System.Exception e)
            {
                // This only logs the failure and leaves the cell on its existing level.
                ORDSignsApp.Log("EXCEPTION - SetPanelLevel [fails if level not found]: " + e.Message);
            }
        }
    }
}
