using System;
using System.Linq;
using Bentley.GeometryNET;
using Bentley.StandIn;
using Dralelin.Properties;
using SignsCommon;
using Xunit;
using NetElement = Bentley.DgnPlatformNET.Elements.Element;

namespace BraviLia.Tests
{
    /// <summary>Panels and posts placed at a point and along an alignment.</summary>
    public class PlacementTests
    {
        /// <summary>As buttonSignPlacement_Click outside edit mode: false when the name is refused.</summary>
        static bool PlacePanelsAtPoint(double x, double y)
        {
            // The name check runs before any command starts, so a refused name returns false and
            // leaves both the drawing and the placement flag unchanged.
            if (PeltelinSigns.AssemblyExistsInDrawing(PeltelinSigns.CurAssembly.Name))
            {
                return false;
            }
            // The flag is set before the command starts, and the tests assert that it is false
            // again once the data point has finished the placement.
            PeltelinSigns.IsPlacementCmd = true;
            ORDSignsApp.microstation.CommandState.StartPrimitive(new DrawSignPanels());
            // The motion comes three units short on each axis, so the command gets a dynamic
            // update before the data point places the cells.
            Host.Motion(x - 3, y - 3);
            Host.DataPoint(x, y);
            return true;
        }

        /// <summary>As buttonPostPlacement_Click with no alignment: the post at a point.</summary>
        static void PlacePostAtPoint(double x, double y)
        {
            // Any post already placed for the current assembly is deleted first, so PostOf still
            // finds exactly one post afterwards.
            PeltelinSigns.DeletePostByAssemblyname(PeltelinSigns.CurAssembly.Name);
            PeltelinSigns.IsPlacementCmd = true;
            ORDSignsApp.microstation.CommandState.StartPrimitive(new DrawSignPost());
            Host.Motion(x - 3, y - 3);
            Host.DataPoint(x, y);
        }

        /// <summary>
        /// Single throws when no cell or more than one cell carries the name, so every lookup also
        /// checks that the name is unique.
        /// </summary>
        static ElementData AssemblyCell(string name) =>
            TestDrawing.Elements(e => new AssemblyItemType(e).IsValid && new AssemblyItemType(e).Name == name).Single();

        static ElementData PostOf(string name) =>
            TestDrawing.Elements(e => new PostItemType(e).IsValid && new PostItemType(e).AssemblyName == name).Single();

        /// <summary>
        /// Returns every element in the active model that has a valid connector item, with no
        /// filter on its ends.
        /// </summary>
        static ElementData[] Connectors() => TestDrawing.Elements(e => new ConnectorItemType(e).IsValid);

        [Fact]
        public void PanelsAtAPointMakeOneAssemblyCellLaidOutWithPanelItems()
        {
            TestDrawing.Open();
            // An angle of 0 keeps the cell unturned, so the panel origins can be compared with
            // plain x and y offsets.
            Settings.Default.userAngle = 0;
            var assembly = TestDrawing.NewAssembly("A-1", "R1-1", "W1-1");

            Assert.True(PlacePanelsAtPoint(100, 200));

            var cell = AssemblyCell("A-1");
            Assert.Equal("Panel and Post", new AssemblyItemType(NetElement.FromStandIn(cell)).Structure);
            var panels = cell.Children.Where(c => new PanelItemType(NetElement.FromStandIn(c)).IsValid).ToArray();
            Assert.Equal(new[] { "R1-1", "W1-1" }, panels.Select(p => new PanelItemType(NetElement.FromStandIn(p)).PanelName));
            Assert.All(panels, p => Assert.Equal("A-1", new PanelItemType(NetElement.FromStandIn(p)).AssemblyName));
            // Each panel sits at the data point plus its layout point, side by side in row 0.
            for (int i = 0; i < panels.Length; i++)
            {
                // The comparison uses 6 decimal places, so rounding in the layout does not fail
                // the test.
                Assert.Equal(100 + assembly.Panels[i].BlockPlacementPoint.X, panels[i].Origin.X, 6);
                Assert.Equal(200 + assembly.Panels[i].BlockPlacementPoint.Y, panels[i].Origin.Y, 6);
            }
            // The first panel's high x must not pass the second panel's low x, with 1e-6 allowed
            // for rounding, so the two panels do not overlap.
            Assert.True(panels[0].Range.High.X <= panels[1].Range.Low.X + 1e-6);
            Assert.False(PeltelinSigns.IsPlacementCmd);
            // A null active command shows that the primitive ended by itself after one data point.
            Assert.Null(Host.ActiveCommand);
        }

        [Fact]
        public void CombinedAssemblyCellAlsoCarriesThePostInItsOwnGroupWithNoConnector()
        {
            TestDrawing.Open();
            // The alignment runs along the x axis from the origin, so a pick at x = 60 lies at
            // station 60.
            var alignment = Host.AddAlignment(Host.ActiveModel, "CL-1", AlignmentSegment.Line(new DPoint3d(0, 0, 0), new DPoint3d(100, 0, 0)));
            // Setting Structure here replaces the "Panel and Post" value that NewAssembly writes.
            TestDrawing.NewAssembly("C-1", "R1-1").Structure = "Panel and Post Combined";
            // The first combined assembly is placed at a point and the second along the alignment,
            // so both placement paths are exercised.
            PlacePanelsAtPoint(50, 50);
            TestDrawing.NewAssembly("C-2", "R1-1").Structure = "Panel and Post Combined";
            PeltelinSigns.IsPlacementCmd = true;
            // The alignment is located first, picked at (60, 0) on it, and the data point at (60,
            // 10) then sets where the cell goes.
            ORDSignsApp.microstation.CommandState.StartLocate(new DSPAlignmentLocate());
            Host.Pick(alignment.Elements[0].Id, 60, 0);
            Host.DataPoint(60, 10);

            var cells = new[] { AssemblyCell("C-1"), AssemblyCell("C-2") };
            // For a combined structure the post item sits on the assembly cell itself, so the post
            // is read from the cell.
            var post = new PostItemType(NetElement.FromStandIn(cells[0]));
            Assert.True(post.IsValid);
            Assert.Equal("C-1", post.AssemblyName);
            Assert.Equal("SP-UCH", post.BlockName);
            // A pick at x = 60 on a line that starts at the origin gives a station that begins
            // with "0+60".
            Assert.StartsWith("0+60", new PostItemType(NetElement.FromStandIn(cells[1])).Station);
            Assert.All(cells, c => Assert.NotEqual(0, c.GraphicGroup));
            // Each combined cell gets its own graphic group, and neither group is 0.
            Assert.NotEqual(cells[0].GraphicGroup, cells[1].GraphicGroup);
            // Because the post is inside the cell, nothing needs a connector.
            Assert.Empty(Connectors());
        }

        [Fact]
        public void AssemblyNameAlreadyPlacedIsRefused()
        {
            TestDrawing.Open();
            TestDrawing.NewAssembly("A-1", "R1-1");
            PlacePanelsAtPoint(0, 0);

            // The second placement of "A-1" stops at the existence check, so only one assembly
            // cell remains.
            Assert.False(PlacePanelsAtPoint(30, 0));
            Assert.Single(TestDrawing.Elements(e => new AssemblyItemType(e).IsValid));
        }

        [Fact]
        public void PanelsAlongAnAlignmentAreTurnedToItAndCarryItsName()
        {
            TestDrawing.Open();
            Settings.Default.userAngle = 0;
            TestDrawing.NewAssembly("A-1", "R1-1");
            // The alignment runs at 45 degrees from (0, 0) to (100, 100), so (50, 50) lies on it.
            var alignment = Host.AddAlignment(Host.ActiveModel, "CL-1", AlignmentSegment.Line(new DPoint3d(0, 0, 0), new DPoint3d(100, 100, 0)));

            PeltelinSigns.IsPlacementCmd = true;
            ORDSignsApp.microstation.CommandState.StartLocate(new DSPAlignmentLocate());
            Host.Pick(alignment.Elements[0].Id, 50, 50);
            // The motion one unit off the data point gives the locate command a dynamic frame
            // before the data point places the cell.
            Host.Motion(41, 59);
            Host.DataPoint(40, 60);

            var cell = AssemblyCell("A-1");
            Assert.Equal("CL-1", new AssemblyItemType(NetElement.FromStandIn(cell)).Alignment);
            // Relative with angle 0: the cell's x axis points from the alignment (foot 50,50) to the point.
            var xAxis = cell.Rotation.Multiply(new DVector3d(1, 0, 0));
            Assert.Equal(-Math.Sqrt(0.5), xAxis.X, 6);
            Assert.Equal(Math.Sqrt(0.5), xAxis.Y, 6);
            // The cell origin is the data point (40, 60), not the foot point on the alignment.
            Assert.Equal(40, cell.Origin.X, 6);
            Assert.Equal(60, cell.Origin.Y, 6);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void PostAtAPointJoinsThePanelsGroupAndIsConnectedWhenSet(bool connectOnPlace)
        {
            TestDrawing.Open();
            // The theory runs once with connect-on-place on and once with it off.
            Settings.Default.userConnectOnPlace = connectOnPlace;
            TestDrawing.NewAssembly("A-1", "R1-1");
            PlacePanelsAtPoint(100, 200);

            // The post goes 20 units below the panels' data point.
            PlacePostAtPoint(100, 180);

            var cell = AssemblyCell("A-1");
            var post = PostOf("A-1");
            var postItem = new PostItemType(NetElement.FromStandIn(post));
            Assert.Equal("SP-UCH", postItem.BlockName);
            // A post placed at a point gets an empty station string, not a null one.
            Assert.Equal("", postItem.Station);
            Assert.Equal("Signs Proposed", post.Level);
            Assert.NotEqual(0, cell.GraphicGroup);
            Assert.Equal(cell.GraphicGroup, post.GraphicGroup);
            var connectors = Connectors();
            // Exactly one connector exists when the setting is on and none when it is off.
            Assert.Equal(connectOnPlace ? 1 : 0, connectors.Length);
            if (connectOnPlace)
            {
                var connector = new ConnectorItemType(NetElement.FromStandIn(connectors[0]));
                // The connector's source id is the assembly cell's id and its target id is the
                // post's id, both compared as strings.
                Assert.Equal(cell.Id.ToString(), connector.SourceItemId);
                Assert.Equal(post.Id.ToString(), connector.TargetItemId);
            }
            Assert.False(PeltelinSigns.IsPlacementCmd);
        }

        [Fact]
        public void PostOfAReselectedAssemblyJoinsThatAssemblysCell()
        {
            TestDrawing.Open();
            var first = TestDrawing.NewAssembly("A-1", "R1-1");
            PlacePanelsAtPoint(0, 0);
            TestDrawing.NewAssembly("A-2", "W1-1");
            PlacePanelsAtPoint(50, 0);

            // A-2 was placed last, so making A-1 current again checks that the post joins A-1's
            // cell rather than the most recently placed one.
            PeltelinSigns.CurAssembly = first;
            PlacePostAtPoint(0, -10);

            Assert.Equal(AssemblyCell("A-1").GraphicGroup, PostOf("A-1").GraphicGroup);
            // Open turns connect-on-place on, so Single also shows that exactly one connector was
            // drawn and that it starts at A-1's cell.
            Assert.Equal(AssemblyCell("A-1").Id.ToString(), new ConnectorItemType(NetElement.FromStandIn(Connectors().Single())).SourceItemId);
        }

        [Fact]
        public void PostAlongAnAlignmentCarriesStationAndAlignment()
        {
            TestDrawing.Open();
            // With precision "0.00", stations carry two decimals, for example "0+29.00" during
            // motion and "0+30.00" once placed.
            Settings.Default.userStationPrecision = "0.00";
            TestDrawing.NewAssembly("A-1", "R1-1");
            PlacePanelsAtPoint(30, 20);
            // The alignment is added after the panels are placed, so only the post is related to
            // it.
            var alignment = Host.AddAlignment(Host.ActiveModel, "CL-1", AlignmentSegment.Line(new DPoint3d(0, 0, 0), new DPoint3d(100, 0, 0)));

            // This repeats PlacePostAtPoint's delete step, then uses the alignment locate instead
            // of the point command.
            PeltelinSigns.DeletePostByAssemblyname("A-1");
            PeltelinSigns.IsPlacementCmd = true;
            ORDSignsApp.microstation.CommandState.StartLocate(new DrawPostAlignmentLocate());
            Host.Pick(alignment.Elements[0].Id, 10, 0);
            // The station is the x distance from the alignment start at (0, 0), so the motion at x
            // = 29 shows 0+29.00 and the data point at x = 30 stores 0+30.00.
            Host.Motion(29, 5);
            // While moving: the jig line to the alignment and the label with the station.
            Assert.Contains(Host.DrawnElements, d => d.Element.Kind == ElementKind.Line && d.Element.Level == "Sign Jig");
            Assert.Contains(Host.DrawnElements, d => d.Element.TextLines.Contains("STA. 0+29.00"));
            Host.DataPoint(30, 5);

            var post = PostOf("A-1");
            var postItem = new PostItemType(NetElement.FromStandIn(post));
            Assert.Equal("0+30.00", postItem.Station);
            Assert.Equal("CL-1", postItem.Alignment);
            Assert.Equal(AssemblyCell("A-1").GraphicGroup, post.GraphicGroup);
            Assert.Single(Connectors());
            Assert.Null(Host.ActiveCommand);
        }
    }
}
