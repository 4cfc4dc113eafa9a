/*
 * Describes the SignITL item-type library as a table of six item types with their string
 * properties, and builds whatever part of it the active file lacks. Create goes in a fixed order:
 * the library, then each item type, then each missing property, through BaseItemType helpers
 * exposed by LibraryItemType, ending with one library write. The Is*Element tests wrap the
 * matching item-type class and report its IsValid; assemblies and posts have overloads for both
 * interop and DgnPlatformNET elements. The Attach methods pass their values to the matching
 * item-type class.
 */
using System.Collections.Generic;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using mstn = Bentley.Interop.MicroStationDGN;

namespace BraviLia
{
    /// <summary>
    /// The item-type library of the sign elements in the active file and the tests and attach
    /// calls for its six item types.
    /// </summary>
    public static class SignsItemTypeLibrary
    {
        /// <summary>
        /// Create, IsLibraryCreated, IsItemTypeCreated and LibraryItemType all find the library by
        /// this one name, so a library saved under another name is not seen and Create would build
        /// a new one.
        /// </summary>
        public static string LibraryName
        {
            get { return "SignITL"; }
        }

        /// <summary>
        /// Property names of each item type, as the *ItemType classes and ItemTypeUpdater name them,
        /// in priority order: the first name sorts first.
        /// </summary>
        private static readonly Dictionary<string, string[]> ItemTypeProperties = new Dictionary<string, string[]>
        {
            { AssemblyItemType.StaticTypeName, new[] { "Name", "Justify", "Structure", "AssemblyArea", "Alignment" } },
            { PanelItemType.StaticTypeName, new[] { "PayItemNumber", "PayItemDescription", "UnitOfMeasure", "DesignNotes", "ConstructionRemarks",
                "AssemblyName", "panelApplication", "PanelClass", "PanelName", "PanelDescription", "PanelSize", "State", "Front", "Row",
                "Column", "PanelArea", "Location" } },
            { PostItemType.StaticTypeName, new[] { "PayItemNumber", "PayItemDescription", "UnitOfMeasure", "DesignNotes", "ConstructionRemarks",
                "AssemblyName", "Installation", "Mounting", "State", "SignType", "Option", "BlockName", "Station", "Alignment" } },
            { "SignLabelIT", new[] { "Id", "Type", "HasShape" } },
            { "SignShapesIT", new[] { "LabelId" } },
            { "SignConnectorIT", new[] { "AssemblyName", "SourceItemId", "TargetItemId" } }
        };

        /// <summary>
        /// Gives access to the library helpers of BaseItemType for one item type name.
        /// </summary>
        private class LibraryItemType : BaseItemType
        {
            /// <summary>
            /// Taken from the outer LibraryName so that the inherited helpers create types and
            /// properties in the same library that Create later opens by name.
            /// </summary>
            public override string LibraryName { get; set; } = SignsItemTypeLibrary.LibraryName;
            public override string TypeName { get; set; }

            /// <summary>
            /// The cast picks the base constructor taking a DgnPlatformNET Element; no element is
            /// bound, because this helper only builds the library, types and properties.
            /// </summary>
            public LibraryItemType(string typeName) : base((Element)null)
            {
                TypeName = typeName;
            }

            public bool CreateLibrary()
            {
                return CreateNewLibrary();
            }

            public bool CreateType()
            {
                return CreateNewItemType();
            }

            public static CustomProperty CreateProperty(ItemTypeLibrary library, uint itemTypeId, string propertyName, string defaultValue)
            {
                return CreateNewItemTypePropertyDefinition(library, itemTypeId, propertyName, CustomProperty.TypeKind.String, defaultValue);
            }
        }

        /// <summary>
        /// Makes the library, each item type and each property when missing; what exists is kept.
        /// </summary>
        public static void Create()
        {
            if (!IsLibraryCreated())
            {
                // Only the library is made here, so the instance gets an empty type name.
                new LibraryItemType(string.Empty).CreateLibrary();
            }

            // Item types are made before properties because the property loop fetches each type by
            // name and would call GetPropertyByName on null for a type that does not exist.
            foreach (string typeName in ItemTypeProperties.Keys)
            {
                if (!IsItemTypeCreated(typeName))
                {
                    new LibraryItemType(typeName).CreateType();
                }
            }

            // The library is reopened after the earlier steps so that it includes the types just
            // made; the using block disposes it after the final write.
            using (ItemTypeLibrary library = ItemTypeLibrary.FindByName(LibraryName, ORDSignsApp.GetActiveDgnFile()))
            {
                foreach (var itemTypeProperties in ItemTypeProperties)
                {
                    ItemType itemType = library.GetItemTypeByName(itemTypeProperties.Key);
                    string[] names = itemTypeProperties.Value;
                    for (int i = 0; i < names.Length; i++)
                    {
                        // Existing properties keep their type, default and priority, so running
                        // Create on an up-to-date file adds nothing. A new UnitOfMeasure, on the
                        // panel and post types, defaults to EA; every other new property defaults
                        // to empty.
                        if (itemType.GetPropertyByName(names[i]) != null)
                        {
                            continue;
                        }
                        // The first name gets the highest priority and the last gets 0.
                        CustomProperty property = LibraryItemType.CreateProperty(library, itemType.Id, names[i], names[i] == "UnitOfMeasure" ? "EA" : string.Empty);
                        // When the helper returns null, no priority is set and the loop goes on.
                        if (property != null)
                        {
                            // For example, among the assembly's five names, Name gets 4 and
                            // Alignment 0. In the three connector names, AssemblyName gets 2 and
                            // TargetItemId 0.
                            property.Priority = names.Length - (i + 1);
                        }
                    }
                }
                // This one write commits every property added across all item types.
                library.Write();
            }
        }

        private static bool IsItemTypeCreated(string typeName)
        {
            ItemTypeLibrary library;
            // The library is opened per call and disposed by the using block below; Create calls
            // this once per item type, so the library is reopened each time.
            if (!ItemTypeUtility.TryGetItemTypeLibrary(LibraryName, out library))
            {
                return false;
            }
            using (library)
            {
                ItemType itemType;
                return ItemTypeUtility.TryGetItemType(library, typeName, out itemType);
            }
        }

        public static bool IsLibraryCreated()
        {
            // A using block on a null library skips Dispose, so the not-found case simply returns
            // false.
            using (ItemTypeLibrary library = ItemTypeLibrary.FindByName(LibraryName, ORDSignsApp.GetActiveDgnFile()))
            {
                return library != null;
            }
        }

        public static bool IsAssemblyElement(mstn.Element element)
        {
            // Each test builds the item-type wrapper for the element and relies only on its
            // IsValid; the interop and DgnPlatformNET overloads differ only in the element model
            // they take.
            return new AssemblyItemType(element).IsValid;
        }

        public static bool IsAssemblyElement(Element element)
        {
            return new AssemblyItemType(element).IsValid;
        }

        public static bool IsPostElement(mstn.Element element)
        {
            return new PostItemType(element).IsValid;
        }

        public static bool IsPostElement(Element element)
        {
            return new PostItemType(element).IsValid;
        }

        public static bool IsPanelElement(Element element)
        {
            return new PanelItemType(element).IsValid;
        }

        public static bool IsConnectorElement(Element element)
        {
            return new ConnectorItemType(element).IsValid;
        }

        public static bool IsLabelElement(Element element)
        {
            return new LabelItemType(element).IsValid;
        }

        public static bool IsShapeElement(Element element)
        {
            return new ShapeItemType(element).IsValid;
        }

        /// <summary>
        /// The cell must be in the model already; the assembly values come from
        /// PeltelinSigns.CurAssembly.
        /// </summary>
        public static void AttachAssemblyItemType(mstn.CellElement cell, string alignment)
        {
            new AssemblyItemType(cell).Attach(alignment);
        }

        /// <summary>
        /// The post values and the assembly name come from PeltelinSigns.CurAssembly.
        /// </summary>
        public static void AttachPostItemType(mstn.CellElement cell, string station, string alignment)
        {
            new PostItemType(cell).Attach(station, PeltelinSigns.CurAssembly.Name, alignment);
        }

        public static void AttachConnectorItemType(mstn.LineElement line, string assemblyName, string srcId, string tgtId)
        {
            // The assembly name and both ids are passed on as strings, in the order given.
            new ConnectorItemType(line).Attach(assemblyName, srcId, tgtId);
        }
    }
}
