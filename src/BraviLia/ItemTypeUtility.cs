using Bentley.DgnPlatformNET;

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
        /// A property cannot be renamed in place, so a property of the new name is added with the
        /// old one's type and default, the old one is removed and the library is written. Nothing
        /// changes when the new name is already taken.
        /// </summary>
        public static bool TryChangePropertyName(ItemTypeLibrary library, ItemType itemType, CustomProperty property, string newName)
        {
            if (itemType.GetPropertyByName(newName) != null)
            {
                return false;
            }

            CustomProperty newProperty = itemType.AddProperty(newName);
            if (newProperty == null)
            {
                return false;
            }
            newProperty.Type = property.Type;
            newProperty.DefaultValue = property.DefaultValue;
            itemType.RemoveProperty(property);
            return library.Write();
        }
    }
}
