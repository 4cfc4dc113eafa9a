/*
 * Wraps an element's "SignShapesIT" item type in the library "SignITL", holding only a LabelId
 * string read and written by name through the base class. Attach applies the item type first and
 * then stores the given label ID.
 */
using Bentley.DgnPlatformNET.Elements;
using mstn = Bentley.Interop.MicroStationDGN;

namespace BraviLia
{
    public class ShapeItemType : BaseItemType
    {
        public override string LibraryName { get; set; } = "SignITL";
        public override string TypeName { get; set; } = "SignShapesIT";
        public string LabelId { get => this.GetPropertyValue("LabelId"); set => this.SetPropertyValue("LabelId", value); }

        public ShapeItemType(Element element) : base(element)
        {

        }

        public ShapeItemType(mstn.Element element) : base(element)
        {

        }

        public void Attach(string labelId)
        {
            Attach();

            LabelId = labelId;
        }
    }
}
