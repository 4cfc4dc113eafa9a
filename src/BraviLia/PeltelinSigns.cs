/*
 * Builds and maintains an in-memory list of sign assemblies from item-typed elements in the active
 * MicroStation model, and finds, deletes, highlights, re-aligns and lays out those elements.
 * ImportFromDrawing rebuilds the static Assemblies collection in four steps: each assembly cell
 * becomes a SignAssembly, its panels come from the cell's children, its post is found by assembly
 * name, and posts with no matching assembly become "Post Only" entries; SortAssemblies then
 * reorders the result. The search helpers scan the model's graphic elements for assembly, post,
 * panel, label, shape and connector item types, mostly matching names by substring, and a few also
 * look in attached models. UpdateSignAssemblyLayout computes each panel's placement point from its
 * cell range through static layout fields that the spacing and point-builder methods share, so its
 * steps must run in the order it calls them. State lives in static members, and changes reach
 * bound UI through StaticPropertyChanged.
 */
using Bentley.MstnPlatformNET.InteropServices;
using Dralelin.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Interop;
using System.Xml.Serialization;
using SignsCommon;
using ustation = Bentley.Interop.MicroStationDGN;
using BCOM = Bentley.Interop.MicroStationDGN;
using Application = Bentley.Interop.MicroStationDGN.Application;
using Point3d = Bentley.Interop.MicroStationDGN.Point3d;

namespace BraviLia
{
    /// <summary>
    /// Only the constructor and the PropertyChanged event belong to instances; every other member
    /// is static, so all instances share one Assemblies list, one current assembly and panel, and
    /// one set of layout fields.
    /// </summary>
    class PeltelinSigns : INotifyPropertyChanged
    {
        #region Events

        /// <summary>
        /// Raised by NotifyPropertyChanged for instance members; the static properties below
        /// announce changes through StaticPropertyChanged instead.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        
        /// <summary>
        /// CallerMemberName fills propertyName with the calling member's name, so a property setter
        /// can call this with no argument; the null-conditional call does nothing when nobody is
        /// subscribed.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// StaticPropertyChanged is used to notify the UI thread that a value
        /// has been changed or altered..
        /// </summary>
        public static event EventHandler<PropertyChangedEventArgs> StaticPropertyChanged =
            (a, b) => { };

        /// <summary>
        /// The event is invoked without a null check, which works because StaticPropertyChanged
        /// starts with an empty handler. The sender is null because the properties are static, and
        /// WPF binding listens for a static event with this name and signature to refresh bindings
        /// to static properties.
        /// </summary>
        public static void NotifyStaticPropertyChanged([CallerMemberName] string propertyName = "")
        {
            StaticPropertyChanged(null, new PropertyChangedEventArgs(propertyName));
        }

        #endregion Events

        public static string PanelLabelName { get; set; }
        public static string PanelLabelSize { get; set; }
        public static string PanelLabelState { get; set; }
        public static long PanelLabelId { get; set; }
        public static string PostLabelPayItem { get; set; }
        public static string PostLabelStation { get; set; }
        public static string PostLabelState { get; set; }
        public static long PostLabelId { get; set; }
        #region Propeties
        /// <summary>
        /// Backing fields for the notifying static properties further down; assigning them
        /// directly, as SetCurAssembly does, raises no change notification.
        /// </summary>
        private static string mode;
        private static System.Collections.ObjectModel.ObservableCollection<string> panelonlypayitems;
        /// <summary>
        /// Stays null until the instance constructor or the Assemblies setter assigns a collection,
        /// so every method that touches Assemblies needs one of those to have run first.
        /// </summary>
        private static System.Collections.ObjectModel.ObservableCollection<SignAssembly> assemblies;
        private static SignAssembly curAssembly;
        private static SignPanel curPanel;
        #endregion
        /// <summary>
        /// Rebuilds Assemblies from scratch in a fixed order: clear, import each assembly cell,
        /// label structures, add post-only assemblies, sort.
        /// </summary>
        internal static void ImportFromDrawing()
        {
            // Resets the timing state and routes its output to ORDSignsApp.Log before timing
            // starts; StopTiming and Report after the using block close that timing and write it
            // out.
            TimerManager.Reset();
            TimerManager.WriteLine += ORDSignsApp.Log;
            TimerManager.Description = "PeltelinSigns.ImportFromDrawing";
            TimerManager.StartTiming();
            using (TimerManager.CreateTimer("PeltelinSigns.ImportFromDrawing"))
            {
                try
                {
                    // Clearing first and replacing CurAssembly and CurPanel with empty objects
                    // means nothing from an earlier import or selection carries into the new list.
                    Assemblies.Clear();
                    CurAssembly = new SignAssembly();
                    CurPanel = new SignPanel();
                    // ImportAssembly creates nothing for an assembly cell that has no child
                    // elements, so such cells add no entry here.
                    foreach (Bentley.DgnPlatformNET.Elements.Element assemblyElement in GetAssemblyElementsDrawing())
                    {
                        ImportAssembly(assemblyElement);
                    }
                    // Runs before post-only assemblies are added, so those keep their "Post Only"
                    // label; SetStructure chooses only among the three panel labels and would
                    // otherwise replace it.
                    SetStructure();
                    // Each post whose AssemblyName matches no entry so far becomes a post-only
                    // assembly. The Any check also sees entries added in earlier iterations, so
                    // when two posts share an assembly name only the first is imported. Example:
                    // posts for SGN-001 and SGN-005 with only SGN-001 present as a cell add one
                    // new entry, SGN-005.
                    foreach (PostItemType postItemType in ElementUtility.FindPostItemTypesFromActiveDgnModel())
                    {
                        if (!Assemblies.Any(a => a.Name == postItemType.AssemblyName))
                        {
                            ImportAssembly(postItemType);
                        }
                    }
                    SortAssemblies();
                }
                catch (Exception ex)
                {
                    // A failure ends the import with whatever assemblies were built up to that
                    // point; it is logged and not rethrown, and timing still stops and reports.
                    ORDSignsApp.LogEx(ex);
                }
            }
            TimerManager.StopTiming();
            TimerManager.Report();
        }

        #region Create Assembly methods

        /// <summary>
        /// Fills or refreshes the SignAssembly named by the assembly cell: an existing entry with
        /// that name is reused after its panels and post are emptied, otherwise a new one is added.
        /// Then the post found by name is copied in and one panel is built for each child id.
        /// </summary>
        private static void CreateAssembly(List<long> panelIds, Bentley.DgnPlatformNET.Elements.Element assemblyElement)
        {
            using (TimerManager.CreateTimer("PeltelinSigns.CreateAssembly"))
            {
                try
                {
                    #region Update Assemblies
                    string assemblyName = new AssemblyItemType(assemblyElement).Name;
                    SignAssembly assembly;
                    // Reusing the existing entry keeps the same object in Assemblies, so
                    // re-importing a cell refreshes it instead of adding a second entry with the
                    // same name.
                    if (Assemblies.Any(a => a.Name == assemblyName))
                    {
                        assembly = Assemblies.First(a => a.Name == assemblyName);
                        assembly.Panels.Clear();
                        assembly.Post = new SignPost();
                    }
                    else
                    {
                        assembly = new SignAssembly
                        {
                            Name = assemblyName
                        };
                        Assemblies.Add(assembly);
                    }
                    assembly.DisplayName = new AssemblyItemType(assemblyElement).DisplayName;
                    #endregion

                    #region Set AssemblyPost and Post
                    // SetPostCombined leaves signPost null when no valid post is found; the
                    // assembly then keeps its empty SignPost and Combined is not touched.
                    SignPost signPost = null;
                    SetPostCombined(ref signPost, assemblyName);
                    if (signPost != null)
                    {
                        // Fields are copied onto the assembly's own SignPost instead of replacing
                        // it, so the object that assembly.Post refers to stays the same.
                        assembly.Post.PayItem = signPost.PayItem;
                        assembly.Post.AssemblyName = signPost.AssemblyName;
                        assembly.Post.Installation = signPost.Installation;
                        assembly.Post.Mounting = signPost.Mounting;
                        assembly.Post.State = signPost.State;
                        assembly.Post.SignType = signPost.SignType;
                        assembly.Post.Option = signPost.Option;
                        assembly.Post.BlockName = signPost.BlockName;
                        // Combined when the assembly cell carries the post item itself.
                        assembly.Combined = SignsItemTypeLibrary.IsPostElement(assemblyElement);
                    }
                    #endregion

                    #region Update Assembly's Panels

                    // Each child id passes through UpdateAssembly, which appends one panel and may
                    // rename the assembly to that panel's AssemblyName.
                    foreach (long panelId in panelIds)
                    {
                        UpdateAssembly(ref assembly, panelId);
                    }
                    #endregion
                    // Sorting here assigns a new collection object to Assemblies, so code still
                    // holding the earlier collection does not see later changes.
                    SortAssemblies();
                }
                catch (Exception ex)
                {
                    ORDSignsApp.LogEx(ex);
                }
            }
        }

        /// <summary>
        /// Replaces panel with a default SignPanel (empty strings, front face, row 1, column 1) and
        /// lets FieldSetters fill it from the element's data. Because panel is assigned before
        /// SetFields runs, a failure inside SetFields is logged and the caller still receives the
        /// partly filled default panel, not null.
        /// </summary>
        internal static void CreatePanelFromItemType(ref SignPanel panel, long panelId, string assemblyName)
        {
            using (TimerManager.CreateTimer("PeltelinSigns.CreateFromItemType"))
            {
                try
                {
                    panel = new SignPanel
                    {
                        AssemblyName = assemblyName,
                        Application = string.Empty,
                        PanelClass = string.Empty,
                        PanelName = string.Empty,
                        PanelDescription = string.Empty,
                        PanelSize = string.Empty,
                        State = string.Empty,
                        Front = true,
                        Row = 1,
                        Column = 1,
                        Location = string.Empty
                    };
                    FieldSetters fieldSetter = new FieldSetters();
                    fieldSetter.SetFields(panelId, ref panel);
                }
                catch (Exception ex)
                {
                    ORDSignsApp.LogEx(ex);
                }
            }
        }
        /// <summary>
        /// Looks up the first post in the active model whose AssemblyName contains assemblyName
        /// and, if its item type is valid, returns a new SignPost through the ref parameter. post
        /// is left as it was when no post is found, the item type is not valid, or the lookup
        /// throws.
        /// </summary>
        internal static void SetPostCombined(ref SignPost post, string assemblyName)
        {
            using (TimerManager.CreateTimer("PeltelinSigns.SetPostCombined"))
            {
                try
                {
                    // The match is by substring, so for assemblyName SGN-001 a post belonging to
                    // SGN-0010 also qualifies, and whichever comes first in model order is used.
                    Bentley.DgnPlatformNET.Elements.Element postElement = FindPostFromAssemblyName(assemblyName);
                    if (postElement == null)
                        return;
                    PostItemType postItemType = new PostItemType(postElement);
                    if (postItemType.IsValid)
                    {
                        post = CreateSignPost(postItemType);
                    }
                }
                catch (Exception ex)
                {
                    ORDSignsApp.LogEx(ex);
                }
            }
        }

        /// <summary>
        /// Maps each item type property onto a SignPost field; PayName takes the pay item number
        /// and PayItem takes the pay item description.
        /// </summary>
        internal static SignPost CreateSignPost(PostItemType postItemType)
        {
            return new SignPost
            {
                AssemblyName = postItemType.AssemblyName,
                PayName = postItemType.PayItemNumber,
                PayItem = postItemType.PayItemDescription,
                Units = postItemType.UnitOfMeasure,
                Installation = postItemType.Installation,
                Mounting = postItemType.Mounting,
                State = postItemType.State,
                SignType = postItemType.SignType,
                Option = postItemType.Option,
                BlockName = postItemType.BlockName
            };
        }

        /// <summary>
        /// Builds one panel for panelId, takes the block name and library from the first panel
        /// definition in the app settings whose App, ClassName and PanelName equal the panel's
        /// Application, PanelClass and PanelName, and appends the panel. A panel with no matching
        /// definition gets an empty block name and library.
        /// </summary>
        internal static void UpdateAssembly(ref SignAssembly assembly, long panelId)
        {
            using (TimerManager.CreateTimer("PeltelinSigns.UpdateAssembly"))
            {
                try
                {
                    string assemblyName = assembly.Name;
                    SignPanel panel = null;
                    // The time is taken before the panel is built and stored as CreatedTime only
                    // when a panel is added, so after a loop over several ids CreatedTime holds
                    // the time taken for the last added panel, which the CreatedTime sort order
                    // then uses.
                    DateTime time = DateTime.Now;
                    CreatePanelFromItemType(ref panel, panelId, assemblyName);
                    if (panel != null)
                    {
                        // Any and First walk the definitions twice with the same test; all three
                        // strings must match exactly, and string equality here is case-sensitive.
                        if (ORDSignsApp.appSettings.panelDefs.Any(a => a.App == panel.Application && a.ClassName == panel.PanelClass && a.PanelName == panel.PanelName))
                        {
                            PanelDef panelDef = ORDSignsApp.appSettings.panelDefs.First(a => a.App == panel.Application && a.ClassName == panel.PanelClass && a.PanelName == panel.PanelName);
                            panel.BlockName = panelDef.PanelBlock;
                            panel.BlockLibrary = panelDef.ClassLibrary;
                        }
                        else
                        {
                            panel.BlockName = string.Empty;
                            panel.BlockLibrary = string.Empty;
                        }
                        assembly.Panels.Add(panel);
                        // The assembly takes its name from the panel, so if FieldSetters put a
                        // different AssemblyName on the panel, the assembly is renamed to match.
                        assembly.Name = panel.AssemblyName;
                        assembly.CreatedTime = time;
                    }
                }
                catch (Exception ex)
                {
                    ORDSignsApp.LogEx(ex);
                }
            }
        }
        /// <summary>
        /// Labels every assembly by how its panels and post relate: Combined comes first, then an
        /// empty or whitespace post pay item means "Panel Only", and anything else is "Panel and
        /// Post". Entries labelled "Post Only" are relabelled too whenever this runs over them.
        /// </summary>
        public static void SetStructure()
        {
            try
            {
                foreach (SignAssembly assembly in Assemblies)
                {
                    if (assembly.Combined)
                    {
                        assembly.Structure = "Panel and Post Combined";
                    }
                    else if (string.IsNullOrWhiteSpace(assembly.Post.PayItem))
                    {
                        assembly.Structure = "Panel Only";
                    }
                    else
                    {
                        assembly.Structure = "Panel and Post";
                    }
                }
            }
            catch (Exception ex)
            {
                ORDSignsApp.LogEx(ex);
            }
        }
        /// <summary>
        /// Same three-way labelling as the overload above, applied to the first assembly with
        /// exactly this name; an unknown name changes nothing.
        /// </summary>
        private static void SetStructure(string assemblyName)
        {
            using (TimerManager.CreateTimer("PeltelinSigns.SetStructure"))
            {
                try
                {
                    if (!Assemblies.Any(a => a.Name == assemblyName))
                        return;
                    SignAssembly assembly = Assemblies.First(a => a.Name == assemblyName);
                    if (assembly.Combined)
                    {
                        assembly.Structure = "Panel and Post Combined";
                    }
                    else if (string.IsNullOrWhiteSpace(assembly.Post.PayItem))
                    {
                        assembly.Structure = "Panel Only";
                    }
                    else
                    {
                        assembly.Structure = "Panel and Post";
                    }
                }
                catch (Exception ex)
                {
                    ORDSignsApp.LogEx(ex);
                }
            }
        }

        #endregion

        #region ImportAssembly

        /// <summary>
        /// Adds a post that has no assembly cell as an assembly of its own, labelled "Post Only",
        /// not combined, and named and displayed from the post's item type, then re-sorts. Nothing
        /// here checks for an existing entry with the same name; ImportFromDrawing makes that check
        /// before calling.
        /// </summary>
        internal static void ImportAssembly(PostItemType postItemType)
        {
            SignAssembly assembly = new SignAssembly
            {
                Name = postItemType.AssemblyName,
                Structure = "Post Only",
                Combined = false,
                Post = CreateSignPost(postItemType),
                DisplayName = postItemType.AssemblyDisplayName
            };
            Assemblies.Add(assembly);
            SortAssemblies();

        }
        /// <summary>
        /// Turns one assembly cell into a SignAssembly. A cell without children counts as having no
        /// panels: any existing entry with that name is removed and nothing is created. Otherwise
        /// CreateAssembly builds the entry, SetStructure labels it and the list is sorted again.
        /// </summary>
        internal static void ImportAssembly(Bentley.DgnPlatformNET.Elements.Element assemblyElement)
        {
            using (TimerManager.CreateTimer("PeltelinSigns.ImportAssembly"))
            {
                try
                {
                    #region Get assemblyElement's children
                    List<long> panelIds = GetAssemblyElementPanelIds(assemblyElement);
                    string assemblyName = new AssemblyItemType(assemblyElement).Name;
                    // Example: re-importing SGN-002 after all its panels were removed deletes the
                    // SGN-002 entry; ImportFromDrawing may still add it back as "Post Only" if a
                    // post names it.
                    if (panelIds.Count() == 0)
                    {
                        if (Assemblies.Any(a => a.Name == assemblyName))
                        {
                            Assemblies.Remove(Assemblies.First(a => a.Name == assemblyName));
                        }
                        return;
                    }
                    #endregion
                    CreateAssembly(panelIds, assemblyElement);
                    SetStructure(assemblyName);
                    SortAssemblies();
                }
                catch (Exception ex)
                {
                    ORDSignsApp.LogEx(ex);
                }
            }
        }

        #endregion
        #region Item Type Methods

        /// <summary>
        /// Finds the element by id in the active model first and then in each attached model,
        /// stopping at the first hit, and returns PayItemNumber from its SignPostIT item in the
        /// SignITL library. The result is an empty string when the element has no such item or
        /// anything in the lookup throws; the exception is logged.
        /// </summary>
        internal static string GetPostPayItemFromItemTypes(long id)
        {
            try
            {
                Bentley.DgnPlatformNET.ElementId elementId = new Bentley.DgnPlatformNET.ElementId(ref id);
                Bentley.DgnPlatformNET.Elements.Element element = ORDSignsApp.GetActiveDgnModel().FindElementById(elementId);
                if (element == null)
                {
                    foreach (Bentley.DgnPlatformNET.DgnAttachment dgnAttachment in ORDSignsApp.GetActiveDgnModel().GetDgnAttachments())
                    {
                        element = dgnAttachment.GetDgnModel().FindElementById(elementId);
                        if (element != null)
                        {
                            break;
                        }
                    }
                }
                Bentley.DgnPlatformNET.DgnEC.IDgnECInstance postItemType = new Bentley.DgnPlatformNET.CustomItemHost(element, false).GetCustomItem("SignITL", "SignPostIT");
                if (postItemType != null)
                {
                    return postItemType.FindPropertyValue("PayItemNumber", false, false, false).StringValue;
                }

            }
            catch (Exception ex)
            {
                ORDSignsApp.LogEx(ex);
            }
            return string.Empty;
        }

        /// <summary>
        /// Reads Station from the element's SignPostIT item, or returns an empty string when it has
        /// none. Unlike the id-based readers this has no try/catch, so exceptions reach the caller.
        /// </summary>
        internal static string GetPostStationFromElement(Bentley.DgnPlatformNET.Elements.Element postElement)
        {
            using (TimerManager.CreateTimer("PeltelinSigns.GetPostStationFromElement"))
            {
                string station = string.Empty;
                Bentley.DgnPlatformNET.DgnEC.IDgnECInstance postItemType = new Bentley.DgnPlatformNET.CustomItemHost(postElement, false).GetCustomItem("SignITL", "SignPostIT");
                if (postItemType != null)
                {
                    station = postItemType.FindPropertyValue("Station", false, false, false).StringValue;
                }
                return station;
            }
        }

        /// <summary>
        /// Same lookup as GetPostPayItemFromItemTypes, returning the Station property instead.
        /// </summary>
        internal static string GetPostStationFromItemTypes(long id)
        {
            try
            {
                Bentley.DgnPlatformNET.ElementId elementId = new Bentley.DgnPlatformNET.ElementId(ref id);
                Bentley.DgnPlatformNET.Elements.Element element = ORDSignsApp.GetActiveDgnModel().FindElementById(elementId);
                if (element == null)
                {
                    foreach (Bentley.DgnPlatformNET.DgnAttachment dgnAttachment in ORDSignsApp.GetActiveDgnModel().GetDgnAttachments())
                    {
                        element = dgnAttachment.GetDgnModel().FindElementById(elementId);
                        if (element != null)
                        {
                            break;
                        }
                    }
                }
                Bentley.DgnPlatformNET.DgnEC.IDgnECInstance postItemType = new Bentley.DgnPlatformNET.CustomItemHost(element, false).GetCustomItem("SignITL", "SignPostIT");
                if (postItemType != null)
                {
                    return postItemType.FindPropertyValue("Station", false, false, false).StringValue;
                }

            }
            catch (Exception ex)
            {
                ORDSignsApp.LogEx(ex);
            }
            return string.Empty;
        }

        /// <summary>
        /// Same lookup again, returning the State property.
        /// </summary>
        internal static string GetPostStateFromItemTypes(long id)
        {
            try
            {
                Bentley.DgnPlatformNET.ElementId elementId = new Bentley.DgnPlatformNET.ElementId(ref id);
                Bentley.DgnPlatformNET.Elements.Element element = ORDSignsApp.GetActiveDgnModel().FindElementById(elementId);
                if (element == null)
                {
                    foreach (Bentley.DgnPlatformNET.DgnAttachment dgnAttachment in ORDSignsApp.GetActiveDgnModel().GetDgnAttachments())
                    {
                        element = dgnAttachment.GetDgnModel().FindElementById(elementId);
                        if (element != null)
                        {
                            break;
                        }
                    }
                }
                Bentley.DgnPlatformNET.DgnEC.IDgnECInstance postItemType = new Bentley.DgnPlatformNET.CustomItemHost(element, false).GetCustomItem("SignITL", "SignPostIT");
                if (postItemType != null)
                {
                    return postItemType.FindPropertyValue("State", false, false, false).StringValue;
                }

            }
            catch (Exception ex)
            {
                ORDSignsApp.LogEx(ex);
            }
            return string.Empty;
        }

        /// <summary>
        /// The panel readers resolve the id through ElementUtility.FindElementById, wrap the
        /// element in PanelItemType, and return an empty string whenever that item type is not
        /// valid.
        /// </summary>
        internal static string GetPanelNameFromItemTypes(long id)
        {
            PanelItemType panelItemType = new PanelItemType(ElementUtility.FindElementById(id));
            if (!panelItemType.IsValid)
            {
                return string.Empty;
            }
            return panelItemType.PanelName;
        }
        /// <summary>
        /// Returns PanelSize under the same rule as GetPanelNameFromItemTypes.
        /// </summary>
        internal static string GetPanelSizeFromItemTypes(long id)
        {
            PanelItemType panelItemType = new PanelItemType(ElementUtility.FindElementById(id));
            if (!panelItemType.IsValid)
            {
                return string.Empty;
            }
            return panelItemType.PanelSize;
        }

        /// <summary>
        /// Returns State under the same rule as GetPanelNameFromItemTypes.
        /// </summary>
        internal static string GetPanelStateFromItemTypes(long id)
        {
            PanelItemType panelItemType = new PanelItemType(ElementUtility.FindElementById(id));
            if (!panelItemType.IsValid)
            {
                return string.Empty;
            }
            return panelItemType.State;
        }

        #endregion

        #region delete and get lists id's for assembl, panel and post
        /// <summary>
        /// A label matches when its whole Id text is eId. Every matching label is deleted, and the
        /// element ids of the deleted labels are returned.
        /// </summary>
        internal static List<long> DeleteLabelIdsFromDrawing(long eId)
        {
            // Only the label's Id is trimmed before comparing, so an Id of " 42 " matches eId 42,
            // while "042" does not because 42 formats as "42".
            List<long> labelIds = new List<long>();
            foreach (Bentley.DgnPlatformNET.Elements.Element element in ORDSignsApp.GetActiveDgnModel().GetGraphicElements())
            {
                LabelItemType labelItemType = new LabelItemType(element);
                if (labelItemType.IsValid && labelItemType.Id.Trim() == eId.ToString())
                {
                    labelIds.Add((long)element.ElementId);
                    element.DeleteFromModel();
                }
            }
            return labelIds;
        }

        /// <summary>
        /// Collects the Id text of every valid label in the active model as a number; these are the
        /// ids the labels store, not the labels' own element ids. Convert.ToInt64 turns a null Id
        /// into 0 and throws on text that is not a whole number, and nothing here catches that.
        /// </summary>
        internal static List<long> GetLabelIdsFromDrawing()
        {
            List<long> labelIds = new List<long>();
            foreach (Bentley.DgnPlatformNET.Elements.Element element in ORDSignsApp.GetActiveDgnModel().GetGraphicElements())
            {
                LabelItemType labelItemType = new LabelItemType(element);
                if (labelItemType.IsValid)
                {
                    labelIds.Add(Convert.ToInt64(labelItemType.Id));
                }
            }
            return labelIds;
        }

        /// <summary>
        /// Returns the first valid post label whose Id text equals postId exactly, with no
        /// trimming, or null when there is none.
        /// </summary>
        public static Bentley.DgnPlatformNET.Elements.Element FindLabelWithPostId(long postId)
        {
            foreach (Bentley.DgnPlatformNET.Elements.Element element in ORDSignsApp.GetActiveDgnModel().GetGraphicElements())
            {
                LabelItemType labelItemType = new LabelItemType(element);
                if (labelItemType.IsValid && labelItemType.IsPostLabel && labelItemType.Id == postId.ToString())
                {
                    return element;
                }
            }
            return null;
        }
        #endregion
        #region Logic to Assemblies

        /// <summary>
        /// Lists every active-model graphic element that carries a valid assembly item type, in
        /// model order; attached models are not searched.
        /// </summary>
        internal static List<Bentley.DgnPlatformNET.Elements.Element> GetAssemblyElementsDrawing()
        {
            using (TimerManager.CreateTimer("PeltelinSigns.GetAssemblyElementsDrawing"))
            {
                List<Bentley.DgnPlatformNET.Elements.Element> assemblyElements = new List<Bentley.DgnPlatformNET.Elements.Element>();
                foreach (Bentley.DgnPlatformNET.Elements.Element element in ORDSignsApp.GetActiveDgnModel().GetGraphicElements())
                {
                    AssemblyItemType assemblyItemType = new AssemblyItemType(element);
                    if (assemblyItemType.IsValid)
                    {
                        assemblyElements.Add(element);
                    }
                }
                return assemblyElements;
            }
        }

        /// <summary>
        /// Names come back in the order of GetAssemblyElementsDrawing and are not de-duplicated, so
        /// two cells with one name give that name twice.
        /// </summary>
        internal static List<string> GetAssemblyNamesDrawing()
        {
            using (TimerManager.CreateTimer("PeltelinSigns.GetAssemblyNamesDrawing"))
            {
                List<string> assemblyNames = new List<string>();
                foreach (var assemblyElement in GetAssemblyElementsDrawing())
                {
                    assemblyNames.Add(new AssemblyItemType(assemblyElement).Name);
                }
                return assemblyNames;
            }
        }

        /// <summary>
        /// Uses an exact, case-sensitive name match, unlike the substring matching in the Find,
        /// Highlight and Zoom methods.
        /// </summary>
        internal static bool AssemblyExistsInDrawing(string assemblyName)
        {
            foreach (Bentley.DgnPlatformNET.Elements.Element element in ORDSignsApp.GetActiveDgnModel().GetGraphicElements())
            {
                AssemblyItemType assemblyItemType = new AssemblyItemType(element);
                if (assemblyItemType.IsValid && assemblyName == assemblyItemType.Name)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Deletes only the first post whose AssemblyName contains assemblyName; other matching
        /// posts remain. When no post matches, nothing changes.
        /// </summary>
        internal static void DeletePostByAssemblyname(string assemblyName)
        {
            Bentley.DgnPlatformNET.Elements.Element postElement = FindPostFromAssemblyName(assemblyName);
            if (postElement == null)
                return;
            postElement.DeleteFromModel();
        }


        /// <summary>
        /// Returns the element ids of the cell's direct children, which the import treats as panel
        /// ids; a cell without a valid assembly item type gives an empty list.
        /// </summary>
        internal static List<long> GetAssemblyElementPanelIds(Bentley.DgnPlatformNET.Elements.Element assemblyElement)
        {
            using (TimerManager.CreateTimer("PeltelinSigns.GetAssemblyElementPanelIds"))
            {
                List<long> panelIds = new List<long>();
                AssemblyItemType assemblyItemType = new AssemblyItemType(assemblyElement);
                if (assemblyItemType.IsValid)
                {
                    foreach (Bentley.DgnPlatformNET.Elements.Element childElement in assemblyElement.GetChildren())
                    {
                        panelIds.Add((long)childElement.ElementId);
                    }
                }
                return panelIds;
            }
        }

        /// <summary>
        /// Returns the first valid assembly with exactly this name, or null.
        /// </summary>
        internal static AssemblyItemType GetAssemblyItemType(string assemblyName)
        {
            foreach (Bentley.DgnPlatformNET.Elements.Element element in ORDSignsApp.GetActiveDgnModel().GetGraphicElements())
            {
                AssemblyItemType assemblyItemType = new AssemblyItemType(element);
                if (assemblyItemType.IsValid)
                {
                    if (assemblyItemType.Name == assemblyName)
                    {
                        return assemblyItemType;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Finds the first assembly cell with exactly this name and returns its children's ids. The
        /// loop stops at that cell even when it has no children, so a later cell with the same name
        /// is never used; no match gives an empty list.
        /// </summary>
        internal static List<long> GetAssemblyPanelIds(string assemblyName)
        {
            using (TimerManager.CreateTimer("PeltelinSigns.GetAssemblyPanelIds"))
            {
                List<long> panelIds = new List<long>();
                foreach (Bentley.DgnPlatformNET.Elements.Element element in ORDSignsApp.GetActiveDgnModel().GetGraphicElements())
                {
                    AssemblyItemType assemblyItemType = new AssemblyItemType(element);
                    if (assemblyItemType.IsValid)
                    {
                        if (assemblyItemType.Name == assemblyName)
                        {
                            if (element.GetChildren().Count() > 0)
                            {
                                foreach (Bentley.DgnPlatformNET.Elements.Element childElement in element.GetChildren())
                                {
                                    panelIds.Add((long)childElement.ElementId);
                                }
                            }
                            break;
                        }
                    }
                }
                return panelIds;
            }
        }


        /// <summary>
        /// Puts every graphic element of the active model into one displayable agenda and clears
        /// highlighting for all of them in one call; the using block disposes the agenda
        /// afterwards.
        /// </summary>
        internal static void RemoveAllHighlightsFromDrawing()
        {
            try
            {
                Bentley.DgnPlatformNET.ModelElementsCollection graphicElements = ORDSignsApp.GetActiveDgnModel().GetGraphicElements();
                using (Bentley.DgnPlatformNET.ElementAgendaDisplayable agenda = new Bentley.DgnPlatformNET.ElementAgendaDisplayable())
                {
                    foreach (Bentley.DgnPlatformNET.Elements.Element element in graphicElements)
                    {
                        agenda.Insert(element, true);
                    }
                    agenda.ClearHilite();
                }
            }
            catch (Exception ex)
            {
                ORDSignsApp.LogEx(ex);
            }
        }
        #endregion
        #region High light methods
        /// <summary>
        /// Zooms one view about the centre of the first assembly cell whose name contains
        /// sAssemblyName.
        /// </summary>
        internal static void ZoomAssemblyToView(string sAssemblyName)
        {
            try
            {
                // The view number comes from userZoomView: blank keeps 4, and a number outside
                // MicroStation's view range of 1 to 8 falls back to 4. Text that is not a number
                // makes Convert.ToInt32 throw, which is logged, and nothing is zoomed.
                int vi = 4;
                if (Settings.Default.userZoomView.Trim().Length > 0)
                {
                    vi = Convert.ToInt32(Settings.Default.userZoomView);
                    if (vi < 1 || vi > 8)
                        vi = 4;
                }
                foreach (Bentley.DgnPlatformNET.Elements.Element element in ORDSignsApp.GetActiveDgnModel().GetGraphicElements())
                {
                    // Only cell headers are considered. The loop stops after the first match that
                    // the COM API also reports as a cell; a match it does not report as a cell is
                    // skipped and the search continues.
                    if (element.ElementType == Bentley.DgnPlatformNET.MSElementType.CellHeader)
                    {
                        AssemblyItemType assemblyItemType = new AssemblyItemType(element);
                        if (assemblyItemType.IsValid)
                        {
                            if (assemblyItemType.Name.Contains(sAssemblyName))
                            {
                                double nZoom = Settings.Default.userZoom;
                                long elementId = (long)element.ElementId;
                                ustation.Element baseElement = ORDSignsApp.microstation.ActiveModelReference.GetElementByID(ref elementId);
                                if (baseElement.IsCellElement())
                                {
                                    ustation.CellElement psCell = baseElement.AsCellElement();
                                    ustation.View v = ORDSignsApp.microstation.ActiveDesignFile.Views[vi];
                                    ustation.Range3d psRange = psCell.Range;
                                    Point3d p3D = ORDSignsApp.microstation.Point3dZero();
                                    // The range centre is Low plus half of High minus Low.
                                    // Example: Low (2, 0, 0) and High (12, 4, 0) give a size of
                                    // (10, 4, 0), half of that is (5, 2, 0), and adding Low gives
                                    // (7, 2, 0).
                                    p3D.X = psRange.High.X - psRange.Low.X;
                                    p3D.Y = psRange.High.Y - psRange.Low.Y;
                                    p3D.Z = psRange.High.Z - psRange.Low.Z;
                                    p3D = ORDSignsApp.microstation.Point3dAddScaled(psRange.Low, p3D, 0.5);
                                    // The zoom factor is the userZoom setting as it stands; Redraw
                                    // then refreshes the view.
                                    v.ZoomAboutPoint(p3D, nZoom);
                                    v.Redraw();
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ORDSignsApp.LogEx(ex);
            }
        }

        /// <summary>
        /// Highlights one element through a temporary agenda that is disposed after Hilite;
        /// existing highlights are not cleared.
        /// </summary>
        internal static void HighlightElement(Bentley.DgnPlatformNET.Elements.Element element)
        {
            using (Bentley.DgnPlatformNET.ElementAgendaDisplayable agenda = new Bentley.DgnPlatformNET.ElementAgendaDisplayable())
            {
                agenda.Insert(element, true);
                agenda.Hilite();
            }
        }

        /// <summary>
        /// Converts a COM element to its DgnPlatformNET counterpart by its 64-bit id, looking only
        /// in the active model.
        /// </summary>
        internal static Bentley.DgnPlatformNET.Elements.Element FindElement(ustation.Element element)
        {
            long elementId = element.ID64;
            Bentley.DgnPlatformNET.ElementId id = new Bentley.DgnPlatformNET.ElementId(ref elementId);
            return ORDSignsApp.GetActiveDgnModel().FindElementById(id);
        }

        /// <summary>
        /// Scans the active model's graphical element cache for elements in the given graphic group
        /// and highlights each one separately; earlier highlights stay.
        /// </summary>
        internal static void HighlightGraphicGroup(uint graphicGroupNumber)
        {
            ustation.ElementScanCriteria scanCriteria = new ustation.ElementScanCriteriaClass();
            scanCriteria.IncludeOnlyGraphicGroup((int)graphicGroupNumber);
            ustation.ElementEnumerator enumeratorParts = Bentley.MstnPlatformNET.InteropServices.Utilities.ComApp.ActiveModelReference.GraphicalElementCache.Scan(scanCriteria);
            while (enumeratorParts.MoveNext())
            {
                HighlightElement(PeltelinSigns.FindElement(enumeratorParts.Current));
            }
        }

        /// <summary>
        /// Takes the group number from the element through ElementUtility.
        /// </summary>
        internal static void HighlightGraphicGroup(Bentley.DgnPlatformNET.Elements.Element element)
        {
            HighlightGraphicGroup(ElementUtility.GetGraphicGroupNumber(element));
        }

        /// <summary>
        /// Clears every highlight first, then highlights all assemblies whose name contains
        /// assemblyName, so SGN-01 also highlights SGN-010 and SGN-011.
        /// </summary>
        internal static void HighlightAssemblyInDrawing(string assemblyName)
        {
            try
            {
                RemoveAllHighlightsFromDrawing();
                foreach (Bentley.DgnPlatformNET.Elements.Element element in ORDSignsApp.GetActiveDgnModel().GetGraphicElements())
                {
                    AssemblyItemType assemblyItemType = new AssemblyItemType(element);
                    if (assemblyItemType.IsValid)
                    {
                        if (assemblyItemType.Name.Contains(assemblyName))
                        {
                            using (Bentley.DgnPlatformNET.ElementAgendaDisplayable agenda = new Bentley.DgnPlatformNET.ElementAgendaDisplayable())
                            {
                                agenda.Insert(element, true);
                                agenda.Hilite();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ORDSignsApp.LogEx(ex);
            }
        }
        #endregion
        #region Alignment modification methods
        /// <summary>
        /// Finds the element's graphic group and applies the alignment change to every member of
        /// that group.
        /// </summary>
        internal static void ChangeAlignment(string alignmentName, Bentley.DgnPlatformNET.Elements.Element element)
        {
            uint graphicGroupNumber = ElementUtility.GetGraphicGroupNumber(element);
            ChangeAlignment(alignmentName, graphicGroupNumber);
        }

        /// <summary>
        /// Walks the graphic group once in scan order. Assembly and post items get the new
        /// alignment name, and a post also gets a station recomputed from m_al at its origin point,
        /// so m_al must already hold the target alignment. A post label gets its station line
        /// rewritten from the most recent post seen in the scan.
        /// </summary>
        internal static void ChangeAlignment(string alignmentName, uint graphicGroupNumber)
        {
            ustation.ElementScanCriteria scanCriteria = new ustation.ElementScanCriteriaClass();
            scanCriteria.IncludeOnlyGraphicGroup((int)graphicGroupNumber);
            ustation.ElementEnumerator enumeratorParts = Bentley.MstnPlatformNET.InteropServices.Utilities.ComApp.ActiveModelReference.GraphicalElementCache.Scan(scanCriteria);
            // postStation carries the station of the last post met earlier in the scan, so a label
            // scanned before any post writes "STA. N/A".
            string postStation = string.Empty;
            while (enumeratorParts.MoveNext())
            {
                Bentley.DgnPlatformNET.Elements.Element element = PeltelinSigns.FindElement(enumeratorParts.Current);
                AssemblyItemType assemblyItemType = new AssemblyItemType(element);
                PostItemType postItemType = new PostItemType(element);
                LabelItemType labelItemType = new LabelItemType(element);
                if (assemblyItemType.IsValid)
                {
                    assemblyItemType.Alignment = alignmentName;
                }
                // A "Panel and Post Combined" cell carries both items.
                if (postItemType.IsValid)
                {
                    postItemType.Alignment = alignmentName;
                    Bentley.GeometryNET.DPoint3d startPoint = UpdatePost.GetPostPointOrigin(element);
                    postItemType.Station = PlacementGuide.GetStation(m_al, startPoint);
                    postStation = postItemType.Station;
                }
                else if (labelItemType.IsValid && labelItemType.IsPostLabel)
                {
                    // Reached only for elements that are not valid posts. Example: a post station
                    // S gives the text "STA. S", and an empty station gives "STA. N/A".
                    string labelStation = string.Format("STA. {0}", string.IsNullOrEmpty(postStation) ? "N/A" : postStation);
                    ustation.TextNodeElement labelText = ORDSignsApp.microstation.ActiveModelReference.GetElementByID64((long)element.ElementId).AsTextNodeElement();
                    // Text line indices start at 1. The first line containing "STA." or "N/A" is
                    // replaced, redrawn and written back with Rewrite; later lines are left as
                    // they are.
                    for (int i = 1; i <= labelText.TextLinesCount; i++)
                    {
                        if (labelText.get_TextLine(i).Contains("STA.") || labelText.get_TextLine(i).Contains("N/A"))
                        {
                            labelText.set_TextLine(i, labelStation);
                            labelText.Redraw(Bentley.Interop.MicroStationDGN.MsdDrawingMode.Normal);
                            labelText.Rewrite();
                            break;
                        }
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Resolves the COM cell to its DgnPlatformNET element by id in the active model and reads
        /// the assembly name from its item type.
        /// </summary>
        internal static string GetAssemblyNameFromAssembly(ustation.CellElement cellElement)
        {
            long id = cellElement.ID64;
            Bentley.DgnPlatformNET.ElementId elementId = new Bentley.DgnPlatformNET.ElementId(ref id);
            return GetAssemblyNameFromAssembly(ORDSignsApp.GetActiveDgnModel().FindElementById(elementId));
        }

        /// <summary>
        /// Collects the valid connector item types from the active model only; every call rescans
        /// the whole model.
        /// </summary>
        internal static List<ConnectorItemType> FindConnectorItemTypeInActiveDgnModel()
        {
            using (TimerManager.CreateTimer("PeltelinSigns.FindConnectorItemTypeInActiveDgnModel"))
            {
                List<ConnectorItemType> connectorItemTypes = new List<ConnectorItemType>();
                Bentley.DgnPlatformNET.ModelElementsCollection modelElements = ORDSignsApp.GetActiveDgnModel().GetGraphicElements();
                foreach (Bentley.DgnPlatformNET.Elements.Element element in modelElements)
                {
                    ConnectorItemType connectorItemType = new ConnectorItemType(element);
                    if (connectorItemType.IsValid)
                    {
                        connectorItemTypes.Add(connectorItemType);
                    }
                }
                return connectorItemTypes;
            }
        }

        /// <summary>
        /// Finds the connector whose target instance is the post element and returns that
        /// connector's source element. Connectors whose target cannot be found are skipped, the
        /// first match is used, and null means no connector points at the post.
        /// </summary>
        public static Bentley.DgnPlatformNET.Elements.Element FindAssemblyFromPostElement(Bentley.DgnPlatformNET.Elements.Element postElement)
        {
            foreach (ConnectorItemType connectorItemType in FindConnectorItemTypeInActiveDgnModel())
            {
                Bentley.DgnPlatformNET.Elements.Element targetElement = ElementUtility.FindElementByInstanceId(connectorItemType.TargetItemId);
                if (targetElement == null)
                {
                    continue;
                }
                if (postElement.ElementId == targetElement.ElementId)
                {
                    return ElementUtility.FindElementByInstanceId(connectorItemType.SourceItemId);
                }
            }
            return null;
        }

        /// <summary>
        /// Returns false as soon as one connector lacks a source or target id, and true for an
        /// empty list.
        /// </summary>
        private static bool AllConnectorsHaveRelationshipProperties(List<ConnectorItemType> connectorItemTypes)
        {
            foreach (ConnectorItemType connectorItemType in connectorItemTypes)
            {
                if (string.IsNullOrEmpty(connectorItemType.SourceItemId) || string.IsNullOrEmpty(connectorItemType.TargetItemId))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Collects the posts linked to the assembly cell. Each connector's SourceItemId is parsed
        /// as a number and compared with the cell's element id; on a match the connector's target
        /// is looked up by instance id. Source ids that do not parse are skipped.
        /// </summary>
        internal static List<PostItemType> FindAllPostsFromAssemblyElement(Bentley.DgnPlatformNET.Elements.Element assemblyElement)
        {
            List<PostItemType> postItemTypes = new List<PostItemType>();
            List<ConnectorItemType> connectorItemTypes = FindConnectorItemTypeInActiveDgnModel();
            foreach (ConnectorItemType connectorItemType in connectorItemTypes)
            {
                long sourceItemElementId = 0;
                if (long.TryParse(connectorItemType.SourceItemId, out sourceItemElementId))
                {
                    if ((long)assemblyElement.ElementId == sourceItemElementId)
                    {
                        Bentley.DgnPlatformNET.Elements.Element element = ElementUtility.FindElementByInstanceId(connectorItemType.TargetItemId);
                        if (element != null)
                        {
                            postItemTypes.Add(new PostItemType(element));
                        }
                    }
                }
            }
            // Name matching runs only when no linked post was found and at least one connector is
            // missing a source or target id. With no connectors in the model at all,
            // AllConnectorsHaveRelationshipProperties returns true, so this search is skipped and
            // the result stays empty.
            if (postItemTypes.Count == 0 && !AllConnectorsHaveRelationshipProperties(connectorItemTypes))
            {
                AssemblyItemType assemblyItemType = new AssemblyItemType(assemblyElement);
                foreach (Bentley.DgnPlatformNET.Elements.Element element in PeltelinSigns.FindAllPostsByAssemblyName(assemblyItemType.Name))
                {
                    postItemTypes.Add(new PostItemType(element));
                }
            }
            return postItemTypes;
        }

        /// <summary>
        /// Returns every valid post in the given model whose AssemblyName contains name; a null
        /// model gives an empty list.
        /// </summary>
        private static List<Bentley.DgnPlatformNET.Elements.Element> FindAllPostsByAssemblyName(string name, Bentley.DgnPlatformNET.DgnModel dgnModel)
        {
            List<Bentley.DgnPlatformNET.Elements.Element> elements = new List<Bentley.DgnPlatformNET.Elements.Element>();
            if (dgnModel == null)
            {
                return elements;
            }
            Bentley.DgnPlatformNET.ModelElementsCollection modelElements = dgnModel.GetGraphicElements();
            foreach (Bentley.DgnPlatformNET.Elements.Element element in modelElements)
            {
                PostItemType postItemType = new PostItemType(element);
                if (postItemType.IsValid)
                {
                    if (postItemType.AssemblyName.Contains(name))
                    {
                        elements.Add(element);
                    }
                }
            }
            return elements;
        }

        /// <summary>
        /// Searches the active model and then each attachment's model, appending results in that
        /// order, so one list can hold posts from several models.
        /// </summary>
        private static List<Bentley.DgnPlatformNET.Elements.Element> FindAllPostsByAssemblyName(string name)
        {
            using (TimerManager.CreateTimer("PeltelinSigns.FindAllPostsByAssemblyName"))
            {
                List<Bentley.DgnPlatformNET.Elements.Element> elements = FindAllPostsByAssemblyName(name, ORDSignsApp.GetActiveDgnModel());
                foreach (Bentley.DgnPlatformNET.DgnAttachment dgnAttachment in ORDSignsApp.GetActiveDgnModel().GetDgnAttachments())
                {
                    elements.AddRange(FindAllPostsByAssemblyName(name, dgnAttachment.GetDgnModel()));
                }
                return elements;
            }
        }

        /// <summary>
        /// Unlike FindAllPostsByAssemblyName, this searches only the active model and stops at the
        /// first substring match, returning null when there is none.
        /// </summary>
        internal static Bentley.DgnPlatformNET.Elements.Element FindPostFromAssemblyName(string name)
        {
            using (TimerManager.CreateTimer("PeltelinSigns.FindPostFromAssemblyName"))
            {
                Bentley.DgnPlatformNET.Elements.Element elementMatch = null;
                Bentley.DgnPlatformNET.ModelElementsCollection modelElements = ORDSignsApp.GetActiveDgnModel().GetGraphicElements();
                foreach (Bentley.DgnPlatformNET.Elements.Element element in modelElements)
                {
                    PostItemType postItemType = new PostItemType(element);
                    if (postItemType.IsValid)
                    {
                        if (postItemType.AssemblyName.Contains(name))
                        {
                            elementMatch = element;
                            break;
                        }
                    }
                }
                return elementMatch;
            }
        }
        /// <summary>
        /// Returns the first assembly cell whose name contains assemblyName, or null.
        /// </summary>
        internal static Bentley.DgnPlatformNET.Elements.Element FindAssemblyCellFromAssemblyName(string assemblyName)
        {
            using (TimerManager.CreateTimer("PeltelinSigns.FindAssemblyCellFromAssemblyName"))
            {
                Bentley.DgnPlatformNET.Elements.Element elementMatch = null;
                Bentley.DgnPlatformNET.ModelElementsCollection modelElements = ORDSignsApp.GetActiveDgnModel().GetGraphicElements();
                foreach (Bentley.DgnPlatformNET.Elements.Element element in modelElements)
                {
                    AssemblyItemType assemblyItemType = new AssemblyItemType(element);
                    if (assemblyItemType.IsValid)
                    {
                        if (assemblyItemType.Name.Contains(assemblyName))
                        {
                            elementMatch = element;
                            break;
                        }
                    }
                }
                return elementMatch;
            }
        }
        /// <summary>
        /// Deletes every valid label whose Id text contains the digits of Id, so RemoveLabels(12)
        /// also removes labels with Id 123 or 512.
        /// </summary>
        internal static void RemoveLabels(long Id)
        {
            Bentley.DgnPlatformNET.ModelElementsCollection modelElements = ORDSignsApp.GetActiveDgnModel().GetGraphicElements();
            foreach (Bentley.DgnPlatformNET.Elements.Element element in modelElements)
            {
                LabelItemType labelItemType = new LabelItemType(element);
                if (labelItemType.IsValid)
                {
                    if (labelItemType.Id.Contains(Id.ToString()))
                    {
                        element.DeleteFromModel();
                    }
                }
            }
        }
        /// <summary>
        /// Same substring rule as RemoveLabels, applied to each shape's LabelId.
        /// </summary>
        internal static void RemoveShapeWithId(long id)
        {
            Bentley.DgnPlatformNET.ModelElementsCollection modelElements = ORDSignsApp.GetActiveDgnModel().GetGraphicElements();
            foreach (Bentley.DgnPlatformNET.Elements.Element element in modelElements)
            {
                ShapeItemType shapeItemType = new ShapeItemType(element);
                if (shapeItemType.IsValid)
                {
                    if (shapeItemType.LabelId.Contains(id.ToString()))
                    {
                        element.DeleteFromModel();
                    }
                }
            }
        }
        /// <summary>
        /// Reads an assembly name from the given element's assembly item type and deletes each
        /// connector whose AssemblyName contains it.
        /// </summary>
        internal static void RemoveConnector(Bentley.DgnPlatformNET.Elements.Element panelCellElement)
        {
            string assemblyName = GetAssemblyNameFromAssembly(panelCellElement);
            Bentley.DgnPlatformNET.ModelElementsCollection modelElements = ORDSignsApp.GetActiveDgnModel().GetGraphicElements();
            foreach (Bentley.DgnPlatformNET.Elements.Element element in modelElements)
            {
                ConnectorItemType connectorItemType = new ConnectorItemType(element);
                if (connectorItemType.IsValid)
                {
                    if (connectorItemType.AssemblyName.Contains(assemblyName))
                    {
                        element.DeleteFromModel();
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the first assembly cell whose name contains assemblyName; connectors, posts and
        /// labels are left to the other Remove methods.
        /// </summary>
        internal static void RemoveAssembly(string assemblyName)
        {
            Bentley.DgnPlatformNET.Elements.Element element = FindAssemblyCellFromAssemblyName(assemblyName);
            element.DeleteFromModel();
        }

        /// <summary>
        /// Works like RemoveConnector, but the name comes from the element's post item type.
        /// </summary>
        internal static void RemoveConnectorByPost(Bentley.DgnPlatformNET.Elements.Element postElt)
        {
            string assemblyName = GetAssemblyNameFromPost(postElt);
            Bentley.DgnPlatformNET.ModelElementsCollection modelElements = ORDSignsApp.GetActiveDgnModel().GetGraphicElements();
            foreach (Bentley.DgnPlatformNET.Elements.Element element in modelElements)
            {
                ConnectorItemType connectorItemType = new ConnectorItemType(element);
                if (connectorItemType.IsValid)
                {
                    if (connectorItemType.AssemblyName.Contains(assemblyName))
                    {
                        element.DeleteFromModel();
                    }
                }
            }
        }

        /// <summary>
        /// Returns AssemblyName from the element's post item type as it stands.
        /// </summary>
        internal static string GetAssemblyNameFromPost(Bentley.DgnPlatformNET.Elements.Element element)
        {
            PostItemType postItemType = new PostItemType(element);
            return postItemType.AssemblyName;
        }

        internal static string GetAssemblyNameFromAssembly(Bentley.DgnPlatformNET.Elements.Element element)
        {
            AssemblyItemType assemblyItemType = new AssemblyItemType(element);
            return assemblyItemType.Name;
        }


        #region Generic Set/Get

        /// <summary>
        /// Reads the active model's annotation scale factor on every access; nothing is cached.
        /// </summary>
        public static double GetAnnoScale
        {
            get { return ORDSignsApp.GetActiveDgnModel().GetModelInfo().AnnotationScaleFactor; }
        }

        public static int AttributeId
        {
            get { return 12; }
        }
        #region Properties

        public static bool IsPlacementCmd { get; set; }
        public static LabelSettings labelSettings { get; set; }
        /// <summary>
        /// The alignment that ChangeAlignment uses to recompute post stations; it is read there
        /// directly, so it must be set beforehand.
        /// </summary>
        public static Bentley.CifNET.GeometryModel.SDK.Alignment m_al { get; set; }
        public static long m_alignmentElementID { get; set; }
        /// <summary>
        /// Each setter below stores the value and then raises StaticPropertyChanged with the
        /// property's name so that static bindings refresh.
        /// </summary>
        public static string Mode
        {
            get { return mode; }
            set
            {
                mode = value;
                NotifyStaticPropertyChanged("Mode");
            }
        }

        public static System.Collections.ObjectModel.ObservableCollection<string> PanelOnlyPayItems
        {
            get { return panelonlypayitems; }
            set
            {
                panelonlypayitems = value;
                NotifyStaticPropertyChanged("PanelOnlyPayItems");
            }
        }

        /// <summary>
        /// SortAssemblies assigns a new collection through this setter; bindings follow the new
        /// object through the notification, while code holding the old reference does not.
        /// </summary>
        public static System.Collections.ObjectModel.ObservableCollection<SignAssembly> Assemblies
        {
            get { return assemblies; }
            set
            {
                assemblies = value;
                NotifyStaticPropertyChanged("Assemblies");
            }
        }

        public static SignAssembly CurAssembly
        {
            get { return curAssembly; }
            set
            {
                curAssembly = value;
                NotifyStaticPropertyChanged("CurAssembly");
            }
        }

        /// <summary>
        /// Sets the current assembly without raising CurAssembly's change notification, so bound
        /// views do not refresh.
        /// </summary>
        public static void SetCurAssembly(SignAssembly signAssembly)
        {
            curAssembly = signAssembly;
        }
        public static SignPanel CurPanel
        {
            get { return curPanel; }
            set
            {
                curPanel = value;
                NotifyStaticPropertyChanged("CurPanel");
            }
        }
        #endregion
        #region Constructors

        /// <summary>
        /// Every new instance replaces the shared Assemblies with an empty collection and notifies,
        /// discarding any assemblies already imported.
        /// </summary>
        internal PeltelinSigns()
        {
            Assemblies = new System.Collections.ObjectModel.ObservableCollection<SignAssembly>();
        }
        #endregion

        #endregion
        /// <summary>
        /// Builds a fresh name from the userAssemblyNamePrefix setting through GetNextAssemblyName.
        /// </summary>
        public static string GetAssemblyNameAuto()
        {
            return GetNextAssemblyName(Settings.Default.userAssemblyNamePrefix);
        }
        /// <summary>
        /// Derives a base from oldName and returns the lowest free base-NNN name among assembly
        /// cells and posts in the active model. It returns null when anything throws, including
        /// when oldName is null.
        /// </summary>
        internal static string GetNextAssemblyName(string oldName)
        {
            try
            {
                int intName = 1;
                string strName = string.Empty;

                // Names are collected once up front, so anything placed after this call is not
                // counted.
                List<string> names = GetAssemblyNamesDrawing();
                names.AddRange(ElementUtility.FindPostItemTypesFromActiveDgnModel().Select(postItemType => postItemType.AssemblyName));
                // A hyphen exactly four characters from the end marks a three-character suffix.
                // Example: "SGN-004" has its hyphen at index 3 and length 7, the suffix "004"
                // parses, so the base is "SGN". "AB-CDE" also has its hyphen in that place, but
                // "CDE" is not a number, so the whole text stays as the base.
                int indexOfHyphen = oldName.LastIndexOf("-");
                if (indexOfHyphen > 0 && indexOfHyphen == oldName.Length - 4)
                {
                    int suffixNumber = 0;
                    if (int.TryParse(oldName.Substring(indexOfHyphen + 1), out suffixNumber))
                        strName = oldName.Substring(0, indexOfHyphen);
                    else
                        strName = oldName;
                }   
                else if (indexOfHyphen == 0)
                    strName = Settings.Default.userAssemblyNamePrefix;
                else
                    strName = oldName;
                // A leading hyphen, as in "-XY", switches the base to the prefix setting, and any
                // other position keeps oldName whole. One trailing hyphen is then dropped, so
                // "SGN-" gives "SGN-001" rather than "SGN--001".
                if (strName.Length > 0)
                {
                    if (strName[strName.Length - 1] == '-')
                        strName = strName.Substring(0, strName.Length - 1);
                }
                // Names come from assembly cells and posts in the active model. With SGN-001 and
                // SGN-002 present, the result is SGN-003; with only SGN-002 present, it is
                // SGN-001. PadLeft never truncates, so the number after 999 gives "-1000".
                while (names.Contains(strName + "-" + intName.ToString().PadLeft(3, '0')))
                {
                    intName++;
                }
                strName = strName + "-" + intName.ToString().PadLeft(3, '0');
                return strName;
            }
            catch (Exception ex)
            {
                ORDSignsApp.LogEx(ex);
            }
            return null;
        }
        /// <summary>
        /// Shows the open-assembly dialog modally and, once it closes, returns its chosen path and
        /// the state of its settings check box through the ref parameters.
        /// </summary>
        internal static void ShowOpenAssembly(ref string path, ref bool loadSettings)
        {
            APP.PeltelinSigns.Forms.OpenAssembly openAssembly = new APP.PeltelinSigns.Forms.OpenAssembly();
            WindowUtility.SetWindowProperties(openAssembly, "Select Assembly", ResizeMode.CanResize);
            openAssembly.ShowDialog();
            path = openAssembly.path;
            loadSettings = openAssembly.chkSettings.IsChecked.Value;
        }

        #region Sorting logic

        /// <summary>
        /// Orders Assemblies by DisplayName when the userSorting setting is exactly "Name",
        /// otherwise by CreatedTime. OrderBy is stable, so ties keep their current order, and the
        /// result is a new collection assigned through the notifying setter.
        /// </summary>
        public static void SortAssemblies()
        {
            using (TimerManager.CreateTimer("PeltelinSigns.SortAssemblies"))
            {
                try
                {
                    if (Settings.Default.userSorting == "Name")
                    {
                        Assemblies = new System.Collections.ObjectModel.ObservableCollection<SignAssembly>(Assemblies.OrderBy(a => a.DisplayName));
                    }
                    else
                    {
                        Assemblies = new System.Collections.ObjectModel.ObservableCollection<SignAssembly>(Assemblies.OrderBy(a => a.CreatedTime));
                    }
                }
                catch (Exception ex)
                {
                    ORDSignsApp.LogEx(ex);
                }
            }
        }

        #endregion
        #region Layout Panel Positions

        /// <summary>
        /// Layout state shared by SetPanelSpacing, the point builders and Point0X: processFront
        /// picks the face being placed, heightLast is the current row's Y, and overallWidth is the
        /// width the row is aligned within. Because this state is static, only one layout can be
        /// computed at a time.
        /// </summary>
        private static bool processFront { get; set; }
        private static double heightLast { get; set; }
        private static double panelWidth { get; set; }
        private static double halfHeight { get; set; }
        private static double halfWidth { get { return 0.5 * overallWidth; } }
        private static double overallWidth { get; set; }
        /// <summary>
        /// Every gap setting is divided by this value. Example: a setting of 24 gives a gap of 24 /
        /// 480 = 0.05.
        /// </summary>
        private static double drawingScaleBaseline = 480.0;
        private static bool IsLeftJustified
        {
            get { return (Settings.Default.userJustification == "Left"); }
        }
        private static bool IsRightJustified
        {
            get { return (Settings.Default.userJustification == "Right"); }
        }
        private static bool IsCenterJustified
        {
            get { return (Settings.Default.userJustification == "Center"); }
        }
        /// <summary>
        /// Center and Left give +1, and any other justification value gives -1; it sets the sign of
        /// a row's starting X and, for right justification, the direction the row is built in.
        /// </summary>
        private static double Factor
        {
            get { return (IsCenterJustified || IsLeftJustified) ? 1 : -1; }
        }
        private static double GapWidth
        {
            get { return Settings.Default.userAssemblyLayoutSpacingVertical / drawingScaleBaseline; }
        }
        private static double GapHeight
        {
            get { return Settings.Default.userAssemblyLayoutSpacingHorizontal / drawingScaleBaseline; }
        }
        private static double GapFrontBack
        {
            get { return Settings.Default.userAssemblyLayoutSpacingFrontBack / drawingScaleBaseline; }
        }
        /// <summary>
        /// Tallest panel height for each row 0 to 4, with back and front faces kept apart; filled
        /// by SetMaxRowHeightBack and SetMaxRowHeightFront and read by row index in SetPanelSpacing
        /// and GetAssemblyHeight.
        /// </summary>
        private static List<double> maxBackRowHeights { get; set; }
        private static List<double> maxFrontRowHeights { get; set; }

        /// <summary>
        /// Returns the X for a row's outer panel, treating placement points as panel centres as the
        /// point builders do, so that its outer edge lies half of overallWidth from 0. Example:
        /// overallWidth 10 and a panel 4 wide give 0.5 * (4 - 10) = -3 for left or centre, putting
        /// its left edge at -5; for right justification the sign flips to 3 and its right edge sits
        /// at 5.
        /// </summary>
        private static double Point0X(SignPanel signPanel)
        {
            double panelWidth = signPanel.BlockExtents.High.X - signPanel.BlockExtents.Low.X;
            return Factor * (0.5 * (panelWidth - overallWidth));
        }

        /// <summary>
        /// Returns the row's panels on the face chosen by processFront, ordered by Column; the
        /// back-face list is built first and replaced when processFront is set.
        /// </summary>
        private static List<SignPanel> GetSignPanelsInCurrentRow(SignAssembly assembly, int row)
        {
            List<SignPanel> rowPanels = assembly.Panels.Where(a => a.Row == row).Where(a => a.Front == false).OrderBy(a => a.Column).ToList();
            if (processFront)
            {
                rowPanels = assembly.Panels.Where(a => a.Row == row).Where(a => a.Front == true).OrderBy(a => a.Column).ToList();
            }
            return rowPanels;
        }

        /// <summary>
        /// For a right-justified row, places the highest column first at the right edge and walks
        /// leftwards; each step moves by half the previous width, one gap and half the current
        /// width, all scaled by Factor, which is -1 here. Example: widths 3 and 4, gap 0.05,
        /// overallWidth 7.05: the 4-wide panel sits at 1.525 and the 3-wide one at 1.525 - 2 - 0.05
        /// - 1.5 = -2.025.
        /// </summary>
        private static void PointBuilderRight(SignAssembly assembly, int row)
        {
            List<SignPanel> rowPanels = GetSignPanelsInCurrentRow(assembly, row);
            if (rowPanels.Count == 0)
            {
                return;
            }
            Point3d st1 = ORDSignsApp.microstation.Point3dFromXYZ(Point0X(rowPanels[rowPanels.Count - 1]), heightLast, 0.0);
            // The COM point and the GeometryNET point get the same X and Y, with Z at 0.
            rowPanels[rowPanels.Count - 1].BlockPlacementPoint = ORDSignsApp.microstation.Point3dFromXYZ(st1.X, st1.Y, 0);
            rowPanels[rowPanels.Count - 1].BlockPlacementPointNet = new Bentley.GeometryNET.DPoint3d(st1.X, st1.Y, 0);
            for (int i = rowPanels.Count - 2; i >= 0; i--)
            {
                // Add the widths of this rectangle and previous rectangle.
                st1.X += Factor * 0.5 * (rowPanels[i + 1].BlockExtents.High.X - rowPanels[i + 1].BlockExtents.Low.X);
                // Add the gap between the rectangles.
                st1.X += Factor * GapWidth;
                // add on this widths
                st1.X += Factor * 0.5 * (rowPanels[i].BlockExtents.High.X - rowPanels[i].BlockExtents.Low.X);
                rowPanels[i].BlockPlacementPoint = ORDSignsApp.microstation.Point3dFromXYZ(st1.X, st1.Y, 0);
                rowPanels[i].BlockPlacementPointNet = new Bentley.GeometryNET.DPoint3d(st1.X, st1.Y, 0);
            }
        }

        /// <summary>
        /// For a left or centre row, places panels in column order from the left edge rightwards.
        /// Example: widths 3 and 4, gap 0.05, overallWidth 7.05: the first panel sits at 0.5 * (3 -
        /// 7.05) = -2.025 and the second at -2.025 + 1.5 + 0.05 + 2 = 1.525, whose right edge is
        /// 3.525, half of 7.05.
        /// </summary>
        private static void PointBuilder(SignAssembly assembly, int row)
        {
            List<SignPanel> rowPanels = GetSignPanelsInCurrentRow(assembly, row);
            if (rowPanels.Count == 0)
            {
                return;
            }
            Point3d st1 = ORDSignsApp.microstation.Point3dFromXYZ(Point0X(rowPanels[0]), heightLast, 0.0);
            rowPanels[0].BlockPlacementPoint = ORDSignsApp.microstation.Point3dFromXYZ(st1.X, st1.Y, 0);
            rowPanels[0].BlockPlacementPointNet = new Bentley.GeometryNET.DPoint3d(st1.X, st1.Y, 0);
            for (int i = 1; i < rowPanels.Count; i++)
            {
                // Add the widths of this rectangle and previous rectangle.
                st1.X += 0.5 * (rowPanels[i - 1].BlockExtents.High.X - rowPanels[i - 1].BlockExtents.Low.X);
                // Add the gap between the rectangles.
                st1.X += GapWidth;
                // add on this widths
                st1.X += 0.5 * (rowPanels[i].BlockExtents.High.X - rowPanels[i].BlockExtents.Low.X);
                rowPanels[i].BlockPlacementPoint = ORDSignsApp.microstation.Point3dFromXYZ(st1.X, st1.Y, 0);
                rowPanels[i].BlockPlacementPointNet = new Bentley.GeometryNET.DPoint3d(st1.X, st1.Y, 0);
            }
        }

        private static List<SignPanel> SignPanels { get; set; }

        /// <summary>
        /// Stores the tallest back-face panel height for each of rows 0 to 4, with 0 for empty
        /// rows, so the list has five entries indexed by row. Panels in rows outside 0 to 4 are not
        /// measured.
        /// </summary>
        private static void SetMaxRowHeightBack(ref SignAssembly assembly)
        {
            maxBackRowHeights = new List<double>();
            List<SignPanel> panels;
            for (int row = 0; row < 5; row++)
            {
                double max = 0;
                if (assembly.Panels.Where(a => a.Row == row).Where(a => a.Front == false).Count() == 0)
                {
                    maxBackRowHeights.Add(max);
                    continue;
                }
                panels = assembly.Panels.Where(a => a.Row == row).Where(a => a.Front == false).OrderBy(a => a.Column).ToList();
                foreach (SignPanel sp in panels)
                {
                    if (max < sp.BlockExtents.High.Y - sp.BlockExtents.Low.Y)
                        max = sp.BlockExtents.High.Y - sp.BlockExtents.Low.Y;
                }
                maxBackRowHeights.Add(max);
            }
        }

        /// <summary>
        /// Same as SetMaxRowHeightBack, for front-face panels.
        /// </summary>
        private static void SetMaxRowHeightFront(ref SignAssembly assembly)
        {
            maxFrontRowHeights = new List<double>();
            List<SignPanel> panels;
            for (int row = 0; row < 5; row++)
            {
                double max = 0;
                if (assembly.Panels.Where(a => a.Row == row).Where(a => a.Front == true).Count() == 0)
                {
                    maxFrontRowHeights.Add(max);
                    continue;
                }
                panels = assembly.Panels.Where(a => a.Row == row).Where(a => a.Front == true).OrderBy(a => a.Column).ToList();
                foreach (SignPanel sp in panels)
                {
                    if (max < sp.BlockExtents.High.Y - sp.BlockExtents.Low.Y)
                        max = sp.BlockExtents.High.Y - sp.BlockExtents.Low.Y;
                }
                maxFrontRowHeights.Add(max);
            }
        }
        /// <summary>
        /// Returns the widest row over both faces and rows 0 to 4, where a row's width is the sum
        /// of its panel widths plus one gap between each pair. Example: widths 3 and 4 with gap
        /// 0.05 sum to 7.1, and removing the trailing gap gives 7.05; an empty row stays 0.
        /// </summary>
        private static double GetAssemblyWidth(SignAssembly assembly)
        {
            List<SignPanel> panels;
            double assemblyWidth = 0;
            for (int row = 0; row < 5; row++)
            {
                double width = 0;
                panels = assembly.Panels.Where(a => a.Row == row).Where(a => a.Front == false).OrderBy(a => a.Column).ToList();
                foreach (SignPanel sp in panels)
                {
                    width += Math.Abs(sp.BlockExtents.High.X - sp.BlockExtents.Low.X);
                    width += GapWidth; // Add the width between the panels.
                }
                if (width > GapWidth)
                {
                    width -= GapWidth;
                }
                if (assemblyWidth < width)
                {
                    assemblyWidth = width;
                }

                width = 0;
                panels = assembly.Panels.Where(a => a.Row == row).Where(a => a.Front == true).OrderBy(a => a.Column).ToList();
                foreach (SignPanel sp in panels)
                {
                    width += Math.Abs(sp.BlockExtents.High.X - sp.BlockExtents.Low.X);
                    width += GapWidth; // Add the width between the panels.
                }
                if (width > GapWidth)
                {
                    width -= GapWidth;
                }
                if (assemblyWidth < width)
                {
                    assemblyWidth = width;
                }
            }
            return assemblyWidth;
        }

        /// <summary>
        /// Sums, over rows 0 to 4, the tallest back panel and the tallest front panel of each row,
        /// each raised to the stored maximum of the next row when that index exists in the list.
        /// </summary>
        private static double GetAssemblyHeight(SignAssembly assembly)
        {
            double assemblyHeight = 0;
            List<SignPanel> panels;
            for (int row = 0; row < 5; row++)
            {
                double panelHeight = 0;
                panels = assembly.Panels.Where(a => a.Row == row).Where(a => a.Front == false).OrderBy(a => a.Column).ToList();
                foreach (SignPanel sp in panels)
                {
                    if (panelHeight < sp.BlockExtents.High.Y - sp.BlockExtents.Low.Y)
                        panelHeight = sp.BlockExtents.High.Y - sp.BlockExtents.Low.Y;
                }
                if (maxBackRowHeights.Count - 1 > row)
                {
                    if (panelHeight < maxBackRowHeights[row + 1])
                    {
                        panelHeight = maxBackRowHeights[row + 1];
                    }
                }
                assemblyHeight += panelHeight;
                panelHeight = 0;
                panels = assembly.Panels.Where(a => a.Row == row).Where(a => a.Front == true).OrderBy(a => a.Column).ToList();
                foreach (SignPanel sp in panels)
                {
                    if (panelHeight < sp.BlockExtents.High.Y - sp.BlockExtents.Low.Y)
                        panelHeight = sp.BlockExtents.High.Y - sp.BlockExtents.Low.Y;
                }
                if (maxFrontRowHeights.Count - 1 > row)
                {

                    if (panelHeight < maxFrontRowHeights[row + 1])
                    {
                        panelHeight = maxFrontRowHeights[row + 1];
                    }
                }
                assemblyHeight += panelHeight;
            }
            return assemblyHeight;
        }

        /// <summary>
        /// Counts the rows 0 to 4 that have at least one front-face panel; GetNumberOfBackRows does
        /// the same for the back face.
        /// </summary>
        private static int GetNumberOfFrontRows(SignAssembly assembly)
        {
            int rows = 0;
            for (int row = 0; row < 5; row++)
            {
                if (assembly.Panels.Where(a => a.Row == row).Where(a => a.Front == true).Count() != 0)
                    rows++;
            }
            return rows;
        }

        private static int GetNumberOfBackRows(SignAssembly assembly)
        {
            int rows = 0;
            for (int row = 0; row < 5; row++)
            {
                if (assembly.Panels.Where(a => a.Row == row).Where(a => a.Front == false).Count() != 0)
                    rows++;
            }
            return rows;
        }

        private static int GetAssemblyTotalRows(SignAssembly assembly)
        {
            return GetNumberOfBackRows(assembly) + GetNumberOfFrontRows(assembly);
        }
        /// <summary>
        /// Assigns placement points row by row. Back rows stack upwards from 0: heightLast grows by
        /// each row's tallest back panel plus a gap, so back panels get positive Y. Front rows then
        /// restart from 0 and stack downwards to negative Y.
        /// </summary>
        private static void SetPanelSpacing(ref SignAssembly assembly)
        {
            // overallWidth starts as the widest row, which lines up the outer edges of all rows
            // for left or right justification.
            overallWidth = GetAssemblyWidth(assembly);
            double totalHeight = GetAssemblyHeight(assembly);
            int numOfRows = GetAssemblyTotalRows(assembly);
            heightLast = 0;
            #region Back
            for (int row = 0; row < 5; row++)
            {
                if (assembly.Panels.Where(a => a.Row == row).Where(a => a.Front == false).Count() == 0)
                {
                    continue;
                }
                // For centre justification overallWidth is replaced by this row's own width, so
                // Point0X starts the row at minus half its width and each row is centred on 0.
                // Example: a row 5 wide gets its first panel's left edge at -2.5 even when another
                // row is 7.05 wide.
                if (IsCenterJustified)
                {
                    double absoluteWidth = 0;
                    List<SignPanel> panels = assembly.Panels.Where(a => a.Row == row).Where(a => a.Front == false).OrderBy(a => a.Column).ToList();
                    foreach (SignPanel sp in panels)
                    {
                        absoluteWidth += (sp.BlockExtents.High.X - sp.BlockExtents.Low.X);
                        absoluteWidth += GapWidth;
                    }
                    absoluteWidth -= GapWidth;
                    overallWidth = absoluteWidth;
                }
                // Example: back row 0 with a tallest panel of 2, front rows present and a
                // front-back gap of 0.5 gives Y = 2 + 0.25 = 2.25; a back row 1 with a tallest
                // panel of 1.5 and a row gap of 0.05 then sits at 2.25 + 1.5 + 0.05 = 3.8.
                heightLast += maxBackRowHeights[row];
                // Only row 0 adds half the front-back gap, and only when the other face has rows;
                // the front side subtracts the other half, so the faces are a whole gap apart. Any
                // other row adds the row gap, including the first back row placed when row 0 is
                // empty.
                if (row == 0)
                {
                    if(GetNumberOfFrontRows(assembly) > 0)
                        heightLast += 0.5 * GapFrontBack;
                }
                else
                {
                    heightLast += GapHeight;
                }
                processFront = false;
                if (IsRightJustified)
                {
                    PointBuilderRight(assembly, row);
                }
                else
                {
                    PointBuilder(assembly, row);
                }
            }
            #endregion
            #region Front
            // Front rows restart at 0 and subtract heights and gaps, so they grow downwards with Y
            // equal to minus the running sum.
            heightLast = 0;
            for (int row = 0; row < 5; row++)
            {
                if (assembly.Panels.Where(a => a.Row == row).Where(a => a.Front == true).Count() == 0)
                {
                    continue;
                }
                if (IsCenterJustified)
                {
                    double absoluteWidth = 0;
                    List<SignPanel> panels = assembly.Panels.Where(a => a.Row == row).Where(a => a.Front == true).OrderBy(a => a.Column).ToList();
                    foreach (SignPanel sp in panels)
                    {
                        absoluteWidth += (sp.BlockExtents.High.X - sp.BlockExtents.Low.X);
                        absoluteWidth += GapWidth;
                    }
                    absoluteWidth -= GapWidth;
                    overallWidth = absoluteWidth;
                }
                // Example: front row 0 with a tallest panel of 1.2 and half a front-back gap of
                // 0.25 sits at Y = -1.45.
                heightLast -= maxFrontRowHeights[row];
                if (row == 0)
                {
                    if(GetNumberOfBackRows(assembly) > 0)
                        heightLast -= 0.5 * GapFrontBack;
                }
                else
                {
                    heightLast -= GapHeight;
                }
                // processFront is set before the point builders run so that
                // GetSignPanelsInCurrentRow returns front-face panels.
                processFront = true;
                if (IsRightJustified)
                {
                    PointBuilderRight(assembly, row);
                }
                else
                {
                    PointBuilder(assembly, row);
                }
            }
            #endregion
        }
        #endregion
        #region Private

        /// <summary>
        /// Lays out an assembly's panels. The order matters: cell libraries are attached, each
        /// panel's BlockExtents is read from its cell, the per-row maximum heights are built from
        /// those extents, the shared layout fields are zeroed, and only then does SetPanelSpacing
        /// use them all. A null assembly or one with no panels changes nothing.
        /// </summary>
        public static void UpdateSignAssemblyLayout(SignAssembly assembly)
        {
            try
            {
                if (assembly == null || assembly.Panels.Count == 0)
                {
                    return;
                }

                BuildSignCells c = new BuildSignCells();
                c.AttachCellLibraries(assembly);

                foreach (SignPanel panel in assembly.Panels)
                {
                    // If one panel's cell cannot be read, SetPanelExtents rethrows, the loop stops
                    // and the catch below logs it, so no placement points are computed in this
                    // call.
                    SetPanelExtents(panel, ORDSignsApp.microstation);
                }
                SetMaxRowHeightBack(ref assembly);
                SetMaxRowHeightFront(ref assembly);
                heightLast = (0);
                panelWidth = (0);
                halfHeight = (0);

                SetPanelSpacing(ref assembly);
            }
            catch (Exception ex)
            {
                ORDSignsApp.LogEx(ex);
            }
        }
        /// <summary>
        /// Stores the range of the panel's cached cell element as its BlockExtents. Any failure is
        /// logged and then rethrown so the caller decides whether to stop; true is returned only on
        /// success.
        /// </summary>
        private static bool SetPanelExtents(SignPanel panel, Application oMSApp)
        {
            try
            {
                Bentley.Interop.MicroStationDGN.CellElement pCellElement = CellCache.GetCellElement(panel);
                panel.BlockExtents = pCellElement.Range;
                return true;            
            }
            catch (Exception ex)
            {
                ORDSignsApp.LogEx(ex);
                throw;
            }
        }
        /// <summary>
        /// Initialised once with a new AlignmentSelection, so reading it before any assignment
        /// gives an object rather than null.
        /// </summary>
        public static AlignmentSelection AlignmentSelection { get; set; } = new AlignmentSelection();

        #endregion
    }
}
