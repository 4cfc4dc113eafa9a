/*
 * Checks the label commands of the Labels tab. Each test places one assembly with one panel and
 * its post, starts a label locate command, and picks an element through Host. It then inspects the
 * label, shape and connector elements, which are found by their SignITL item types. The static
 * assembly and post fields are refilled at the start of each test and serve as pick targets. The
 * later tests check that deleting an assembly or post removes its labels and connectors, except
 * while PeltelinSigns.IsPlacementCmd is set.
 */
using System;
using System.Linq;
using Bentley.GeometryNET;
using Bentley.StandIn;
using Xunit;

namespace BraviLia.Tests
{
    public class LabelTests
    {
        /// <summary>
        /// These fields are set only by PlaceAssemblyAndPost and are read by the tests as pick
        /// targets.
        /// </summary>
        static ElementData assembly, post;

        /// <summary>An assembly and its post placed by the placement commands.</summary>
        static void PlaceAssemblyAndPost()
        {
            TestDrawing.Open();
            TestDrawing.NewAssembly("A1", "R1-1");
            // Adds the text style named in the settings to the file, with height 0.5 and width
            // 0.4, so the style the labels use exists.
            Host.File.TextStyles.Add(new TextStyleData { Name = Dralelin.Properties.Settings.Default.userLabelTextStyle, Height = 0.5, Width = 0.4 });
            // The flag is set before each placement start. The last test shows that while it is
            // true, deleting a post leaves its labels and connectors in place.
            PeltelinSigns.IsPlacementCmd = true;
            ORDSignsApp.microstation.CommandState.StartPrimitive(new DrawSignPanels());
            Host.DataPoint(100, 100);
            PeltelinSigns.IsPlacementCmd = true;
            ORDSignsApp.microstation.CommandState.StartPrimitive(new DrawSignPost());
            Host.DataPoint(100, 90);
            // Single fails the setup unless exactly one assembly and one post were placed.
            assembly = TestDrawing.Elements(SignsItemTypeLibrary.IsAssemblyElement).Single();
            post = TestDrawing.Elements(SignsItemTypeLibrary.IsPostElement).Single();
        }

        /// <summary>As btnPanel_Click/btnPost_Click/btnPostCount_Click start it, then a pick.</summary>
        static ElementData Label(Bentley.Interop.MicroStationDGN.ILocateCommandEvents command, ElementData picked, double x, double y)
        {
            // The label style is made active by keyin before the locate starts. The newest label
            // is taken to be the last one in model order.
            ORDSignsApp.microstation.CadInputQueue.SendKeyin("textstyle active \"" + Dralelin.Properties.Settings.Default.userLabelTextStyle + "\"");
            ORDSignsApp.microstation.CommandState.StartLocate(command);
            Host.Pick(picked.Id, x, y);
            return Labels().Last();
        }

        static ElementData[] Labels() => Host.ActiveModel.Elements.Where(e => e.FindItem("SignITL", "SignLabelIT") != null).ToArray();

        static ElementData[] Shapes() => Host.ActiveModel.Elements.Where(e => e.FindItem("SignITL", "SignShapesIT") != null).ToArray();

        static ElementData[] Connectors() => Host.ActiveModel.Elements.Where(e => e.FindItem("SignITL", "SignConnectorIT") != null).ToArray();

        static CustomItemData LabelItem(ElementData label) => label.FindItem("SignITL", "SignLabelIT");

        [Fact]
        public void PanelAndPostLabelsCarryTheChosenFieldsIdAndType()
        {
            PlaceAssemblyAndPost();

            // The check boxes of the Labels tab, as btnPanel_Click hands them on: state only.
            var panelLabel = Label(new DrawPanelLabelLocate { Setting = new SignLabelSetting { PanelState = true } }, assembly.Children[0], 100, 100);
            // A pick on the panel locates its assembly: the label's Id is the assembly's.
            Assert.Equal(new[] { PeltelinSigns.CurAssembly.Panels[0].State }, panelLabel.TextLines);
            // The label is tied to the picked panel's assembly through its id, and it has no shape
            // in this test.
            Assert.Equal(assembly.Id.ToString(), LabelItem(panelLabel).Values["Id"]);
            Assert.Equal("PANEL", LabelItem(panelLabel).Values["Type"]);
            Assert.Equal("False", LabelItem(panelLabel).Values["HasShape"]);
            Assert.Equal(Dralelin.Properties.Settings.Default.userLabelTextStyle, panelLabel.TextStyle);
            Assert.Equal(Dralelin.Properties.Settings.Default.userLabelPanelLayer, panelLabel.Level);

            var postLabel = Label(new DrawPostLabelLocate { Setting = new SignLabelSetting { PostPayItem = true } }, post, 100, 90);
            // With only PostPayItem ticked, the post label's single line is the post's pay item.
            Assert.Equal(new[] { "700-1-11" }, postLabel.TextLines);
            Assert.Equal(post.Id.ToString(), LabelItem(postLabel).Values["Id"]);
            Assert.Equal("POST", LabelItem(postLabel).Values["Type"]);
            Assert.Empty(Shapes());
        }

        [Fact]
        public void ALabelIsTurnedByTheRotationOfItsView()
        {
            PlaceAssemblyAndPost();
            // View 1 is turned 30 degrees about Z, so the label's X axis should become (cos 30°,
            // sin 30°), about (0.866, 0.5).
            Host.File.ViewRotations[1] = DMatrix3d.Rotation(new DVector3d(0, 0, 1), Math.PI / 6);

            var label = Label(new DrawPostLabelLocate(), post, 100, 90);

            var xAxis = label.Rotation.Multiply(new DVector3d(1, 0, 0));
            Assert.Equal(Math.Cos(Math.PI / 6), xAxis.X, 6);
            Assert.Equal(Math.Sin(Math.PI / 6), xAxis.Y, 6);
        }

        [Fact]
        public void PostCountLabelCountsTheAssemblysPosts()
        {
            PlaceAssemblyAndPost();

            var label = Label(new DrawPostCountLabelLocate(), post, 100, 90);

            // The one placed post gives the count text 1 POST.
            Assert.Equal(new[] { "1 POST" }, label.TextLines);
            Assert.Equal(post.Id.ToString(), LabelItem(label).Values["Id"]);
            Assert.Equal("POSTCOUNT", LabelItem(label).Values["Type"]);
        }

        [Fact]
        public void WithShapesOnTheLabelGetsAShapeThatGoesWithIt()
        {
            PlaceAssemblyAndPost();
            // This setting object is shared with later label commands, so the finally block turns
            // Shapes off again.
            var setting = PeltelinSigns.labelSettings.SignLabelSettings[0];
            setting.Shapes = true;
            // Center-center justification lets the oval be checked for centering on the label's
            // range.
            Host.File.TextStyles.Last().Justification = (int)Bentley.Interop.MicroStationDGN.MsdTextJustification.msdTextJustificationCenterCenter;
            try
            {
                var label = Label(new DrawPanelLabelLocate(), assembly, 100, 100);

                Assert.Equal("True", LabelItem(label).Values["HasShape"]);
                var shape = Shapes().Single();
                Assert.Equal(label.Id.ToString(), shape.FindItem("SignITL", "SignShapesIT").Values["LabelId"]);
                // The oval of a centered label is centered on it, its sides bulging outward.
                var lines = shape.Children.Where(c => c.Kind == ElementKind.Line).SelectMany(c => c.Points).ToArray();
                double left = lines.Min(p => p.X), right = lines.Max(p => p.X);
                Assert.Equal((label.Range.Low.X + label.Range.High.X) / 2, (left + right) / 2, 6);
                // Each arc's middle point must lie outside the X span of the straight sides, so
                // the ends bulge outward.
                Assert.All(shape.Children.Where(c => c.Kind == ElementKind.Arc), arc => Assert.True(arc.Points[1].X < left || arc.Points[1].X > right));

                // Deleting the label through the platform element must also remove its shape.
                Bentley.DgnPlatformNET.Elements.Element.FromStandIn(label).DeleteFromModel();
                Assert.Empty(Shapes());
            }
            finally
            {
                setting.Shapes = false;
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void DeletingAnAssemblyOrPostRemovesItsLabelsAndConnectors(bool deleteAssembly)
        {
            PlaceAssemblyAndPost();
            Label(new DrawPanelLabelLocate(), assembly, 100, 100);
            Label(new DrawPostLabelLocate(), post, 100, 90);
            // Placing the labels also creates connectors, which gives the removal check below
            // something to remove.
            Assert.NotEmpty(Connectors());
            var deleted = deleteAssembly ? assembly : post;
            var kept = deleteAssembly ? post : assembly;

            Bentley.DgnPlatformNET.Elements.Element.FromStandIn(deleted).DeleteFromModel();

            // In both cases only the label tied to the kept element remains, and every connector
            // is gone.
            Assert.Equal(new[] { kept.Id.ToString() }, Labels().Select(l => LabelItem(l).Values["Id"]));
            Assert.Empty(Connectors());
        }

        [Fact]
        public void NothingIsCleanedWhileAPlacementCommandRuns()
        {
            PlaceAssemblyAndPost();
            Label(new DrawPostLabelLocate(), post, 100, 90);
            int connectors = Connectors().Length;

            // The flag brackets only the deletion and is cleared at once, so the asserts and later
            // tests see normal cleanup.
            PeltelinSigns.IsPlacementCmd = true;
            Host.ActiveModel.Delete(post);
            PeltelinSigns.IsPlacementCmd = false;

            Assert.Single(Labels());
            Assert.Equal(connectors, Connectors().Length);
        }
    }
}
