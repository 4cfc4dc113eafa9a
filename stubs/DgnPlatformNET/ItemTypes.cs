// Stand-in for the CAD host's API (Bentley.DgnPlatformNET item types, Bentley.DgnPlatformNET.DgnEC and
// Bentley.ECObjects.Instance), written from the add-in's calls: item-type libraries stored by name in
// the design file, and custom items on elements whose string values are kept in the element's data.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Bentley.DgnPlatformNET.DgnEC;
using Bentley.DgnPlatformNET.Elements;
using Bentley.ECObjects.Instance;
using Bentley.StandIn;

namespace Bentley.ECObjects.Instance
{
    public interface IECPropertyValue
    {
        string StringValue { get; set; }
        string AccessString { get; }
        void SetArrayIndex(int index);
    }

    public interface IECValueContainer
    {
        /// <summary>The value of a property of the instance's item type; null when there is none.</summary>
        IECPropertyValue GetPropertyValue(string accessString);
        IECPropertyValue FindPropertyValue(string accessString, bool includeDefaults, bool includeNulls, bool includeStructs);
    }

    public interface IECInstance : IECValueContainer
    {
        IEnumerator<IECPropertyValue> GetEnumerator(bool includeNulls, bool includeStructs);
        void RemoveValue(IECPropertyValue value);
    }
}

namespace Bentley.DgnPlatformNET.DgnEC
{
    public interface IDgnECInstance : IECInstance
    {
        void WriteChanges();
    }
}

namespace Bentley.DgnPlatformNET
{
    /// <summary>An item-type library of a design file. Edits are made on a copy and stored by Write().</summary>
    public class ItemTypeLibrary : IDisposable
    {
        private readonly DesignFileData file;
        private ItemTypeLibraryData stored;
        private readonly ItemTypeLibraryData working;

        private ItemTypeLibrary(DesignFileData file, ItemTypeLibraryData stored, ItemTypeLibraryData working)
        {
            this.file = file;
            this.stored = stored;
            this.working = working;
        }

        public static ItemTypeLibrary FindByName(string name, DgnFile dgnFile)
        {
            DesignFileData file = dgnFile.StandInFile;
            ItemTypeLibraryData data = file.ItemTypeLibraries.FirstOrDefault(l => l.Name == name);
            return data == null ? null : new ItemTypeLibrary(file, data, data.Copy());
        }

        /// <summary>A new library, not in the file until Write(); a name already taken gets a number.</summary>
        public static ItemTypeLibrary Create(string name, DgnFile dgnFile)
        {
            DesignFileData file = dgnFile.StandInFile;
            string freeName = name;
            for (int n = 1; file.ItemTypeLibraries.Any(l => l.Name == freeName); n++)
                freeName = name + n;
            return new ItemTypeLibrary(file, null, new ItemTypeLibraryData { Name = freeName });
        }

        public string Name => working.Name;

        public IEnumerable<ItemType> ItemTypes => working.ItemTypes.Select(t => new ItemType(this, t)).ToList();

        public bool Write()
        {
            ItemTypeLibraryData copy = working.Copy();
            int index = stored == null ? -1 : file.ItemTypeLibraries.IndexOf(stored);
            if (index < 0)
                index = file.ItemTypeLibraries.FindIndex(l => l.Name == working.Name);
            if (index < 0)
                file.ItemTypeLibraries.Add(copy);
            else
                file.ItemTypeLibraries[index] = copy;
            stored = copy;
            // Always true in this stub, which has no way to fail, whereas the host's Write reports
            // whether the library could be stored in the file.
            return true;
        }

        /// <summary>Null when the library has an item type of that name.</summary>
        public ItemType AddItemType(string name)
        {
            if (working.ItemTypes.Any(t => t.Name == name))
                return null;
            var itemType = new ItemTypeData { Id = working.NextItemTypeId++, Name = name };
            working.ItemTypes.Add(itemType);
            return new ItemType(this, itemType);
        }

        public ItemType GetItemTypeById(uint id)
        {
            ItemTypeData itemType = working.ItemTypes.FirstOrDefault(t => t.Id == id);
            return itemType == null ? null : new ItemType(this, itemType);
        }

        public ItemType GetItemTypeByName(string name)
        {
            ItemTypeData itemType = working.ItemTypes.FirstOrDefault(t => t.Name == name);
            return itemType == null ? null : new ItemType(this, itemType);
        }

        public void Dispose()
        {
        }
    }

    public class ItemType
    {
        private readonly ItemTypeData data;

        internal ItemType(ItemTypeLibrary library, ItemTypeData data)
        {
            LibraryName = library.Name;
            this.data = data;
        }

        internal string LibraryName { get; }

        internal ItemTypeData StandInData => data;

        public string Name => data.Name;

        public uint Id => data.Id;

        /// <summary>Null when the item type has a property of that name.</summary>
        public CustomProperty AddProperty(string name)
        {
            if (data.Properties.Any(p => p.Name == name))
                return null;
            var property = new PropertyData { Name = name };
            data.Properties.Add(property);
            return new CustomProperty(property);
        }

        public CustomProperty GetPropertyByName(string name)
        {
            PropertyData property = data.Properties.FirstOrDefault(p => p.Name == name);
            return property == null ? null : new CustomProperty(property);
        }

        public bool RemoveProperty(CustomProperty property)
        {
            return data.Properties.Remove(property.StandInData);
        }
    }

    public class CustomProperty
    {
        /// <summary>
        /// Only String is defined in this stub; the host's enum also has kinds for numbers,
        /// booleans, dates and points.
        /// </summary>
        public enum TypeKind
        {
            String,
        }

        private readonly PropertyData data;

        internal CustomProperty(PropertyData data)
        {
            this.data = data;
        }

        internal PropertyData StandInData => data;

        public string Name => data.Name;

        public TypeKind Type
        {
            get => (TypeKind)data.TypeKind;
            set => data.TypeKind = (int)value;
        }

        public object DefaultValue
        {
            get => data.DefaultValue;
            set => data.DefaultValue = value;
        }

        public bool IsArray
        {
            get => data.IsArray;
            set => data.IsArray = value;
        }

        public int Priority
        {
            get => data.Priority;
            set => data.Priority = value;
        }
    }

    /// <summary>The custom items (applied item types) of an element.</summary>
    public class CustomItemHost
    {
        private readonly Element element;

        public CustomItemHost(Element element, bool scheduleChanges)
        {
            this.element = element;
        }

        /// <summary>Null when the item type is not applied to the element.</summary>
        public IDgnECInstance GetCustomItem(string libraryName, string itemTypeName)
        {
            if (element.StandInData.FindItem(libraryName, itemTypeName) == null)
                return null;
            return new CustomItemInstance(element, libraryName, itemTypeName);
        }

        /// <summary>Applies the item type with each property's default value; an item type already
        /// applied keeps its values.</summary>
        public IDgnECInstance ApplyCustomItem(ItemType itemType)
        {
            ElementData data = element.StandInData;
            if (data.FindItem(itemType.LibraryName, itemType.Name) == null)
            {
                var item = new CustomItemData { Library = itemType.LibraryName, ItemType = itemType.Name };
                foreach (PropertyData property in itemType.StandInData.Properties)
                    item.Values[property.Name] = CustomItemInstance.AsString(property.DefaultValue);
                data.Items.Add(item);
            }
            return new CustomItemInstance(element, itemType.LibraryName, itemType.Name);
        }
    }

    /// <summary>An applied item type: values are written into the element's CustomItemData as they are
    /// set, so WriteChanges has them stored already.</summary>
    internal class CustomItemInstance : IDgnECInstance
    {
        private readonly Element element;
        private readonly string library;
        private readonly string itemType;

        internal CustomItemInstance(Element element, string library, string itemType)
        {
            this.element = element;
            this.library = library;
            this.itemType = itemType;
        }

        internal static string AsString(object value) => Convert.ToString(value, CultureInfo.InvariantCulture);

        internal CustomItemData Item => element.StandInData.FindItem(library, itemType);

        /// <summary>The item type's properties in the element's design file; null when the library or
        /// item type is not there.</summary>
        private List<PropertyData> Definitions()
        {
            DesignFileData file = element.Model.File ?? Host.File;
            return file.ItemTypeLibraries.FirstOrDefault(l => l.Name == library)?.ItemTypes.FirstOrDefault(t => t.Name == itemType)?.Properties;
        }

        public IECPropertyValue GetPropertyValue(string accessString)
        {
            List<PropertyData> definitions = Definitions();
            if (definitions == null)
            {
                CustomItemData item = Item;
                return item != null && item.Values.ContainsKey(accessString) ? new PropertyValue(this, accessString, null) : null;
            }
            PropertyData property = definitions.FirstOrDefault(p => p.Name == accessString);
            return property == null ? null : new PropertyValue(this, accessString, property);
        }

        /// <summary>
        /// The three flags are ignored in this stub, so it gives the same as GetPropertyValue; in
        /// the host they decide whether default, null and struct values are found.
        /// </summary>
        public IECPropertyValue FindPropertyValue(string accessString, bool includeDefaults, bool includeNulls, bool includeStructs)
        {
            return GetPropertyValue(accessString);
        }

        /// <summary>
        /// includeNulls and includeStructs are ignored here, so every defined property is listed
        /// whether or not it holds a value; in the host they filter out null and struct values.
        /// </summary>
        public IEnumerator<IECPropertyValue> GetEnumerator(bool includeNulls, bool includeStructs)
        {
            List<PropertyData> definitions = Definitions();
            IEnumerable<string> names = definitions != null ? definitions.Select(p => p.Name) : (Item?.Values.Keys ?? Enumerable.Empty<string>());
            return names.Select(n => GetPropertyValue(n)).ToList().GetEnumerator();
        }

        public void RemoveValue(IECPropertyValue value)
        {
            Item?.Values.Remove(value.AccessString);
        }

        public void WriteChanges()
        {
        }

        private class PropertyValue : IECPropertyValue
        {
            private readonly CustomItemInstance instance;
            private readonly PropertyData property;

            internal PropertyValue(CustomItemInstance instance, string accessString, PropertyData property)
            {
                this.instance = instance;
                AccessString = accessString;
                this.property = property;
            }

            public string AccessString { get; }

            internal int ArrayIndex { get; private set; }

            /// <summary>The stored value; a property without one reads as its default value.</summary>
            public string StringValue
            {
                get
                {
                    string value;
                    CustomItemData item = instance.Item;
                    if (item != null && item.Values.TryGetValue(AccessString, out value))
                        return value;
                    return AsString(property?.DefaultValue);
                }
                set
                {
                    instance.Item.Values[AccessString] = value;
                }
            }

            /// <summary>
            /// The index is kept, but StringValue never reads it, so every index reads and writes
            /// the same single value; in the host it selects which array element the value refers
            /// to.
            /// </summary>
            public void SetArrayIndex(int index)
            {
                ArrayIndex = index;
            }
        }
    }
}
