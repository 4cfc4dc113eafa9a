/*
 * Binds a DGN element to one custom item-type instance, found by LibraryName and TypeName. Both
 * constructors resolve the element and look up an instance already applied to it; IsValid reports
 * whether one was found. Attach applies a fresh instance from the matching item type in the active
 * file's library. The property accessors read and write string values on that instance, and each
 * set is persisted at once. Protected helpers create libraries, item types and property
 * definitions in the active file, and may replace the stored names with the names the library
 * returns.
 */
using System;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.DgnEC;
using Bentley.DgnPlatformNET.Elements;

namespace BraviLia
{
    public abstract class BaseItemType
    {
        public abstract string LibraryName { get; set; }
        public abstract string TypeName { get; set; }

        public bool IsValid { get => AppliedItem != null; }
        public Element Element { get => element; }
        private IDgnECInstance AppliedItem { get; set; }

        protected Element element;

        public BaseItemType(Bentley.Interop.MicroStationDGN.Element e)
        {
            // The interop element's 64-bit ID is turned into an ElementId so the matching
            // DgnPlatformNET element can be fetched.
            long id = e.ID64;
            ElementId eId = new ElementId(ref id);
            element = ElementUtility.FindElementById((long)eId);

            AppliedItem = GetAppliedItem();
        }

        public BaseItemType(Element element)
        {
            this.element = element;
            AppliedItem = GetAppliedItem();
        }

        public void Attach()
        {
            AppliedItem = CreateAppliedItem();
        }

        /// <summary>
        /// Does a linear search of the library's item types for an exact TypeName match. It returns
        /// null when no type matches.
        /// </summary>
        protected ItemType GetItemType()
        {
            ItemType itemType = null;

            foreach (ItemType curItemType in GetItemTypeLibraryByName().ItemTypes)
            {
                if (curItemType.Name == TypeName)
                {
                    itemType = curItemType;
                    break;
                }
            }

            return itemType;
        }

        protected IDgnECInstance CreateAppliedItem()
        {
            ItemType itemType = GetItemType();

            CustomItemHost customHost = new CustomItemHost(element, false);
            return customHost.ApplyCustomItem(itemType);
        }

        /// <summary>
        /// Any exception while reading yields null, which leaves IsValid false instead of failing
        /// construction.
        /// </summary>
        protected IDgnECInstance GetAppliedItem()
        {
            try
            {
                CustomItemHost customHost = new CustomItemHost(element, false);
                return customHost.GetCustomItem(LibraryName, TypeName);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private ItemTypeLibrary GetItemTypeLibraryByName()
        {
            return ItemTypeLibrary.FindByName(LibraryName, ORDSignsApp.GetActiveDgnFile());
        }

        protected bool CreateNewLibrary()
        {
            using (ItemTypeLibrary library = ItemTypeLibrary.Create(LibraryName, ORDSignsApp.GetActiveDgnFile()))
            {
                if (library == null)
                    return false;
                // The stored name is replaced by the name the created library reports, so later
                // lookups use that name.
                LibraryName = library.Name;
                return library.Write();
            }
        }

        protected bool CreateNewItemType()
        {
            using (ItemTypeLibrary library = ItemTypeLibrary.FindByName(LibraryName, ORDSignsApp.GetActiveDgnFile()))
            {
                // When the library is not found, nothing is added and the method returns false.
                var newItemType = library?.AddItemType(TypeName);
                if (newItemType != null)
                    TypeName = newItemType.Name;
                return library != null && library.Write();
            }
        }
        /// <summary>
        /// Adds a single-valued property with the given type and default to the item type. It
        /// returns null when the library or item type is missing, or when the write fails.
        /// </summary>
        protected static CustomProperty CreateNewItemTypePropertyDefinition(ItemTypeLibrary library, uint itemTypeId,
            string propertyName, CustomProperty.TypeKind type, object value)
        {
            var itemType = library?.GetItemTypeById(itemTypeId);
            if (itemType != null)
            {
                CustomProperty newProp = itemType.AddProperty(propertyName);
                if (newProp != null)
                {
                    newProp.Type = type;
                    newProp.DefaultValue = value;
                    newProp.IsArray = false;
                }

                if (library.Write())
                    return newProp;
            }
            return null;
        }

        /// <summary>
        /// AppliedItem must be non-null. Names that the instance lacks are ignored, and every
        /// successful set calls WriteChanges on its own.
        /// </summary>
        protected void SetPropertyValue(string name, string value)
        {
            Bentley.ECObjects.Instance.IECPropertyValue ecValue = AppliedItem.GetPropertyValue(name);
            if (ecValue != null)
            {
                ecValue.StringValue = value;
                AppliedItem.WriteChanges();
            }
        }

        /// <summary>
        /// AppliedItem must be non-null. A property that is not found reads as an empty string, not
        /// null.
        /// </summary>
        protected string GetPropertyValue(string name)
        {
            string returnValue = string.Empty;
            Bentley.ECObjects.Instance.IECPropertyValue ecValue = AppliedItem.FindPropertyValue(name, false, false, false);
            if (ecValue != null)
                returnValue = ecValue.StringValue;
            return returnValue;
        }

        protected void LogPropertyNames(IDgnECInstance ecInstance)
        {
            // Each property's access string is logged with a running index starting at 0.
            var values = ecInstance.GetEnumerator(true, true);
            int index = 0;
            while (values.MoveNext())
            {
                ORDSignsApp.Log($"property[{index}] = {values.Current.AccessString}");
                index++;
            }
        }

    }
}
