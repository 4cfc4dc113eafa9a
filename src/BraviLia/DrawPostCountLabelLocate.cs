/*
 * Runs as a MicroStation locate command. Start shows the name and prompt. LocateFilter admits only
 * cells that carry an assembly or post item type. Accept resolves the pick to an assembly, counts
 * its posts and places the text through SignLabel.Place. Accept and LocateFailed both restart the
 * locate with this same object, so picking goes on until another command replaces it.
 */
using System;
using Bentley.Interop.MicroStationDGN;

namespace BraviLia
{
    /// <summary>
    /// Locate command that labels a picked assembly, or the assembly of a picked post, with its
    /// number of posts.
    /// </summary>
    internal class DrawPostCountLabelLocate : ILocateCommandEvents
    {
        public void Accept(Element Element, ref Point3d Point, View View)
        {
            try
            {
                long id = Element.ID64;
                var picked = ElementUtility.FindElementById(id);
                var assembly = picked;
                if (!SignsItemTypeLibrary.IsAssemblyElement(picked))
                {
                    // A post's assembly is found from the post element first and then by the
                    // AssemblyName on its item type; either lookup may give null.
                    assembly = PeltelinSigns.FindAssemblyFromPostElement(picked) ?? ElementUtility.FindAssemblyByName(new PostItemType(picked).AssemblyName);
                }
                // A post with no assembly counts alone.
                int count = assembly == null ? 1 : PeltelinSigns.FindAllPostsFromAssemblyElement(assembly).Count;

                // Count 1 gives "1 POST" and 3 gives "3 POSTS". The label joins the picked
                // element's graphic group and records the picked element's id, not the assembly's.
                SignLabel.Place(SignLabel.CreateTextNode(new[] { count + (count == 1 ? " POST" : " POSTS") }), Point, View,
                    Dralelin.Properties.Settings.Default.userLabelPostCountLayer, Element.GraphicGroup, id, LabelItemType.TypePostCount);
            }
            catch (Exception ex)
            {
                ORDSignsApp.LogEx(ex);
            }
            // The command stays on to label the next assembly.
            ORDSignsApp.microstation.CommandState.StartLocate(this);
        }

        public void LocateFailed()
        {
            ORDSignsApp.microstation.CommandState.StartLocate(this);
        }

        public void LocateFilter(Element Element, ref Point3d Point, ref bool Accepted)
        {
            Accepted = Element.IsCellElement() && (SignsItemTypeLibrary.IsAssemblyElement(Element) || SignsItemTypeLibrary.IsPostElement(Element));
        }

        public void LocateReset()
        {
        }

        public void Cleanup()
        {
        }

        public void Start()
        {
            ORDSignsApp.microstation.ShowCommand("Label Post Count");
            ORDSignsApp.microstation.ShowPrompt("Select Assembly or Post");
        }

        public void Dynamics(ref Point3d Point, View View, MsdDrawingMode DrawMode)
        {
        }
    }
}
