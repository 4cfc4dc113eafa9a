/*
 * Wraps an element's "SignConnectorIT" item type in the library "SignITL". It exposes three string
 * properties, and each one reads and writes its value by property name through the base class.
 * Attach applies the item type first and then fills in the properties.
 */
using Bentley.DgnPlatformNET.Elements;
using mstn = Bentley.Interop.MicroStationDGN;

namespace BraviLia
{
    public class ConnectorItemType : BaseItemType
    {
        public override string LibraryName { get; set; } = "SignITL";
        public override string TypeName { get; set; } = "SignConnectorIT";
        public string AssemblyName { get => this.GetPropertyValue("AssemblyName"); set => this.SetPropertyValue("AssemblyName", value); }
        public string SourceItemId { get => this.GetPropertyValue("SourceItemId"); set => this.SetPropertyValue("SourceItemId", value); }
        public string TargetItemId { get => this.GetPropertyValue("TargetItemId"); set => this.SetPropertyValue("TargetItemId", value); }

        public ConnectorItemType(Element element) : base(element)
        {

        }

        public ConnectorItemType(mstn.Element element) : base(element)
        {

        }

        /// <summary>
        /// The parameterless base Attach runs before any value is written, and the assembly name,
        /// source ID and target ID are then set one after another.
        /// </summary>
        public void Attach(string assemblyName, string sourceItemId, string targetItemId)
        {
            Attach();

            AssemblyName = assemblyName;
            SourceItemId = sourceItemId;
            TargetItemId = targetItemId;
        }
    }
}
