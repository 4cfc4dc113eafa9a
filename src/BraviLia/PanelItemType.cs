/*
 * Wraps the "SignPanelIT" item type in the library "SignITL" for a sign panel cell, exposing its
 * fields as string properties read and written by name through the base class. Attach applies the
 * item type and then looks for the matching panel of PeltelinSigns.CurAssembly. The match uses the
 * location stored on the cell and the cell's name. It copies that panel's data into the properties
 * and turns numbers into text. Only the constructor that takes an interop element keeps the cell,
 * and Attach reads that cell.
 */
using System;
using Bentley.DgnPlatformNET.Elements;
using mstn = Bentley.Interop.MicroStationDGN;

namespace BraviLia
{
    public class PanelItemType : BaseItemType
    {
        /// <summary>
        /// Static so the type name can be used without an instance; TypeName starts with this
        /// value.
        /// </summary>
        public static readonly string StaticTypeName = "SignPanelIT";
        public override string LibraryName { get; set; } = "SignITL";
        public override string TypeName { get; set; } = StaticTypeName;
        /// <summary>
        /// Set only by the interop constructor after its cell check.
        /// </summary>
        private mstn.CellElement CellElement { get; set; }

        public string AssemblyName { get => this.GetPropertyValue("AssemblyName"); set => this.SetPropertyValue("AssemblyName", value); }
        public string PayItemNumber { get => this.GetPropertyValue("PayItemNumber"); set => this.SetPropertyValue("PayItemNumber", value); }
        public string PayItemDescription { get => this.GetPropertyValue("PayItemDescription"); set => this.SetPropertyValue("PayItemDescription", value); }
        public string UnitOfMeasure { get => this.GetPropertyValue("UnitOfMeasure"); set => this.SetPropertyValue("UnitOfMeasure", value); }
        public string panelApplication{ get => this.GetPropertyValue("panelApplication"); set => this.SetPropertyValue("panelApplication", value); }
        public string PanelClass { get => this.GetPropertyValue("PanelClass"); set => this.SetPropertyValue("PanelClass", value); }
        public string PanelName { get => this.GetPropertyValue("PanelName"); set => this.SetPropertyValue("PanelName", value); }
        public string PanelDescription { get => this.GetPropertyValue("PanelDescription"); set => this.SetPropertyValue("PanelDescription", value); }
        public string PanelSize { get => this.GetPropertyValue("PanelSize"); set => this.SetPropertyValue("PanelSize", value); }
        public string State { get => this.GetPropertyValue("State"); set => this.SetPropertyValue("State", value); }
        public string Front { get => this.GetPropertyValue("Front"); set => this.SetPropertyValue("Front", value); }
        public string Row { get => this.GetPropertyValue("Row"); set => this.SetPropertyValue("Row", value); }
        public string Column { get => this.GetPropertyValue("Column"); set => this.SetPropertyValue("Column", value); }
        public string PanelArea { get => this.GetPropertyValue("PanelArea"); set => this.SetPropertyValue("PanelArea", value); }
        public string Location { get => this.GetPropertyValue("Location"); set => this.SetPropertyValue("Location", value); }
        public string DesignNotes { get => this.GetPropertyValue("DesignNotes"); set => this.SetPropertyValue("DesignNotes", value); }
        public string ConstructionRemarks { get => this.GetPropertyValue("ConstructionRemarks"); set => this.SetPropertyValue("ConstructionRemarks", value); }



        public PanelItemType(Element element) : base(element)
        {

        }

        public PanelItemType(mstn.Element element) : base(element)
        {
            // An element that is not a cell throws before any cell is stored.
            if (!element.IsCellElement())
                throw new Exception("Expected a cell element.");

            CellElement = element.AsCellElement();
        }

        /// <summary>
        /// The location string is kept in the first user attribute block under
        /// PeltelinSigns.AttributeId; when there is no block, the empty string is returned.
        /// </summary>
        private string GetCellLocation()
        {
            var location = "";
            var locationDatablocks = CellElement.GetUserAttributeData(PeltelinSigns.AttributeId);

            if (locationDatablocks != null)
            {
                locationDatablocks[0].CopyString(ref location, false);
            }

            return location;
        }

        /// <summary>
        /// Returns the first panel whose Location and BlockName both exactly equal the cell's
        /// location and name, or null if none does. With no location block, the location is empty,
        /// so only a panel with an empty Location can match.
        /// </summary>
        private SignsCommon.SignPanel GetSignPanel()
        {
            var location = GetCellLocation();

            foreach (var panel in PeltelinSigns.CurAssembly.Panels)
            {
                if (panel.Location == location && panel.BlockName == CellElement.Name)
                    return panel;
            }

            return null;
        }

        public void Attach(string assemblyName)
        {
            Attach();

            var panel = GetSignPanel();

            // With no matching panel, the item type stays attached but no property is written, not
            // even AssemblyName.
            if (panel == null)
                return;

            AssemblyName = assemblyName;
            PayItemNumber = panel.PayName;
            PayItemDescription = panel.PayItem;
            // The unit of measure is set to "EA" for every panel.
            UnitOfMeasure = "EA";
            panelApplication = panel.Application;
            PanelClass = panel.PanelClass;
            PanelName = panel.PanelName;
            PanelDescription = panel.PanelDescription;
            PanelSize = panel.PanelSize;
            State = panel.State;
            // Front, Row and Column are stored with their default ToString text.
            Front = panel.Front.ToString();
            Row = panel.Row.ToString();
            Column = panel.Column.ToString();
            // "F2" keeps two decimals, so an area of 4.5 is stored as "4.50".
            PanelArea = panel.Area.ToString("F2");
            Location = panel.Location;
            // The two note fields are cleared on every Attach.
            DesignNotes = string.Empty;
            ConstructionRemarks = string.Empty;
        }
    }
}
