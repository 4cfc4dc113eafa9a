using Bentley.DgnPlatformNET;

namespace BraviLia.VersionTools.TransitionPlans
{
    /// <summary>
    /// Moves a drawing from the AlignmentName property to the Alignment property that the assembly
    /// and post item types read; restoreToCurrentVersion moves it back.
    /// </summary>
    public class AN2APlan
    {
        private readonly bool restoreToCurrentVersion;

        public AN2APlan(bool restoreToCurrentVersion)
        {
            this.restoreToCurrentVersion = restoreToCurrentVersion;
        }

        /// <summary>
        /// Nothing changes when the library, the item type or the old property is missing.
        /// </summary>
        public void ExecutePlan()
        {
            string oldName = restoreToCurrentVersion ? "Alignment" : "AlignmentName";
            string newName = restoreToCurrentVersion ? "AlignmentName" : "Alignment";

            ItemTypeLibrary library;
            if (!ItemTypeUtility.TryGetItemTypeLibrary(SignsItemTypeLibrary.LibraryName, out library))
            {
                return;
            }
            using (library)
            {
                foreach (string typeName in new[] { AssemblyItemType.StaticTypeName, PostItemType.StaticTypeName })
                {
                    ItemType itemType;
                    CustomProperty property;
                    if (ItemTypeUtility.TryGetItemType(library, typeName, out itemType)
                        && ItemTypeUtility.TryGetItemTypeProperty(library, itemType, oldName, out property))
                    {
                        ORDSignsApp.Log($"AN2APlan - {typeName}: {oldName} -> {newName}");
                        ItemTypeUtility.TryChangePropertyName(library, itemType, property, newName);
                    }
                }
            }
        }
    }
}
