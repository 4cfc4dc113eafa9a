/*
 * Wraps the custom item of type "SignAssemblyIT" in library "SignITL" that is attached to a sign
 * assembly element. Its string properties pass through the base class accessors, which read and
 * write that item instance. DisplayName builds a label from the assembly name, its alignment and
 * the station of the post found for that name. Attach applies a new item to the element, then
 * fills every property from PeltelinSigns.CurAssembly, a user setting and the given alignment.
 */
using Bentley.DgnPlatformNET.Elements;
using Bentley.DgnPlatformNET.DgnEC;
using Bentley.ECObjects.Instance;
using Bentley.DgnPlatformNET;
using SignsCommon;

namespace BraviLia
{
    public class AssemblyItemType : BaseItemType
    {
        public override string LibraryName { get; set; } = "SignITL";
        public override string TypeName { get; set; } = StaticTypeName;

        public static string StaticTypeName
        {
            get { return "SignAssemblyIT"; }
        }

        public string DisplayName
        {
            get
            {
                using (TimerManager.CreateTimer("AssemblyItemType.DisplayName"))
                {
                    string displayName = string.Empty;

                    string postStation = string.Empty;
                    // The post is looked up by this item's Name. When no post is found,
                    // postStation stays empty and the label falls back to the shorter forms below.
                    Element post = PeltelinSigns.FindPostFromAssemblyName(this.Name);
                    if (post != null)
                        postStation = PeltelinSigns.GetPostStationFromElement(post);

                    // For example, Name "A1", Alignment "ML" and station "10+00" give "A1 (ML :
                    // 10+00)". A station without an alignment gives just "A1".
                    if (!string.IsNullOrWhiteSpace(this.Alignment) && !string.IsNullOrWhiteSpace(postStation))
                        displayName = this.Name + " (" + this.Alignment + " : " + postStation + ")";
                    else if (!string.IsNullOrWhiteSpace(this.Alignment))
                        displayName = this.Name + " (" + this.Alignment + ")";
                    else
                        displayName = this.Name;

                    return displayName;
                }
            }
        }

        public string Name
        {
            get { return GetPropertyValue("Name"); }
            set { SetPropertyValue("Name", value); }
        }

        public string Justify
        {
            get { return GetPropertyValue("Justify"); }
            set { SetPropertyValue("Justify", value); }
        }

        public string Structure
        {
            get { return GetPropertyValue("Structure"); }
            set { SetPropertyValue("Structure", value); }
        }

        public string AssemblyArea
        {
            get { return GetPropertyValue("AssemblyArea"); }
            set { SetPropertyValue("AssemblyArea", value); }
        }

        public string Alignment
        {
            get { return GetPropertyValue("Alignment"); }
            set { SetPropertyValue("Alignment", value); }
        }

        public AssemblyItemType(Bentley.Interop.MicroStationDGN.Element element) : base(element)
        {

        }

        public AssemblyItemType(Bentley.DgnPlatformNET.Elements.Element element) : base(element)
        {
        }

        public void Attach(string alignmentName)
        {
            // This must run first: the setters below write to the applied item that it creates.
            Attach();
            SignAssembly assembly = PeltelinSigns.CurAssembly;

            Name = assembly.Name;
            Justify = Dralelin.Properties.Settings.Default.userJustification;
            Structure = assembly.Structure;
            // The area is stored as text with two decimals, so 3.14159 is written as "3.14".
            AssemblyArea = assembly.Area.ToString("F2");
            Alignment = alignmentName;
        }

    }
}
