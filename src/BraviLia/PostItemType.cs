/*
 * Wraps the "SignPostIT" item type in the library "SignITL" for a sign post element, exposing its
 * fields as string properties read and written by name through the base class. Attach applies the
 * item type and fills pay item, installation and block data from the post of
 * PeltelinSigns.CurAssembly. The station label, assembly name and alignment name come from the
 * caller. AssemblyDisplayName builds a caption from the assembly, alignment and station.
 */
using Bentley.DgnPlatformNET.Elements;
using SignsCommon;
using mstn = Bentley.Interop.MicroStationDGN;

namespace BraviLia
{
    public class PostItemType : BaseItemType
    {
        /// <summary>
        /// A settable static whose value is read when each instance is created, so a change affects
        /// only instances built later.
        /// </summary>
        public static string StaticTypeName { get; set; } = "SignPostIT";

        public override string LibraryName { get; set; } = "SignITL";
        public override string TypeName { get; set; } = StaticTypeName;
        public string PayItemNumber { get => this.GetPropertyValue("PayItemNumber"); set => this.SetPropertyValue("PayItemNumber", value); }
        public string PayItemDescription { get => this.GetPropertyValue("PayItemDescription"); set => this.SetPropertyValue("PayItemDescription", value); }
        public string UnitOfMeasure { get => this.GetPropertyValue("UnitOfMeasure"); set => this.SetPropertyValue("UnitOfMeasure", value); }

        public string AssemblyName { get => this.GetPropertyValue("AssemblyName"); set => this.SetPropertyValue("AssemblyName", value); }
        public string Installation { get => this.GetPropertyValue("Installation"); set => this.SetPropertyValue("Installation", value); }
        public string Mounting { get => this.GetPropertyValue("Mounting"); set => this.SetPropertyValue("Mounting", value); }
        public string State { get => this.GetPropertyValue("State"); set => this.SetPropertyValue("State", value); }
        public string SignType { get => this.GetPropertyValue("SignType"); set => this.SetPropertyValue("SignType", value); }
        public string Option { get => this.GetPropertyValue("Option"); set => this.SetPropertyValue("Option", value); }
        public string BlockName { get => this.GetPropertyValue("BlockName"); set => this.SetPropertyValue("BlockName", value); }
        public string Station { get => this.GetPropertyValue("Station"); set => this.SetPropertyValue("Station", value); }
        public string Alignment { get => this.GetPropertyValue("Alignment"); set => this.SetPropertyValue("Alignment", value); }
        public string DesignNotes { get => this.GetPropertyValue("DesignNotes"); set => this.SetPropertyValue("DesignNotes", value); }
        public string ConstructionRemarks { get => this.GetPropertyValue("ConstructionRemarks"); set => this.SetPropertyValue("ConstructionRemarks", value); }
        /// <summary>
        /// Example: AssemblyName "A1", Alignment "L1" and Station "S1" give "A1 (L1 : S1)". With
        /// only the alignment set, the result is "A1 (L1)". With no alignment, the result is "A1",
        /// even when a station is set.
        /// </summary>
        public string AssemblyDisplayName
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(Alignment) && !string.IsNullOrWhiteSpace(Station))
                {
                    return string.Format("{0} ({1} : {2})", AssemblyName, Alignment, Station);
                }

                if (!string.IsNullOrWhiteSpace(Alignment))
                {
                    return string.Format("{0} ({1})", AssemblyName, Alignment);
                }

                return AssemblyName;
            }
        }
        public PostItemType(Element element) : base(element)
        {
        }

        public PostItemType(mstn.Element element) : base(element)
        {
        }

        public void Attach(string stationLabel, string assemblyName, string alignmentName)
        {
            Attach();

            // The post data comes from the current assembly, which must be set before Attach is
            // called.
            SignPost signPost = PeltelinSigns.CurAssembly.Post;

            PayItemNumber = signPost.PayName;
            PayItemDescription = signPost.PayItem;
            // The unit of measure is set to "EA" for every post.
            UnitOfMeasure = "EA";

            AssemblyName = assemblyName;
            Installation = signPost.Installation;
            Mounting = signPost.Mounting;
            State = signPost.State;
            SignType = signPost.SignType;
            Option = signPost.Option;
            BlockName = signPost.BlockName;
            // The caller's station label is stored as given.
            Station = stationLabel;

            Alignment = alignmentName;

            // The two note fields are cleared on every Attach.
            DesignNotes = string.Empty;
            ConstructionRemarks = string.Empty;
        }
    }
}
