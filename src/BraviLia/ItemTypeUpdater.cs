/*
 * Extends the SignITL item types for sign panels, posts and connectors in the active DGN file, and
 * then updates the sign elements that carry them. UpdatePanelAndPostAttributes drives the whole
 * run. It stops unless the library exists and holds SignPostIT. It then adds pay, unit and note
 * properties to the three item types and renumbers their priorities. Next it walks the graphic
 * elements and nested cells, filling the new values on posts and panels, and finally drops PayName
 * and PayItem from the post type. Each library step finds, edits and writes the library within its
 * own using block, and a failure on one element is logged without stopping the walk.
 */
using System;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.DgnEC;
using Bentley.DgnPlatformNET.Elements;
using Bentley.ECObjects.Instance;
using Bentley.GeometryNET;

namespace BraviLia
{
    /// <summary>
    /// Holds no state of its own: every method looks the library up again in the active file, so a
    /// second call to UpdatePanelAndPostAttributes reruns each step on whatever the file holds at
    /// that time.
    /// </summary>
    public class ItemTypeUpdater
    
    {
        public ItemTypeUpdater()
        {


        }

       

        /// <summary>
        /// Used by every library and custom item lookup in this class; UpdatePostPropertyNames
        /// finds its library through SignsItemTypeLibrary.LibraryName instead.
        /// </summary>
        private string LibraryName
        {
            get
            {
                return "SignITL";
            }
        }
        /// <summary>
        /// Runs the action only when the item type has a property of that name, so an absent or
        /// already renamed property is skipped without error.
        /// </summary>
        private void OnProperty(ItemType itemType, string propertyName, Action<CustomProperty> action)
        {
            var prop = itemType.GetPropertyByName(propertyName);
            if (null != prop)
            {
                action(prop);
            }
        }
        
        /// <summary>
        /// string.Equals is ordinal and case-sensitive, so a name that differs only in case does
        /// not match; the loop returns at the first hit.
        /// </summary>
        private bool IsItemTypeCreated(string name)
        {
            using (var lib = ItemTypeLibrary.FindByName(this.LibraryName, ORDSignsApp.GetActiveDgnFile()))
            {
                foreach (ItemType it in lib.ItemTypes)
                {
                    if (it.Name.Equals(name))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Creates the property as a String only when it is absent. An existing property keeps its
        /// type but still has its priority and default overwritten, so rerunning the update adds no
        /// duplicates.
        /// </summary>
        private void AddAttributeToItemType(ItemType itemtype, string name, int priority, string defaultValue = "")
        {
            var property = itemtype.GetPropertyByName(name);
            if (null == property)
            {
                property = itemtype.AddProperty(name);
                property.Type = CustomProperty.TypeKind.String;
            }
            property.Priority = priority;
            property.DefaultValue = defaultValue;
        }

        /// <summary>
        /// Numbers the panel properties from 16 down to 0: the five added ones take 16 to 12 and
        /// the twelve existing ones take 11 to 0, matching the order of OrderedPanelAttributeNames.
        /// A property the type lacks leaves a gap in that run.
        /// </summary>
        private void AppendNewAttributesToPanelItemType()
        {
            using (var lib = ItemTypeLibrary.FindByName(this.LibraryName, ORDSignsApp.GetActiveDgnFile()))
            {
                var item = lib.GetItemTypeByName("SignPanelIT");

                AddAttributeToItemType(item, "PayItemNumber", 16);
                AddAttributeToItemType(item, "PayItemDescription", 15);
                AddAttributeToItemType(item, "UnitOfMeasure", 14, "EA");
                AddAttributeToItemType(item, "DesignNotes", 13);
                AddAttributeToItemType(item, "ConstructionRemarks", 12);
                
                this.OnProperty(item, "AssemblyName", (prop) =>
                {
                    prop.Priority = 11;
                });
                this.OnProperty(item, "panelApplication", (prop) =>
                {
                    prop.Priority = 10;
                });
                this.OnProperty(item, "PanelClass", (prop) =>
                {
                    prop.Priority = 9;
                });
                this.OnProperty(item, "PanelName", (prop) =>
                {
                    prop.Priority = 8;
                });
                this.OnProperty(item, "PanelDescription", (prop) =>
                {
                    prop.Priority = 7;
                });
                this.OnProperty(item, "PanelSize", (prop) =>
                {
                    prop.Priority = 6;
                });
                this.OnProperty(item, "State", (prop) =>
                {
                    prop.Priority = 5;
                });
                this.OnProperty(item, "Front", (prop) =>
                {
                    prop.Priority = 4;
                });
                
                this.OnProperty(item, "Row", (prop) =>
                {
                    prop.Priority = 3;
                });
            
                this.OnProperty(item, "Column", (prop) =>
                {
                    prop.Priority = 2;
                });
                
                this.OnProperty(item, "PanelArea", (prop) =>
                {
                    prop.Priority = 1;
                });
                
                this.OnProperty(item, "Location", (prop) =>
                {
                    prop.Priority = 0;
                });
                
                // Saves the edits to the item type before the using block disposes the library.
                lib.Write();
            }

        }
        /// <summary>
        /// Same pattern for posts: the five added properties take 13 to 9 and the nine existing
        /// ones 8 to 0, fourteen in all.
        /// </summary>
        private void AppendNewAttributesToPostItemType()
        {
            using (var lib = ItemTypeLibrary.FindByName(this.LibraryName, ORDSignsApp.GetActiveDgnFile()))
            {
                var item = lib.GetItemTypeByName("SignPostIT");

                AddAttributeToItemType(item, "PayItemNumber", 13);
                AddAttributeToItemType(item, "PayItemDescription", 12);
                AddAttributeToItemType(item, "UnitOfMeasure", 11, "EA");
                AddAttributeToItemType(item, "DesignNotes", 10);
                AddAttributeToItemType(item, "ConstructionRemarks", 9);
                this.OnProperty(item, "AssemblyName", (prop) =>
                {
                    prop.Priority = 8;
                });
                this.OnProperty(item, "Installation", (prop) =>
                {
                    prop.Priority = 7;
                });

                this.OnProperty(item, "Mounting", (prop) =>
                {
                    prop.Priority = 6;
                });

                this.OnProperty(item, "State", (prop) =>
                {
                    prop.Priority = 5;
                });

                this.OnProperty(item, "SignType", (prop) =>
                {
                    prop.Priority = 4;
                });

                this.OnProperty(item, "Option", (prop) =>
                {
                    prop.Priority = 3;
                });

                this.OnProperty(item, "BlockName", (prop) =>
                {
                    prop.Priority = 2;
                });

                this.OnProperty(item, "Station", (prop) =>
                {
                    prop.Priority = 1;
                });

                this.OnProperty(item, "Alignment", (prop) =>
                {
                    prop.Priority = 0;
                });

                lib.Write();
            }

        }
        /// <summary>
        /// Connectors get two ID properties at 1 and 0, and AssemblyName is moved above them to 2.
        /// </summary>
        private void AppendNewAttributesToConnectorItemType()
        {
            using (var lib = ItemTypeLibrary.FindByName(this.LibraryName, ORDSignsApp.GetActiveDgnFile()))
            {
                var item = lib.GetItemTypeByName("SignConnectorIT");

                AddAttributeToItemType(item, "SourceItemId", 1);
                AddAttributeToItemType(item, "TargetItemId", 0);

                this.OnProperty(item, "AssemblyName", (prop) =>
                {
                    prop.Priority = 2;
                });

                lib.Write();
            }

        }
        /// <summary>
        /// Does nothing when the property is absent, as happens once the rename step or an earlier
        /// run has already changed it.
        /// </summary>
        private void RemoveProperty(ItemType itemType, string name)
        {
            var prop = itemType.GetPropertyByName(name);
            if (null != prop)
                itemType.RemoveProperty(prop);
        }
        /// <summary>
        /// Only the post type loses these two properties; the panel type's PayItem is left in
        /// place.
        /// </summary>
        private void RemoveOldAttributesFromPostItemType()
        {
            using (var lib = ItemTypeLibrary.FindByName(this.LibraryName, ORDSignsApp.GetActiveDgnFile()))
            {
                var item = lib.GetItemTypeByName("SignPostIT");


                RemoveProperty(item, "PayName");
                RemoveProperty(item, "PayItem");
                lib.Write();
            }
        }
      
     


        /// <summary>
        /// Listed from highest to lowest priority; the panel pass derives each name's number from
        /// its position here.
        /// </summary>
        private static readonly string[] OrderedPanelAttributeNames = new string[]
        {
            "PayItemNumber",
            "PayItemDescription",
            "UnitOfMeasure",
            "DesignNotes",
            "ConstructionRemarks",
            "AssemblyName",
            "panelApplication",
            "PanelClass",
            "PanelName",
            "PanelDescription",
            "PanelSize",
            "State",
            "Front",
            "Row",
            "Column",
            "PanelArea",
            "Location"
        };
        /// <summary>
        /// The order here, not the item type's priorities, decides the number each name receives on
        /// a post instance.
        /// </summary>
        private static readonly string[] OrderedPostAttributeNames = new string[]
        {
            "ConstructionRemarks",
            "DesignNotes",
            "PayItemNumber",
            "PayItemDescription",
            "UnitOfMeasure",
            "AssemblyName",
            "Installation",
            "Mounting",
            "State",
            "SignType",
            "Option",
            "BlockName",
            "Station",
            "Alignment"
        };

        /// <summary>
        /// Passes the number to SetArrayIndex on the property value and writes the instance at
        /// once; names the instance lacks are skipped.
        /// </summary>
        private void SetAttributePriority(IDgnECInstance appliedItem, string name, int priority)
        {
            var p = appliedItem.GetPropertyValue(name);
            if (null != p)
            {
                p.SetArrayIndex(priority);
                appliedItem.WriteChanges();
            }
        }
        /// <summary>
        /// Writes the instance after each single value, so a later failure leaves the earlier
        /// values saved. Called without a value, it stores an empty string.
        /// </summary>
        private void SetAttributeValue(IDgnECInstance appliedItem, string name, string value = "")
        {
            var p = appliedItem.GetPropertyValue(name);
            if (null != p)
            {
                 p.StringValue = value;
                appliedItem.WriteChanges();
            }
        }

        /// <summary>
        /// Removes one value from the instance and writes it; a name the instance lacks is ignored.
        /// </summary>
        private void RemoveAttribute(IDgnECInstance appliedItem, string name)
        {
            var p = appliedItem.GetPropertyValue(name);
            if (null != p)
            {
                appliedItem.RemoveValue(p);
                appliedItem.WriteChanges();
            }
        }

        private void AttachNewAttributesToPanelElement(Element element)
        {
            try
            {
                var host = new CustomItemHost(element, false);

                var custItem = host.GetCustomItem(this.LibraryName, "SignPanelIT");
                if (null != custItem)
                {
                    // The old PayItem value seeds both the new number and description fields. A
                    // panel with no old PayItem keeps the pay item it was placed with.
                    var payProp = custItem.GetPropertyValue("PayItem");
                    string pay = String.Empty;
                    if (null != payProp)
                        pay = payProp.StringValue;
                    
                    if (0 < pay.Length)
                    {
                        SetAttributeValue(custItem, "PayItemNumber",pay);
                        SetAttributeValue(custItem, "PayItemDescription", pay);
                    }
                    // UnitOfMeasure is reset to EA and both note fields are cleared on every run,
                    // whatever they held before.
                    SetAttributeValue(custItem, "UnitOfMeasure", "EA");
                    SetAttributeValue(custItem, "DesignNotes");
                    SetAttributeValue(custItem, "ConstructionRemarks");
                    

                    
                    for (int i = 0; i < OrderedPanelAttributeNames.Length; i++)
                    {   
                        // Position maps to a falling number: with 17 names, i = 0 (PayItemNumber)
                        // gives 17 - 1 = 16, and i = 16 (Location) gives 0.
                        int priority = OrderedPanelAttributeNames.Length - (i+1);
                        SetAttributePriority(custItem, OrderedPanelAttributeNames[i], priority);
                    }
                }
            }
            catch (Exception e)
            {
                // The exception is logged and swallowed, so AttachNewAttributesToElements moves on
                // to the next element.
                ORDSignsApp.LogEx(e);
               
            }


        }
        private void AttachNewAttributesToPostElement(Element element)
        {
            try
            {
                var host = new CustomItemHost(element, false);

                var custItem = host.GetCustomItem(this.LibraryName, "SignPostIT");

                if (null != custItem)
                {
                    // Posts get no pay values copied; only the notes are cleared and the unit is
                    // set to EA.
                    SetAttributeValue(custItem, "ConstructionRemarks");
                    SetAttributeValue(custItem, "DesignNotes");
                    SetAttributeValue(custItem, "UnitOfMeasure", "EA");


                    for (int i = 0; i < OrderedPostAttributeNames.Length; i++)
                    {
                        // With 14 names, ConstructionRemarks at i = 0 gets 13 and Alignment at i =
                        // 13 gets 0.
                        int priority = OrderedPostAttributeNames.Length - (i + 1);
                        SetAttributePriority(custItem, OrderedPostAttributeNames[i], priority);
                    }
                }
            }
            catch (Exception e)
            {
                ORDSignsApp.LogEx(e);

            }




        }

        /// <summary>
        /// Renames PayName to PayItemNumber and PayItem to PayItemDescription on the post type. It
        /// returns quietly when the library or the type cannot be found, and skips a property that
        /// is already gone.
        /// </summary>
        private void UpdatePostPropertyNames()
        {
            ItemTypeLibrary lib;
            if (!ItemTypeUtility.TryGetItemTypeLibrary(SignsItemTypeLibrary.LibraryName, out lib))
                return;
            ItemType item;
            if (ItemTypeUtility.TryGetItemType(lib, "SignPostIT", out item))
            {
                CustomProperty payNameProperty;
                if (ItemTypeUtility.TryGetItemTypeProperty(lib, item, "PayName", out payNameProperty))
                {
                    ItemTypeUtility.TryChangePropertyName(lib, item, payNameProperty, "PayItemNumber");
                }
                CustomProperty payItemProperty;
                if (ItemTypeUtility.TryGetItemTypeProperty(lib, item, "PayItem", out payItemProperty))
                {
                    ItemTypeUtility.TryChangePropertyName(lib, item, payItemProperty, "PayItemDescription");
                }
            }
                
        }

        /// <summary>
        /// Each element is tried as a post first and as a panel only when it is not a valid post,
        /// so no element is handled twice.
        /// </summary>
        private void AttachNewAttributesToElements()
        {
            // Panels are cells nested in their assembly cell.
            var graphics = ItemTypeUtility.GraphicElementsAndNestedCells();
            
            // The rename runs once, before any element is visited.
            this.UpdatePostPropertyNames();
            
            foreach (var element in graphics)
            {
                var postItem = new PostItemType(element);
                if (postItem.IsValid)
                {
                    this.AttachNewAttributesToPostElement(element);
                }
                else
                {
                    var panelItem = new PanelItemType(element);
                    if (panelItem.IsValid)
                    {
                        this.AttachNewAttributesToPanelElement(element);
                    }
                }
            }
        }
        /// <summary>
        /// Returns without changes when the library is absent or lacks SignPostIT. Otherwise the
        /// item types are extended first, so the element pass can find the new properties to fill.
        /// </summary>
        public void UpdatePanelAndPostAttributes()
        {
            if (!SignsItemTypeLibrary.IsLibraryCreated())
                return;

            if (this.IsItemTypeCreated("SignPostIT") == false)
                return;

            this.AppendNewAttributesToPanelItemType();
            this.AppendNewAttributesToPostItemType();
            this.AppendNewAttributesToConnectorItemType();
            
            // The post's old pay properties are renamed before what is left of them is removed.
            this.AttachNewAttributesToElements();
            this.RemoveOldAttributesFromPostItemType();
        }
    }
}
