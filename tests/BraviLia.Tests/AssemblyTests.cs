/*
 * Drives the Assembly Creation workflow through the same calls its buttons and boxes make, and
 * checks the resulting assembly objects, catalog data and drawing elements through Host. Each test
 * starts with TestDrawing.Open. Most tests then create assemblies with TestDrawing.NewAssembly and
 * place them with Place, because naming, importing, selecting and copying read what is in the
 * active model. Settings.Default values are set inside each test before the calls that read them,
 * since that object is static and shared by all tests. Layout and cell geometry are compared to
 * six decimal places.
 */
using System;
using System.IO;
using System.Linq;
using Bentley.DgnPlatformNET;
using Bentley.StandIn;
using Dralelin.Properties;
using SignsCommon;
using Xunit;

namespace BraviLia.Tests
{
    /// <summary>The assemblies of the Assembly Creation tab.</summary>
    public class AssemblyTests
    {
        /// <summary>Places the current assembly's panels, then its post, as the placement buttons start them.</summary>
        static void Place(double x, double y)
        {
            // Each command gets exactly one data point. The post's point is 5 units below the
            // panels, so Place(100, 100) puts the post's point at (100, 95).
            ORDSignsApp.microstation.CommandState.StartPrimitive(new DrawSignPanels());
            Host.DataPoint(x, y);
            ORDSignsApp.microstation.CommandState.StartPrimitive(new DrawSignPost());
            Host.DataPoint(x, y - 5);
        }

        [Fact]
        public void ImportFromDrawingListsPlacedAssembliesAndPostsWithoutOne()
        {
            // The three assemblies cover three structures. SGN-001 gets panels and a post, SGN-002
            // only a post, and SGN-003, marked combined, only its panels.
            TestDrawing.Open();
            TestDrawing.NewAssembly("SGN-001", "R1-1", "R2-1");
            Place(100, 100);
            TestDrawing.NewAssembly("SGN-002", "W1-1");
            // Only the post command runs here, so SGN-002 has no panel element in the drawing.
            ORDSignsApp.microstation.CommandState.StartPrimitive(new DrawSignPost());
            Host.DataPoint(200, 100);
            TestDrawing.NewAssembly("SGN-003", "W1-1").Structure = "Panel and Post Combined";
            ORDSignsApp.microstation.CommandState.StartPrimitive(new DrawSignPanels());
            Host.DataPoint(300, 100);

            // The asserts below read PeltelinSigns.Assemblies after the import, not the objects
            // that NewAssembly returned.
            PeltelinSigns.ImportFromDrawing();

            var listed = PeltelinSigns.Assemblies.Single(a => a.Name == "SGN-001");
            Assert.Equal("Panel and Post", listed.Structure);
            Assert.True(listed.IsPanelAndPost && !listed.IsPanelOnly && !listed.IsPostOnly);
            Assert.Equal(2, listed.Panels.Count);
            Assert.Equal("SP-UCH", listed.Post.BlockName);
            Assert.Equal("Single Post", listed.Post.Mounting);
            // The post is found by its SignPostIT item's AssemblyName value. Single fails the test
            // if no post, or more than one, carries SGN-001.
            var post = Host.ActiveModel.Elements.Single(e => e.FindItem("SignITL", "SignPostIT")?.Values["AssemblyName"] == "SGN-001");
            Assert.Equal("SINGLE POST SIGN, F&I GROUND MOUNT, UP TO 12 SF", post.FindItem("SignITL", "SignPostIT").Values["PayItemDescription"]);
            var postOnly = PeltelinSigns.Assemblies.Single(a => a.Name == "SGN-002");
            // With no panels placed, the import is expected to report Post Only with an empty
            // panel list. SGN-003's explicitly set structure is expected to survive the import.
            Assert.Equal("Post Only", postOnly.Structure);
            Assert.True(postOnly.IsPostOnly && !postOnly.IsPanelAndPost);
            Assert.Empty(postOnly.Panels);
            Assert.Equal("Panel and Post Combined", PeltelinSigns.Assemblies.Single(a => a.Name == "SGN-003").Structure);
        }

        [Fact]
        public void NewAssemblyGetsTheNextNameAndCatalogPanelsWithTheirFields()
        {
            TestDrawing.Open();
            TestDrawing.NewAssembly("SGN-001", "R1-1");
            Place(100, 100);
            // SGN-001 is already placed, so GetAssemblyNameAuto is expected to skip it and give
            // SGN-002 under the SGN prefix.
            Settings.Default.userAssemblyNamePrefix = "SGN";

            // buttonNew_Click, then the panel boxes cbApp → cbClass → cbName → sizes, state.
            Assert.Equal("SGN-002", PeltelinSigns.GetAssemblyNameAuto());
            // Walks the catalog in the order the panel boxes cascade: applications, then the
            // classes of the first application, then the panel definitions of one class, their
            // sizes, and finally the panel states.
            var settings = ORDSignsApp.appSettings;
            Assert.Contains("Regulatory", settings.GetClasses(settings.GetApplications().First()));
            var def = settings.GetPanelNameDefs("MUTCD", "Regulatory").Single(d => d.PanelName == "R2-1");
            Assert.Equal(new[] { "24\"x30\"", "30\"x36\"" }, def.Sizes);
            Assert.Equal(new[] { "Proposed", "Existing" }, settings.GetPanelStates());

            var speedLimit = new SignPanel { Application = "MUTCD", PanelClass = "Regulatory", PanelName = "R2-1" };
            var guide = new SignPanel { Application = "Guide", PanelClass = "Special Guide", PanelName = "GS-1" };
            // A panel cell whose fields sit in a cell nested in it.
            var nested = new SignPanel { Application = "MUTCD", PanelClass = "Test", PanelName = "N-1", BlockName = "N-1", BlockLibrary = "Nested.cel" };
            // SetFields marks which of the six field slots each panel uses: one for R2-1, and two
            // each for GS-1 and N-1. N-1's fields exist only in a nested cell, so they are
            // expected to be found there too.
            new FieldSetters().SetFields(speedLimit);
            new FieldSetters().SetFields(guide);
            new FieldSetters().SetFields(nested);

            Assert.Equal(new[] { true, false, false, false, false, false }, speedLimit.FieldsUsed);
            Assert.Equal(new[] { true, true, false, false, false, false }, guide.FieldsUsed);
            Assert.Equal(new[] { true, true, false, false, false, false }, nested.FieldsUsed);
        }

        [Fact]
        public void NextAssemblyNameFormsSkipNamesInTheDrawing()
        {
            TestDrawing.Open();
            TestDrawing.NewAssembly("SGN-001", "R1-1");
            Place(100, 100);
            TestDrawing.NewAssembly("SGN-002").Structure = "Post Only";
            ORDSignsApp.microstation.CommandState.StartPrimitive(new DrawSignPost());
            Host.DataPoint(200, 100);
            // The drawing now holds SGN-001 and SGN-002. The PRE prefix matters only when the
            // given name supplies none.
            Settings.Default.userAssemblyNamePrefix = "PRE";

            // SGN-004, SGN- and SGN-001 all give SGN-003, the lowest number not in the drawing.
            // AB-12 is kept whole as the prefix, with -001 appended. -7 has an empty prefix, so
            // the settings prefix PRE is used instead.
            Assert.Equal("SGN-003", PeltelinSigns.GetNextAssemblyName("SGN-004"));
            Assert.Equal("SGN-003", PeltelinSigns.GetNextAssemblyName("SGN-"));
            Assert.Equal("SGN-003", PeltelinSigns.GetNextAssemblyName("SGN-001"));
            Assert.Equal("AB-12-001", PeltelinSigns.GetNextAssemblyName("AB-12"));
            Assert.Equal("PRE-001", PeltelinSigns.GetNextAssemblyName("-7"));
        }

        /// <summary>
        /// The filter itself (MainAssembly.InRange) is a private member of the WPF class; what it
        /// reads is the catalog's post bounds and the assembly's area and width.
        /// </summary>
        [Fact]
        public void PostChoiceReadsTheCatalogBoundsAndTheAssemblySize()
        {
            TestDrawing.Open();
            // The two catalog panels plus a 48"x24" panel at B00 give the area and width asserted
            // below.
            var assembly = TestDrawing.NewAssembly("SGN-001", "R1-1", "W1-1");
            assembly.Panels.Add(new SignPanel { PanelSize = "48\"x24\"", Location = "B00" });

            var postDefs = new PeltelinSignsXmlPosts(ORDSignsApp.appSettings.peltelinXmlDoc).GetPostDefs();

            // At an area of 20.5 and a width of 60, the assembly exceeds the U-Channel bounds of
            // 12 and 48. The multi-post entry has an exclusive minimum of 20, so it admits 20.5,
            // with widths up to 120.
            Assert.Equal(20.5, assembly.Area);
            Assert.Equal(60, assembly.Width);
            var uChannel = postDefs.First(d => d.State == "Proposed" && d.Option == "U-Channel");
            Assert.Equal(new object[] { 0, 12, ">=", "<=", 0, 48, ">=", "<=" },
                new object[] { uChannel.AreaMin, uChannel.AreaMax, uChannel.AreaMinType, uChannel.AreaMaxType, uChannel.WidthMin, uChannel.WidthMax, uChannel.WidthMinType, uChannel.WidthMaxType });
            Assert.Contains(postDefs, d => d.Mounting == "Multi Post" && d.AreaMin == 20 && d.AreaMinType == ">" && d.WidthMax == 120);
            // The post cell list: the post library's cells named in SettingsDefault.xml.
            Assert.Equal(new[] { "SP-UCH", "SP-STB", "SP-REL", "MP-2" }, CheckCellFolderPaths.PostCellNames);
        }

        [Fact]
        public void SavedAssemblyOpensBackEqualUnderTheNextName()
        {
            TestDrawing.Open();
            // A new folder name per run keeps files saved by earlier runs out of the way.
            // userBrowse sends the save there, and the file is expected to be named after the
            // assembly.
            string folder = Path.Combine(Path.GetTempPath(), "AssemblyTests" + Guid.NewGuid().ToString("N"));
            Settings.Default.userBrowse = folder;
            var assembly = TestDrawing.NewAssembly("SGN-001", "R1-1", "R2-1");
            assembly.Panels[1].Location = "B10";
            // A set field and its used flag on the second panel give the round trip non-default
            // values to compare.
            assembly.Panels[1].Fields[0] = "45";
            assembly.Panels[1].FieldsUsed[0] = true;

            // buttonSave_Click, then buttonOpen_Click after the open dialog.
            new SignAssembly().XMLSave(PeltelinSigns.CurAssembly);
            // XMLOpen reads the file that XMLSave wrote. For a path that does not exist it returns
            // null, as the later assert checks.
            var opened = SignAssembly.XMLOpen(Path.Combine(folder, "SGN-001.xml"), false);
            // Appending a dash makes the whole old name the prefix, so SGN-001- becomes
            // SGN-001-001.
            opened.Name += "-";
            opened.Name = PeltelinSigns.GetNextAssemblyName(opened.Name);

            Assert.Equal("SGN-001-001", opened.Name);
            Assert.Equal(new[] { "R1-1 F00 True 0 0", "R2-1 B10 False 1 0" }, opened.Panels.Select(p => $"{p.PanelName} {p.Location} {p.Front} {p.Row} {p.Column}"));
            Assert.Equal(assembly.Panels[1].Fields, opened.Panels[1].Fields);
            Assert.Equal(assembly.Panels[1].FieldsUsed, opened.Panels[1].FieldsUsed);
            Assert.Equal("30\"x30\"", opened.Panels[0].PanelSize);
            Assert.Equal(new[] { "Panel and Post", "U-Channel", "SP-UCH", assembly.Post.PayItem }, new[] { opened.Structure, opened.Post.Option, opened.Post.BlockName, opened.Post.PayItem });
            Assert.Null(SignAssembly.XMLOpen(Path.Combine(folder, "missing.xml"), false));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void CopyIsDeepUnderTheNextFreeName()
        {
            TestDrawing.Open();
            var assembly = TestDrawing.NewAssembly("SGN-001", "R2-1");
            Place(100, 100);

            // buttonCopy_Click
            var copy = PeltelinSigns.CurAssembly.Copy();
            // SGN-001 is placed, so the copy's name moves on to SGN-002.
            copy.Name = PeltelinSigns.GetNextAssemblyName(copy.Name);
            // The copy's field and post option are changed, and the original is then checked for
            // an empty field and U-Channel. This shows the copy shares neither panel nor post
            // objects with the original.
            copy.Panels[0].Fields[0] = "55";
            copy.Post.Option = "Steel Breakaway";

            Assert.Equal("SGN-002", copy.Name);
            Assert.Equal("R2-1", copy.Panels[0].PanelName);
            Assert.NotSame(assembly.Panels[0], copy.Panels[0]);
            Assert.Equal("", assembly.Panels[0].Fields[0]);
            Assert.Equal("U-Channel", assembly.Post.Option);
            Assert.Equal("SP-UCH", copy.Post.BlockName);
        }

        [Fact]
        public void SelectingReloadsPanelsFromTheDrawingAndHighlightsAndZooms()
        {
            TestDrawing.Open();
            // Highlighting and zooming to view 2 are switched on so the selection steps below act
            // on the drawing.
            Settings.Default.userHighlight = true;
            Settings.Default.userZoomUsed = true;
            Settings.Default.userZoomView = "2";
            var assembly = TestDrawing.NewAssembly("SGN-001", "R2-1");
            assembly.Panels[0].Fields[0] = "45";
            // A panel whose enter-data text sits in a cell nested in the panel cell.
            var nested = new SignPanel { AssemblyName = "SGN-001", Application = "MUTCD", PanelClass = "Test", PanelName = "N-1", PanelSize = "24\"x24\"", State = "Existing", BlockName = "N-1", BlockLibrary = "Nested.cel", Location = "F01" };
            // EXIT in the second field is the value the read-back below must recover from the
            // placed nested cell.
            nested.Fields[1] = "EXIT";
            assembly.Panels.Add(nested);
            Place(100, 100);
            // The selection below works on the imported SGN-001, not on the object that
            // NewAssembly returned.
            PeltelinSigns.ImportFromDrawing();
            var assemblySelected = PeltelinSigns.Assemblies.Single(a => a.Name == "SGN-001");

            // cbAssemblies_SelectionChanged
            int i = 0;
            // Panel ids are matched to panels by position: the i-th valid panel element overwrites
            // the i-th panel. Elements beyond the panel count, or invalid ones, leave i unchanged.
            foreach (long p in PeltelinSigns.GetAssemblyPanelIds(assemblySelected.Name))
            {
                // A foreach iteration variable cannot be passed by ref, so it is copied into
                // panelId for the ElementId constructor.
                long panelId = p;
                var pType = new PanelItemType(ORDSignsApp.GetActiveDgnModel().FindElementById(new ElementId(ref panelId)));
                if (pType.IsValid && assemblySelected.Panels.Count > i)
                {
                    var panel = assemblySelected.Panels[i];
                    panel.Application = pType.panelApplication;
                    panel.PanelClass = pType.PanelClass;
                    panel.PanelName = pType.PanelName;
                    panel.PanelSize = pType.PanelSize;
                    panel.State = pType.State;
                    panel.Location = pType.Location;
                    // SetFields reads the field texts of the placed element into panel, which is
                    // passed by ref.
                    new FieldSetters().SetFields(p, ref panel);
                    i++;
                }
            }
            PeltelinSigns.CurAssembly = assemblySelected;
            PeltelinSigns.HighlightAssemblyInDrawing(PeltelinSigns.CurAssembly.Name);
            // The keyin opens the view named by userZoomView before the zoom targets it.
            ORDSignsApp.microstation.CadInputQueue.SendKeyin("view on " + Settings.Default.userZoomView);
            PeltelinSigns.ZoomAssemblyToView(PeltelinSigns.CurAssembly.Name);

            Assert.Equal(new[] { "R2-1 F00 Proposed", "N-1 F01 Existing" }, assemblySelected.Panels.Select(p => $"{p.PanelName} {p.Location} {p.State}"));
            Assert.Equal(new[] { "45", "", "", "", "", "" }, assemblySelected.Panels[0].Fields);
            Assert.Equal(new[] { true, false, false, false, false, false }, assemblySelected.Panels[0].FieldsUsed);
            // The nested panel's first field comes back as ___ and the second as EXIT, and both
            // are marked used.
            Assert.Equal(new[] { "___", "EXIT", "", "", "", "" }, assemblySelected.Panels[1].Fields);
            Assert.Equal(new[] { true, true, false, false, false, false }, assemblySelected.Panels[1].FieldsUsed);
            var cell = Host.ActiveModel.Elements.Single(e => e.Name == "SGN-001");
            // Highlighting is expected to mark only the assembly cell. Zooming is expected to log
            // a zoom action on view 2.
            Assert.Equal(new[] { cell.Id }, Host.Highlighted);
            Assert.Contains(Host.ViewActions, v => v.StartsWith("view 2 zoom about"));
        }

        [Fact]
        public void AssemblyCellTurnsBackPanelsWritesFieldsAndLevelsByState()
        {
            TestDrawing.Open();
            Settings.Default.userJustification = "Center";
            // R2-1 is set to Existing and GS-1 is moved to B00, so the built cell must show both a
            // level change and a back panel.
            var assembly = TestDrawing.NewAssembly("SGN-001", "R1-1", "R2-1", "GS-1");
            assembly.Panels[1].Fields[0] = "45";
            assembly.Panels[1].State = "Existing";
            assembly.Panels[2].Location = "B00";

            // BuildAssemblyCell only returns the cell, and AddElement puts it in the model. That
            // makes it the single element that the Single call below requires.
            ORDSignsApp.microstation.ActiveModelReference.AddElement(new BuildSignCells().BuildAssemblyCell(assembly));

            var cell = Host.ActiveModel.Elements.Single();

            Assert.Equal(new[] { "R1-1", "R2-1", "GS-1" }, cell.Children.Select(c => c.Name));
            var back = cell.Children[2];
            // In the back panel, the second child's X lies 1.5 past the panel origin. The text 45
            // is expected as the third child of R2-1.
            Assert.Equal(back.Origin.X + 1.5, back.Children[1].Origin.X, 6);
            Assert.Equal("45", cell.Children[1].Children[2].Text);
            // Each panel's level follows its state: Existing for R2-1, Proposed for the other two.
            Assert.Equal(new[] { "Signs Proposed", "Signs Existing", "Signs Proposed" }, cell.Children.Select(c => c.Level));
        }

        [Theory]
        [InlineData("Left", -0.275)]
        [InlineData("Center", 0)]
        [InlineData("Right", 0.275)]
        public void LayoutPlacesRowsByJustification(string justification, double backX)
        {
            TestDrawing.Open();
            Settings.Default.userJustification = justification;
            // The spacings are fixed so that only justification varies between the three cases.
            Settings.Default.userAssemblyLayoutSpacingVertical = 24;
            Settings.Default.userAssemblyLayoutSpacingHorizontal = 24;
            Settings.Default.userAssemblyLayoutSpacingFrontBack = 48;
            var assembly = TestDrawing.NewAssembly("SGN-001", "R1-1", "R2-1", "GS-1");
            assembly.Panels[2].Location = "B00";

            PeltelinSigns.UpdateSignAssemblyLayout(assembly);

            var points = assembly.Panels.Select(p => p.BlockPlacementPointNet).ToArray();
            // The front panels keep X values of -1.025 and 1.275 and a Y of -2.55 under every
            // justification. Only the back panel's X moves: to -0.275, 0 or 0.275 for Left, Center
            // and Right.
            Assert.Equal(-1.025, points[0].X, 6);
            Assert.Equal(1.275, points[1].X, 6);
            Assert.Equal(-2.55, points[0].Y, 6);
            Assert.Equal(backX, points[2].X, 6);
            Assert.Equal(2.05, points[2].Y, 6);
        }
    }
}
