using System.Collections.Generic;
using System.Linq;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.DgnEC;
using Bentley.DgnPlatformNET.Elements;

namespace BraviLia
{
    /// <summary>
    /// Lookups in the item-type libraries of the active file; each Try method returns false and a
    /// null result when nothing matches.
    /// </summary>
    public static class ItemTypeUtility
    {
        /// <summary>
        /// The library found is open: the caller disposes it.
        /// </summary>
        public static bool TryGetItemTypeLibrary(string libraryName, out ItemTypeLibrary library)
        {
            library = ItemTypeLibrary.FindByName(libraryName, ORDSignsApp.GetActiveDgnFile());
            return library != null;
        }

        public static bool TryGetItemType(ItemTypeLibrary library, string itemTypeName, out ItemType itemType)
        {
            itemType = library?.GetItemTypeByName(itemTypeName);
            return itemType != null;
        }

        public static bool TryGetItemTypeProperty(ItemTypeLibrary library, ItemType itemType, string propertyName, out CustomProperty property)
        {
            property = itemType?.GetPropertyByName(propertyName);
            return property != null;
        }

        /// <summary>
        /// A property cannot be renamed in place, so the property of the new name (added when
        /// missing) takes the old one's type and default, each element's value moves to it, the old
        /// one is removed and the library is written.
        /// </summary>
        public static bool TryChangePropertyName(ItemTypeLibrary library, ItemType itemType, CustomProperty property, string newName)
        {
            CustomProperty newProperty = itemType.GetPropertyByName(newName) ?? itemType.AddProperty(newName);
            newProperty.Type = property.Type;
            newProperty.DefaultValue = property.DefaultValue;
            library.Write();
            foreach (Element element in GraphicElementsAndNestedCells())
            {
                IDgnECInstance item = new CustomItemHost(element, false).GetCustomItem(library.Name, itemType.Name);
                if (item != null)
                {
                    item.GetPropertyValue(newName).StringValue = item.GetPropertyValue(property.Name).StringValue;
                    item.WriteChanges();
                }
            }
            itemType.RemoveProperty(property);
            return library.Write();
        }

        /// <summary>
        /// The active model's graphic elements, each followed by the cells nested in it (the panels
        /// of an assembly cell).
        /// </summary>
        public static IEnumerable<Element> GraphicElementsAndNestedCells()
        {
            return ORDSignsApp.GetActiveDgnModel().GetGraphicElements().SelectMany(element => element.GetChildren().Prepend(element));
        }
    }
}
