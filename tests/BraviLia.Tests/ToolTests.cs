/*
 * Tests the Tools and Settings tab commands: connectors, removing alignment association,
 * annotation scale, station and pay item updates, copying assemblies, moving reference
 * attachments, label clean-up and cell validation. Helpers place assemblies, posts and labels with
 * the same commands the placement tests use, then find elements by the values of their SignITL
 * items instead of through the item type wrappers. Some tests replay tab handlers here step by
 * step, so they depend on the same static settings and application state that TestDrawing.Open
 * prepares.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;
using Bentley.StandIn;
using Dralelin.Properties;
using Xunit;

namespace BraviLia.Tests
{
    /// <summary>The Tools and Settings tab.</summary>
    public class ToolTests
    {
        /// <summary>Places an R1-1 assembly at (x, y) and its post at (px, py) with the placement
        /// commands; with an alignment, the post is placed along it (its first segment picked).</summary>
        static (ElementData Assembly, ElementData Post) Place(string name, double x, double y, double px, double py, AlignmentData alignment = null)
        {
            // Unlike the placement tests, this helper sends no motion before the data points.
            TestDrawing.NewAssembly(name, "R1-1");
            PeltelinSigns.IsPlacementCmd = true;
            ORDSignsApp.microstation.CommandState.StartPrimitive(new DrawSignPanels());
            Host.DataPoint(x, y);
            // The panel command leaves IsPlacementCmd false, so it is set again before the post
            // command starts.
            PeltelinSigns.IsPlacementCmd = true;
            if (alignment == null)
            {
                ORDSignsApp.microstation.CommandState.StartPrimitive(new DrawSignPost());
            }
            else
            {
                ORDSignsApp.microstation.CommandState.StartLocate(new DrawPostAlignmentLocate());
                // With an alignment, the same point is used both to pick the alignment and as the
                // post's data point.
                Host.Pick(alignment.Elements[0].Id, px, py);
            }
            Host.DataPoint(px, py);
            // Single on both lookups requires the name to appear on exactly one assembly and one
            // post.
            return (ElementsWithItem("SignAssemblyIT", "Name", name).Single(), ElementsWithItem("SignPostIT", "AssemblyName", name).Single());
        }

        /// <summary>Places a "Panel and Post Combined" R1-1 assembly at (x, y) along an alignment on y = 0.</summary>
        static ElementData PlaceCombined(string name, double x, double y, AlignmentData alignment)
        {
            TestDrawing.NewAssembly(name, "R1-1").Structure = "Panel and Post Combined";
            PeltelinSigns.IsPlacementCmd = true;
            ORDSignsApp.microstation.CommandState.StartLocate(new DSPAlignmentLocate());
            // The pick at (x, 0) only lies on the alignment when the alignment runs along y = 0.
            Host.Pick(alignment.Elements[0].Id, x, 0);
            Host.DataPoint(x, y);
            return ElementsWithItem("SignAssemblyIT", "Name", name).Single();
        }

        /// <summary>Labels the post at (x, y) with the Labels tab's post label command.</summary>
        static ElementData LabelPost(ElementData post, double x, double y)
        {
            ORDSignsApp.microstation.CommandState.StartLocate(new DrawPostLabelLocate());
            Host.Pick(post.Id, x, y);
            // Last returns the final label carrying the post's id, because a post can carry more
            // than one label, such as a post-count label and a post label.
            return ElementsWithItem("SignLabelIT", "Id", post.Id.ToString()).Last();
        }

        /// <summary>The elements of the model (default: active) with the item type whose property has the value.</summary>
        static ElementData[] ElementsWithItem(string itemType, string property = null, string value = null, ModelData model = null) =>
            (model ?? Host.ActiveModel).Elements.Where(e => e.FindItem("SignITL", itemType) is CustomItemData i
                && (property == null || (i.Values.TryGetValue(property, out var v) && v == value))).ToArray();

        /// <summary>
        /// Value requires the element to carry both the item and the property; otherwise the lookup
        /// throws.
        /// </summary>
        static string Value(ElementData e, string itemType, string property) => e.FindItem("SignITL", itemType).Values[property];

        /// <summary>
        /// Exactly one text line may start with "STA.", or Single throws.
        /// </summary>
        static string StationLine(ElementData label) => label.TextLines.Single(l => l.StartsWith("STA."));

        [Fact]
        public void ConnectDrawsALineFromTheAssemblyToThePost()
        {
            TestDrawing.Open();
            // With connect-on-place off, no connector exists until DrawConnector draws one.
            Settings.Default.userConnectOnPlace = false;
            var (assembly, post) = Place("SGN-001", 0, 0, 0, -10);
            Assert.Empty(ElementsWithItem("SignConnectorIT"));

            // The assembly is picked first and the post second; they become the connector's source
            // and target.
            ORDSignsApp.microstation.CommandState.StartLocate(new DrawConnector());
            Host.Pick(assembly.Id, 0, 0);
            Host.Pick(post.Id, 0, -10);

            var connector = ElementsWithItem("SignConnectorIT").Single();
            Assert.Equal(assembly.Id.ToString(), Value(connector, "SignConnectorIT", "SourceItemId"));
            Assert.Equal(post.Id.ToString(), Value(connector, "SignConnectorIT", "TargetItemId"));
            // The connector joins the assembly's graphic group.
            Assert.Equal(assembly.GraphicGroup, connector.GraphicGroup);
        }

        [Fact]
        public void RemoveAssociationEmptiesThePickedPostsOrAssemblysAlignment()
        {
            TestDrawing.Open();
            var cl = Host.AddAlignment(Host.ActiveModel, "CL", AlignmentSegment.Line(new DPoint3d(0, 0, 0), new DPoint3d(100, 0, 0)));
            var (assembly, post) = Place("SGN-001", 30, 10, 30, -5, cl);
            // The assembly was placed at a point and only the post along cl, so the assembly's
            // alignment is written directly here.
            new AssemblyItemType(Element.FromStandIn(assembly)).Alignment = "CL";
            Assert.Equal("CL", Value(post, "SignPostIT", "Alignment"));

            ORDSignsApp.microstation.CommandState.StartLocate(new RemoveAlignmentName());
            // Each pick clears only the picked element: the assembly keeps "CL" until it is picked
            // too.
            Host.Pick(post.Id, 30, -5);
            Assert.Equal("", Value(post, "SignPostIT", "Alignment"));
            Assert.Equal("CL", Value(assembly, "SignAssemblyIT", "Alignment"));
            Host.Pick(assembly.Id, 30, 10);
            Assert.Equal("", Value(assembly, "SignAssemblyIT", "Alignment"));
        }

        /// <summary>DoWorkMatchScale's steps (a private method of the WPF tab), as it does them.</summary>
        static void MatchScale()
        {
            foreach (Element element in ORDSignsApp.GetActiveDgnModel().GetGraphicElements())
            {
                if (SignsItemTypeLibrary.IsAssemblyElement(element))
                {
                    // ele is a copy read through the element ref before the transform, and it is
                    // passed as the element to replace in ReplaceInModel.
                    Element ele = Element.GetFromElementRef(element.GetNativeElementRef());
                    if (element is CellHeaderElement cell)
                    {
                        DVector3d scale = cell.Scale;
                        DPoint3d origin = new DPoint3d(0, 0, 0);
                        cell.GetTransformOrigin(out origin);
                        double fac = 1;
                        // The factor is the annotation scale divided by the cell's x scale: x
                        // scale 1 with annotation scale 2 gives 2. At x scale 1e-5 or below the
                        // factor stays 1, so there is no division by a value near zero.
                        if (scale.X > 1e-5)
                        {
                            fac = PeltelinSigns.GetAnnoScale / scale.X;
                        }
                        // The uniform scale uses the cell origin as its fixed point, so the origin
                        // does not move.
                        element.ApplyTransform(new Bentley.DgnPlatformNET.TransformInfo(DTransform3d.FromUniformScaleAndFixedPoint(origin, fac)));
                        element.ReplaceInModel(ele);
                        // The old connector is removed, and a new one is drawn only when a post
                        // with the assembly name exists, so the connector id changes.
                        PeltelinSigns.RemoveConnector(cell);
                        string asmName = PeltelinSigns.GetAssemblyNameFromAssembly(cell);
                        Element post = PeltelinSigns.FindPostFromAssemblyName(asmName);
                        if (post != null)
                        {
                            // Both elements are fetched again by id through the interop model,
                            // whose cell elements DrawConnectorLine takes.
                            var ec = ORDSignsApp.microstation.ActiveModelReference.GetElementByID64((long)element.ElementId);
                            var ep = ORDSignsApp.microstation.ActiveModelReference.GetElementByID64((long)post.ElementId);
                            PlacementGuide.DrawConnectorLine(ec.AsCellElement(), ep.AsCellElement(), asmName, false, ec.GraphicGroup);
                        }
                    }
                }
            }
        }

        [Fact]
        public void MatchAnnotationScaleScalesTheAssemblyAboutItsOriginAndRedrawsItsConnector()
        {
            TestDrawing.Open();
            var (assembly, post) = Place("SGN-001", 5, 5, 5, -10);
            var oldConnector = ElementsWithItem("SignConnectorIT").Single();
            DRange3d before = assembly.Range;
            // The assembly starts at scale 1, so annotation scale 2 gives a factor of 2.
            Host.ActiveModel.AnnotationScale = 2;

            MatchScale();

            Assert.Equal(2, assembly.Scale.X, 6);
            Assert.Equal(new DPoint3d(5, 5, 0), assembly.Origin);
            // The x extent of the range doubles with the scale.
            Assert.Equal(2 * (before.High.X - before.Low.X), assembly.Range.High.X - assembly.Range.Low.X, 6);
            var connector = ElementsWithItem("SignConnectorIT").Single();
            Assert.NotEqual(oldConnector.Id, connector.Id);
            Assert.Equal(post.Id.ToString(), Value(connector, "SignConnectorIT", "TargetItemId"));
        }

        [Fact]
        public void UpdateStationKeyinRewritesTheStationAndLabelOfAPostWhoseAlignmentMoved()
        {
            TestDrawing.Open();
            var cl = Host.AddAlignment(Host.ActiveModel, "CL", AlignmentSegment.Line(new DPoint3d(0, 0, 0), new DPoint3d(100, 0, 0)));
            var (_, post) = Place("SGN-001", 30, 10, 30, -5, cl);
            // A post-count label placed before the post label carries the post's id too.
            ORDSignsApp.microstation.CommandState.StartLocate(new DrawPostCountLabelLocate());
            Host.Pick(post.Id, 30, -25);
            var label = LabelPost(post, 30, -15);
            Assert.StartsWith("0+30", Value(post, "SignPostIT", "Station"));
            Assert.StartsWith("STA. 0+30", StationLine(label));
            // A post whose association was removed.
            var (_, unassociated) = Place("SGN-002", 60, 10, 60, -5, cl);
            var unassociatedLabel = LabelPost(unassociated, 60, -15);
            ORDSignsApp.microstation.CommandState.StartLocate(new RemoveAlignmentName());
            Host.Pick(unassociated.Id, 60, -5);

            // Shifting the alignment by -20 in x moves its start to (-20, 0), so the post at x =
            // 30 is now 50 along it, giving 0+50.
            cl.Elements[0].Transform(DTransform3d.FromTranslation(new DVector3d(-20, 0, 0)));
            Host.RunKeyin("BRAVILIA UPDATE STATION");

            Assert.StartsWith("0+50", Value(post, "SignPostIT", "Station"));
            Assert.StartsWith("STA. 0+50", StationLine(label));
            // The post whose association was removed keeps an empty station, and its label reads
            // "STA. N/A".
            Assert.Equal("", Value(unassociated, "SignPostIT", "Station"));
            Assert.Equal("STA. N/A", StationLine(unassociatedLabel));
        }

        [Fact]
        public void UpdatePayItemsTakesThePayItemOfTheCatalogPost()
        {
            TestDrawing.Open();
            var (_, post) = Place("SGN-001", 0, 0, 0, -10);
            // A drawing placed with an older catalog:
            _ = new PostItemType(Element.FromStandIn(post)) { PayItemNumber = "700-0-00", PayItemDescription = "OLD" };

            UpdatePost.UpdatePayItemsInDrawing();

            Assert.Equal("700-1-11", Value(post, "SignPostIT", "PayItemNumber"));
            Assert.Equal("SINGLE POST SIGN, F&I GROUND MOUNT, UP TO 12 SF", Value(post, "SignPostIT", "PayItemDescription"));
        }

        [Fact]
        public void ChangeAlignmentWritesTheNewAlignmentAndStationToTheAssemblyAndPost()
        {
            TestDrawing.Open();
            var cl = Host.AddAlignment(Host.ActiveModel, "CL", AlignmentSegment.Line(new DPoint3d(0, 0, 0), new DPoint3d(100, 0, 0)));
            // cl2 starts at x = 10, so the post at x = 30 lands at station 20 and the combined
            // cell at x = 60 lands at station 50.
            var cl2 = Host.AddAlignment(Host.ActiveModel, "CL2", AlignmentSegment.Line(new DPoint3d(10, -50, 0), new DPoint3d(110, -50, 0)));
            var (assembly, post) = Place("SGN-001", 30, 10, 30, -5, cl);

            // The tool takes two picks: first the assembly, then the new alignment.
            ChangeAlignmentTool.InstallNewInstance();
            Host.Pick(assembly.Id, 30, 10);
            Host.Pick(cl2.Elements[0].Id, 40, -50);

            Assert.Equal("CL2", Value(assembly, "SignAssemblyIT", "Alignment"));
            Assert.Equal("CL2", Value(post, "SignPostIT", "Alignment"));
            Assert.StartsWith("0+20", Value(post, "SignPostIT", "Station"));

            // A combined cell carries both items.
            var combined = PlaceCombined("SGN-002", 60, 10, cl);
            ChangeAlignmentTool.InstallNewInstance();
            Host.Pick(combined.Id, 60, 10);
            Host.Pick(cl2.Elements[0].Id, 70, -50);
            Assert.Equal("CL2", Value(combined, "SignAssemblyIT", "Alignment"));
            // On a combined cell, the assembly item and the post item are both updated.
            Assert.Equal("CL2", Value(combined, "SignPostIT", "Alignment"));
            Assert.StartsWith("0+50", Value(combined, "SignPostIT", "Station"));
        }

        [Fact]
        public void CopyAssemblyPlacesACopyUnderTheNextName()
        {
            TestDrawing.Open();
            var (assembly, post) = Place("SGN-001", 0, 0, 0, -10);
            // A label is added so the test can check that the copy gets a label for its own post.
            LabelPost(post, 0, -20);

            CopyAssemblyTool.InstallNewInstance();
            Host.Pick(assembly.Id, 0, 0);
            Host.Motion(50, 0);
            Host.DataPoint(50, 0);

            // The copy takes the next name after SGN-001, which is SGN-002.
            var copy = ElementsWithItem("SignAssemblyIT", "Name", "SGN-002").Single();
            Assert.Equal(50, copy.Origin.X, 6);
            Assert.Equal(assembly.Children.Count(c => c.FindItem("SignITL", "SignPanelIT") != null),
                copy.Children.Count(c => c.FindItem("SignITL", "SignPanelIT") != null));
            var copiedPost = ElementsWithItem("SignPostIT", "AssemblyName", "SGN-002").Single();
            Assert.Equal(50, copiedPost.Origin.X, 6);
            Assert.Single(ElementsWithItem("SignLabelIT", "Id", copiedPost.Id.ToString()));
            var connector = ElementsWithItem("SignConnectorIT", "SourceItemId", copy.Id.ToString()).Single();
            Assert.Equal(copiedPost.Id.ToString(), Value(connector, "SignConnectorIT", "TargetItemId"));
            // Two connectors exist in total: the original's and the copy's.
            Assert.Equal(2, ElementsWithItem("SignConnectorIT").Length);
        }

        [Fact]
        public void CopyFindsAPostWithoutAConnectorByNameAndCopiesNothingFromIt()
        {
            TestDrawing.Open();
            Settings.Default.userConnectOnPlace = false;
            var (assembly, post) = Place("SGN-001", 0, 0, 0, -10);
            var label = LabelPost(post, 0, -20);
            // A connector of an older version, without ids.
            var older = Host.ActiveModel.Add(new ElementData { Kind = ElementKind.Line, Points = { new DPoint3d(0, 0, 0), new DPoint3d(0, -10, 0) } });
            var olderConnector = new ConnectorItemType(Element.FromStandIn(older));
            olderConnector.Attach();
            olderConnector.AssemblyName = "SGN-001";

            // Neither the post nor its label leads to an assembly.
            foreach (var picked in new[] { post, label })
            {
                // The tool is installed again for each pick, and a data point after picking the
                // post or its label must leave one assembly only.
                CopyAssemblyTool.InstallNewInstance();
                Host.Pick(picked.Id, 0, -10);
                Host.DataPoint(50, -10);
                Assert.Single(ElementsWithItem("SignAssemblyIT"));
            }

            // Picking the assembly then copies it, finding the post by name because the connector
            // carries no ids.
            CopyAssemblyTool.InstallNewInstance();
            Host.Pick(assembly.Id, 0, 0);
            Host.Motion(50, 0);
            Host.DataPoint(50, 0);

            // The copied post moves by the same 50 in x as the assembly.
            Assert.Equal(50, ElementsWithItem("SignPostIT", "AssemblyName", "SGN-002").Single().Origin.X, 6);
        }

        [Fact]
        public void CopyAcrossTheRoadLandsAtTheCursorTurnedToTheRoad()
        {
            TestDrawing.Open();
            var cl = Host.AddAlignment(Host.ActiveModel, "CL", AlignmentSegment.Line(new DPoint3d(0, 0, 0), new DPoint3d(400, 0, 0)));
            TestDrawing.NewAssembly("SGN-001", "R1-1");
            // The assembly is placed at y = 12 and the post at y = 6, both at station 60.
            foreach (var (command, y) in new[] { (new DSPAlignmentLocate(), 12.0), (new DrawPostAlignmentLocate(), 6.0) })
            {
                PeltelinSigns.IsPlacementCmd = true;
                ORDSignsApp.microstation.CommandState.StartLocate(command);
                Host.Pick(cl.Elements[0].Id, 60, 0);
                Host.DataPoint(60, y);
            }
            var post = ElementsWithItem("SignPostIT").Single();
            // A post label with its shape, whose cell origin is at (0, 0).
            var setting = PeltelinSigns.labelSettings.SignLabelSettings[0];
            // Shapes is changed only for this label and restored in finally, because the label
            // settings are shared static state.
            setting.Shapes = true;
            try
            {
                LabelPost(post, 60, 2);
            }
            finally
            {
                setting.Shapes = false;
            }

            CopyAssemblyTool.InstallNewInstance();
            // The post is picked at its own position, and the cursor is then moved across the road
            // to y = -6.
            Host.Pick(post.Id, 60, 6);
            Host.Motion(300, -6);
            Host.DataPoint(300, -6);

            // The picked post at the cursor, the assembly beyond it, facing away from the road.
            var copy = ElementsWithItem("SignAssemblyIT", "Name", "SGN-002").Single();
            var copiedPost = ElementsWithItem("SignPostIT", "AssemblyName", "SGN-002").Single();
            Assert.Equal((300.0, -6.0), (Math.Round(copiedPost.Origin.X, 6), Math.Round(copiedPost.Origin.Y, 6)));
            // The post lands at the cursor, and the assembly keeps its 6-unit offset beyond it,
            // now on the other side: from -6 to -12.
            Assert.Equal((300.0, -12.0), (Math.Round(copy.Origin.X, 6), Math.Round(copy.Origin.Y, 6)));
            // The cell's x axis becomes (0, -1), pointing away from the road on the negative side.
            Assert.Equal(-1, copy.Rotation.Multiply(new DVector3d(1, 0, 0)).Y, 6);
        }

        [Fact]
        public void CopyingACombinedAssemblyMakesOneCellWithItsPostItem()
        {
            TestDrawing.Open();
            var cl = Host.AddAlignment(Host.ActiveModel, "CL", AlignmentSegment.Line(new DPoint3d(0, 0, 0), new DPoint3d(100, 0, 0)));
            var combined = PlaceCombined("SGN-001", 30, 10, cl);

            CopyAssemblyTool.InstallNewInstance();
            Host.Pick(combined.Id, 30, 10);
            Host.Motion(50, 10);
            Host.DataPoint(50, 10);

            // The copy is one more assembly cell, with no separate post element.
            Assert.Equal(2, ElementsWithItem("SignAssemblyIT").Length);
            var copy = ElementsWithItem("SignAssemblyIT", "Name", "SGN-002").Single();
            Assert.Equal("SGN-002", Value(copy, "SignPostIT", "AssemblyName"));
            Assert.StartsWith("0+50", Value(copy, "SignPostIT", "Station"));
            // Neither the original nor the copy is a separate post, so no connector is drawn.
            Assert.Empty(ElementsWithItem("SignConnectorIT"));
        }

        [Fact]
        public void MoveReferenceAttachmentMovesItAndRefreshesTheConnector()
        {
            TestDrawing.Open();
            Settings.Default.userConnectOnPlace = false;
            var assembly = Place("SGN-001", 0, 0, 0, -10).Assembly;
            // The posts model lives in the same file and becomes the attached reference below.
            var reference = Host.File.AddModel("Posts");
            Host.File.ActiveModel = reference;
            PeltelinSigns.IsPlacementCmd = true;
            ORDSignsApp.microstation.CommandState.StartPrimitive(new DrawSignPost());
            Host.DataPoint(10, -10);
            // The first model is made active again before the attachment is set up.
            Host.File.ActiveModel = Host.File.Models[0];
            var attachment = new AttachmentData { Model = reference, LogicalName = "ref1", FileName = Host.File.FileName };
            reference.AsAttachment = attachment;
            reference.DefaultLogicalName = "ref1";
            Host.ActiveModel.Attachments.Add(attachment);
            var post = ElementsWithItem("SignPostIT", model: reference).Single();
            ORDSignsApp.microstation.CommandState.StartLocate(new DrawConnector());
            Host.Pick(assembly.Id, 0, 0);
            Host.Pick(post.Id, 10, -10);
            var oldConnector = ElementsWithItem("SignConnectorIT").Single();
            Settings.Default.userConnectOnPlace = true;
            // The connector leads to the referenced post.
            ORDSignsApp.microstation.CommandState.StartLocate(new DrawPostCountLabelLocate());
            Host.Pick(post.Id, 10, -25);
            // The count label on the referenced post reads "1 POST", which shows the connector was
            // followed into the reference.
            Assert.Equal(new[] { "1 POST" }, ElementsWithItem("SignLabelIT").Single().TextLines);

            // Element ids are the file's own: an element of the active file with the post's id
            // does not stop the pick (the connector refresh still finds posts by id alone).
            var sameId = Host.ActiveModel.Add(new ElementData { Kind = ElementKind.Line, Points = { new DPoint3d(90, 0, 0), new DPoint3d(99, 0, 0) } });
            sameId.Id = post.Id;

            MoveReferenceAttachmentTool.InstallNewInstance();
            // The pick is sent to the command directly, because the post lives in the reference
            // model and not in the active one.
            Host.ActiveCommand.Pick(post, new DPoint3d(10, -10, 0));
            Assert.Equal("Select new position data point.", Host.Prompts.Last());
            // The element with the same id is removed after the pick and before the motion and
            // data point.
            Host.ActiveModel.Delete(sameId);
            Host.Motion(20, -15);
            Host.DataPoint(30, -20);

            // The attachment moves from the pick at (10, -10) to the data point at (30, -20), a
            // translation of (20, -10); the motion point is not used.
            Assert.Equal(new DVector3d(20, -10, 0), attachment.ReferenceToMaster.Translation);
            var connector = ElementsWithItem("SignConnectorIT").Single();
            Assert.NotEqual(oldConnector.Id, connector.Id);
            // A connector point below y = -15 shows it now ends at the moved post near (30, -20).
            Assert.Contains(connector.Points, p => p.Y < -15);

            // With the referenced post gone from its file, the connected post left is counted.
            var activePost = ElementsWithItem("SignPostIT").Single();
            ORDSignsApp.microstation.CommandState.StartLocate(new DrawConnector());
            Host.Pick(assembly.Id, 0, 0);
            Host.Pick(activePost.Id, 0, -10);
            // The referenced post is removed from its model only after the connector to the active
            // post is drawn.
            reference.Elements.Remove(reference.Elements.Single(e => e.Id == post.Id));
            ORDSignsApp.microstation.CommandState.StartLocate(new DrawPostCountLabelLocate());
            Host.Pick(activePost.Id, 0, -25);
            Assert.Equal(new[] { "1 POST" }, ElementsWithItem("SignLabelIT", "Id", activePost.Id.ToString()).Single().TextLines);
        }

        [Fact]
        public void CleanUpRemovesLabelsWhoseElementIsGone()
        {
            TestDrawing.Open();
            var (_, post) = Place("SGN-001", 0, 0, 0, -10);
            var (_, livePost) = Place("SGN-002", 50, 0, 50, -10);
            var label = LabelPost(post, 0, -20);
            var liveLabel = LabelPost(livePost, 50, -20);
            using (new SuspendElementEventHandler())
            {
                // The delete happens while element events are suspended, so the post label stays
                // in the model.
                Host.ActiveModel.Delete(post);
            }
            // A label of no element, whose Id the live label's Id contains.
            var orphan = LabelPost(livePost, 60, -20);
            // The orphan's id is the first three characters of the live post's id; removing it
            // must leave liveLabel in place.
            new LabelItemType(Element.FromStandIn(orphan)).Id = livePost.Id.ToString().Substring(0, 3);
            Assert.True(label.InModel);

            // WindowCleanUp.btnCleanUp_Click (WPF), as it does it:
            int count = 0;
            // Each id is checked once thanks to Distinct, and count adds up the labels deleted for
            // each id.
            foreach (long id in PeltelinSigns.GetLabelIdsFromDrawing().Distinct())
            {
                if (ElementUtility.FindElementById(id) == null)
                {
                    count += PeltelinSigns.DeleteLabelIdsFromDrawing(id).Count;
                }
            }

            Assert.False(label.InModel);
            Assert.False(orphan.InModel);
            Assert.True(liveLabel.InModel);
            // Two labels are deleted: the deleted post's label and the orphan.
            Assert.Equal(2, count);
        }

        /// <summary>ToolboxSettings.ValidateCellsAvailable's steps (a private method of the WPF tab,
        /// past its message boxes), as it does them: each catalog panel and post looked up in its
        /// library, Cells.txt written with the counts.</summary>
        static void ValidateCells()
        {
            var catalog = XDocument.Load(ORDSignsApp.appSettings.peltelinXmlDoc.PeltelinSignsXmlDocPath).Root;
            var log = new StringBuilder();
            int good = 0, all = 0;
            foreach (var panel in catalog.Elements("SignPanels").Elements("Class").Elements("Panel"))
            {
                all++;
                string blockName = (string)panel.Attribute("block"), className = (string)panel.Parent.Attribute("name");
                // Guide classes use the custom guide library; every other class uses the panel
                // folder plus the class's library attribute.
                string library = ORDSignsApp.appSettings.UseGuideSign(className) ? Settings.Default.userCustomGuide
                    : Settings.Default.userPanelBlockFolder + (string)panel.Parent.Attribute("library");
                if (Found(library, blockName))
                    good++;
            }
            log.AppendLine("Panel cells passed: " + good + "/" + all).AppendLine("");
            // The counters are reset before the post options are counted.
            good = all = 0;
            foreach (var option in catalog.Elements("SignPosts").Elements("Options").Elements("InstallationMethod").Elements("Mounting").Elements("State").Elements("SignType").Elements("Option"))
            {
                all++;
                if (Found(Settings.Default.userPostBlockLib, (string)option.Attribute("block_name")))
                    good++;
            }
            log.AppendLine("Post cells passed: " + good + "/" + all);
            // The report goes to Cells.txt in the log folder, joined with a backslash.
            File.WriteAllText(ORDSignsApp.log.SignsAppLogFileSpec + "\\" + "Cells.txt", log.ToString());
        }

        static bool Found(string library, string blockName)
        {
            // A missing library file counts as not found, and nothing is attached.
            if (!File.Exists(library))
                return false;
            // The library is attached on every call before the search.
            ORDSignsApp.microstation.AttachCellLibrary(library, Bentley.Interop.MicroStationDGN.MsdConversionMode.msdConversionModePrompt);
            // The block name is searched for among the cells of the attached libraries, using the
            // listed options.
            return ORDSignsApp.microstation.IsCellLibraryAttached && new Bentley.MstnPlatformNET.CellLibraryCollection(
                Bentley.MstnPlatformNET.CellLibraryOptions.ForeignFiles | Bentley.MstnPlatformNET.CellLibraryOptions.Sort |
                Bentley.MstnPlatformNET.CellLibraryOptions.AddReferences).FirstOrDefault(a => a.Name == blockName) != null;
        }

        /// <summary>
        /// The second row swaps in different library files, so fewer cells are found: 4 of 5 panels
        /// and 0 of 4 posts.
        /// </summary>
        [Theory]
        [InlineData("Guide.cel", "Posts.cel", "Panel cells passed: 5/5", "Post cells passed: 4/4")]
        [InlineData("Warning.cel", "Regulatory.cel", "Panel cells passed: 4/5", "Post cells passed: 0/4")]
        public void ValidateCellsCountsTheCatalogCellsFoundInTheirLibraries(string guide, string posts, string panelLine, string postLine)
        {
            TestDrawing.Open();
            Settings.Default.userCustomGuide = Path.Combine(TestDrawing.DataDir, guide);
            Settings.Default.userPostBlockLib = Path.Combine(TestDrawing.DataDir, posts);
            string report = Path.Combine(ORDSignsApp.log.SignsAppLogFileSpec, "Cells.txt");
            // The old report is deleted so the lines read below come from this run.
            File.Delete(report);

            ValidateCells();

            var lines = File.ReadAllLines(report);
            Assert.Contains(panelLine, lines);
            Assert.Contains(postLine, lines);
        }
    }
}
