/*
 * Wraps an element's "SignLabelIT" item type in the library "SignITL". It stores an ID, a type
 * string and a has-shape string, and derives three flags from the type. Attach applies the item
 * type first and then writes the three values.
 */
using mstn = Bentley.Interop.MicroStationDGN;
using Bentley.DgnPlatformNET.Elements;
using System;

namespace BraviLia
{
    public class LabelItemType : BaseItemType
    {

        /// <summary>
        /// The Is*Label flags compare Type to these exact strings with ordinal, case-sensitive
        /// equality, so a type of "post" matches none of them.
        /// </summary>
        public const string TypePost = "POST";
        public const string TypePanel = "PANEL";
        public const string TypePostCount = "POSTCOUNT";

        public override string LibraryName { get; set; } = "SignITL";
        public override string TypeName { get; set; } = "SignLabelIT";
        public string Id { get => this.GetPropertyValue("Id"); set => this.SetPropertyValue("Id", value); }
        public string Type { get => this.GetPropertyValue("Type"); set => this.SetPropertyValue("Type", value); }
        /// <summary>
        /// Kept as text; callers pass the string that is stored.
        /// </summary>
        public string HasShape { get => this.GetPropertyValue("HasShape"); set => this.SetPropertyValue("HasShape", value); }
        public bool IsPostLabel { get => Type == TypePost; }
        public bool IsPanelLabel { get => Type == TypePanel; }
        public bool IsPostCountLabel { get => Type == TypePostCount; }

        public LabelItemType(Element element) : base(element)
        {
        }

        public LabelItemType(mstn.Element element) : base(element)
        {
        }

        /// <summary>
        /// The panel element ID passed in is stored in Id, and type should be one of the constants
        /// above for a flag to be true.
        /// </summary>
        public void Attach(string panelElementId, string hasShape, string type)
        {
            Attach();

            Id = panelElementId;
            Type = type;
            HasShape = hasShape;
        }
    }
}
