/*
 * Tests the add-in's start-up work: reading the shipped catalog and label styles, saving user
 * settings and filling their defaults, and creating the sign item type library in a drawing and
 * upgrading an older one. Every test opens a drawing through TestDrawing.Open, which loads the
 * add-in once and fills the static application settings these tests read. The settings test
 * deletes this assembly's saved user.config files and restores the shipped defaults file in
 * finally. The upgrade test builds an older library by hand with Older, then runs library
 * creation, the transition plan and the item type updater in order, and checks where each value
 * ended up.
 */
using System;
using System.IO;
using System.Linq;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using Bentley.StandIn;
using Dralelin.Properties;
using Xunit;

namespace BraviLia.Tests
{
    public class StartTests
    {
        [Fact]
        public void LoadMainReadsTheShippedCatalogAndLabelStyles()
        {
            TestDrawing.Open();

            // appSettings and labelSettings were filled by TestDrawing.Open, so these assertions
            // read what start-up parsed.
            Assert.Contains("MUTCD", ORDSignsApp.appSettings.GetApplications());
            Assert.Contains(ORDSignsApp.appSettings.panelDefs, d => d.PanelName == "R1-1" && d.Sizes.Count > 0);
            Assert.Equal("Signs Proposed", ORDSignsApp.appSettings.GetStateLayer("Proposed"));
            Assert.NotEmpty(PeltelinSigns.labelSettings.SignLabelSettings);

            // Where a comma separates decimals, the saved spacings read the same.
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // Under de-DE the decimal separator is a comma; the new LabelSettings is built under
            // that culture and must still give 1.5.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                Assert.Equal(1.5, new LabelSettings().SignLabelSettings[0].PanelSpacing);
            }
            finally
            {
                // The thread culture is put back in finally, so later tests do not run under de-DE
                // even if the assertion fails.
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void SettingsAreSavedAndDefaultsLoadOnFirstStartAndOnDefaults()
        {
            TestDrawing.Open();
            // The defaults file's text is kept and written back in finally, so the next test
            // starts from the same file whatever the steps below do to it.
            string defaultsFile = CheckCellFolderPaths.SettingsDefaultLocation;
            string shipped = File.ReadAllText(defaultsFile);
            try
            {
                // A change is saved at once (Run hooks SaveSettings), so a reload keeps it.
                Settings.Default.userZoomView = "7";
                // Reload reads the settings back from storage, so "7" only survives if the change
                // was saved.
                Settings.Default.Reload();
                Assert.Equal("7", Settings.Default.userZoomView);

                // A new user's first start (MainAssembly ctor): folders loaded once, then flagged;
                // every session fills the toolbox settings that are still empty.
                string settingsFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                // Deletes every user.config under local application data whose path contains this
                // test assembly's name followed by an underscore, so the Reload below behaves like
                // a first start.
                foreach (string saved in Directory.GetFiles(settingsFolder, "user.config", SearchOption.AllDirectories))
                    if (saved.Contains(typeof(StartTests).Assembly.GetName().Name + "_"))
                        File.Delete(saved);
                Settings.Default.Reload();
                var first = new SettingsUtility(false);
                // The flag reads false before LoadFolderSettings and AddDefaultsLoadedFlag and
                // true from a new instance afterwards, so it is stored and not held by the
                // instance.
                Assert.False(first.FolderSettingsWasLoaded());
                first.LoadFolderSettings();
                first.AddDefaultsLoadedFlag();
                first.LoadDefaultToolboxSettings(false);
                Assert.Equal(CheckCellFolderPaths.ExpectedPanelPath, Settings.Default.userPanelBlockFolder);
                Assert.True(new SettingsUtility(false).FolderSettingsWasLoaded());
                // The loop runs twice and reloads after each pass, so the filled values must also
                // survive a reload.
                for (int session = 0; session < 2; session++, Settings.Default.Reload())
                {
                    Assert.Equal("A", Settings.Default.userAssemblyNamePrefix);
                    Assert.Equal("Relative", Settings.Default.userRotation);
                    Assert.Equal("Sign Connectors", Settings.Default.userConnectorLayer);
                    Assert.Equal("0.00", Settings.Default.userStationPrecision);
                }

                // "Defaults" (btnDefaults_Click) puts the toolbox settings back.
                Settings.Default.userJustification = "Left";
                // Unlike the false passes, this call replaces userJustification even though it
                // already holds "Left".
                var defaults = new SettingsUtility(true);
                defaults.LoadFolderSettings();
                defaults.LoadDefaultToolboxSettings(true);
                Assert.Equal("Center", Settings.Default.userJustification);
            }
            finally
            {
                File.WriteAllText(defaultsFile, shipped);
                // userZoomView was saved as "7" above, so it is set back to "1" for later tests.
                Settings.Default.userZoomView = "1";
            }
        }

        /// <summary>Applies the older library's item type to the cell with the name/value pairs.</summary>
        static ElementData Older(ElementData cell, string itemType, params string[] values)
        {
            // Looks up the library named SignITL in the active file and applies the named item
            // type to the cell. The values come in pairs (values[0] is a property name, values[1]
            // its value, and so on), and an odd count throws at values[i + 1].
            var type = ItemTypeLibrary.FindByName("SignITL", ORDSignsApp.GetActiveDgnFile()).GetItemTypeByName(itemType);
            var item = new CustomItemHost(Element.FromStandIn(cell), false).ApplyCustomItem(type);
            for (int i = 0; i < values.Length; i += 2)
                item.GetPropertyValue(values[i]).StringValue = values[i + 1];
            // The property values are only written to the element by WriteChanges.
            item.WriteChanges();
            return cell;
        }

        [Fact]
        public void OpeningMakesTheLibraryOnceAndUpgradesAnOlderOne()
        {
            TestDrawing.Open();
            // A new design file is used so that the older library built here is the only SignITL
            // in the file.
            Host.NewDesignFile();
            // An older library: AlignmentName on the assembly and post, PayItem on the panel,
            // PayName/PayItem on the post.
            using (var library = ItemTypeLibrary.Create("SignITL", ORDSignsApp.GetActiveDgnFile()))
            {
                // These three item types have the older property sets, with AlignmentName, PayItem
                // and PayName in place of the newer names.
                foreach (var (type, names) in new[] {
                    ("SignAssemblyIT", new[] { "Name", "AlignmentName" }),
                    ("SignPanelIT", new[] { "PanelName", "PayItem" }),
                    ("SignPostIT", new[] { "AssemblyName", "PayName", "PayItem", "Station", "AlignmentName" }) })
                {
                    var itemType = library.AddItemType(type);
                    foreach (var name in names)
                        itemType.AddProperty(name).Type = CustomProperty.TypeKind.String;
                }
                // Write is called inside the using block, so the library is stored before it is
                // disposed.
                library.Write();
            }
            // An assembly cell with two panels nested in it, its post, and a combined assembly.
            var assemblyCell = new ElementData { Kind = ElementKind.Cell };
            // The two panels are nested as children of the assembly cell, and each gets an older
            // PayItem value.
            var panels = new[] { "700-5-21", "700-5-22" }.Select(pay =>
                Older(assemblyCell.AddChild(new ElementData { Kind = ElementKind.Cell }), "SignPanelIT", "PayItem", pay)).ToArray();
            Host.ActiveModel.Add(assemblyCell);
            Older(assemblyCell, "SignAssemblyIT", "Name", "A-001", "AlignmentName", "CL-1");
            var post = Older(Host.ActiveModel.Add(new ElementData { Kind = ElementKind.Cell }), "SignPostIT",
                "AssemblyName", "A-001", "PayName", "700-1-11", "PayItem", "SINGLE POST", "AlignmentName", "CL-1");
            // The combined assembly is one cell that carries both the assembly item and the post
            // item.
            var combined = Older(Host.ActiveModel.Add(new ElementData { Kind = ElementKind.Cell }), "SignAssemblyIT", "Name", "A-002", "AlignmentName", "CL-2");
            Older(combined, "SignPostIT", "AssemblyName", "A-002", "PayName", "700-1-12", "PayItem", "MULTI POST", "AlignmentName", "CL-2");

            // The opening sequence of MainAssembly.
            SignsItemTypeLibrary.Create();
            // Create runs twice; the single-library assertion below shows that the second call
            // adds no second library.
            SignsItemTypeLibrary.Create();
            new VersionTools.TransitionPlans.AN2APlan(restoreToCurrentVersion: false).ExecutePlan();
            new ItemTypeUpdater().UpdatePanelAndPostAttributes();

            var upgraded = ItemTypeLibrary.FindByName("SignITL", ORDSignsApp.GetActiveDgnFile());
            // The names are sorted before comparing, so the order inside the library does not
            // matter; exactly six item types must exist.
            Assert.Equal(new[] { "SignAssemblyIT", "SignConnectorIT", "SignLabelIT", "SignPanelIT", "SignPostIT", "SignShapesIT" },
                upgraded.ItemTypes.Select(t => t.Name).OrderBy(n => n));
            Assert.Single(Host.File.ItemTypeLibraries);
            foreach (var type in new[] { "SignAssemblyIT", "SignPostIT" })
                Assert.Null(upgraded.GetItemTypeByName(type).GetPropertyByName("AlignmentName"));
            Assert.Null(upgraded.GetItemTypeByName("SignPostIT").GetPropertyByName("PayName"));
            Assert.Equal("CL-1", new AssemblyItemType(Element.FromStandIn(assemblyCell)).Alignment);
            Assert.Equal("CL-2", new AssemblyItemType(Element.FromStandIn(combined)).Alignment);
            foreach (var (cell, alignment, number, description) in new[] { (post, "CL-1", "700-1-11", "SINGLE POST"), (combined, "CL-2", "700-1-12", "MULTI POST") })
            {
                var postItem = new PostItemType(Element.FromStandIn(cell));
                Assert.Equal((alignment, number, description), (postItem.Alignment, postItem.PayItemNumber, postItem.PayItemDescription));
            }
            // After the upgrade, each panel's older PayItem value appears as both PayItemNumber
            // and PayItemDescription.
            Assert.Equal(new[] { "700-5-21", "700-5-22" }, panels.Select(p => new PanelItemType(Element.FromStandIn(p)).PayItemNumber));
            Assert.Equal(new[] { "700-5-21", "700-5-22" }, panels.Select(p => new PanelItemType(Element.FromStandIn(p)).PayItemDescription));

            // A panel placed since keeps its pay item at the next opening.
            var placed = Older(assemblyCell.AddChild(new ElementData { Kind = ElementKind.Cell, Model = Host.ActiveModel }), "SignPanelIT", "PayItemNumber", "700-5-30");
            new ItemTypeUpdater().UpdatePanelAndPostAttributes();
            Assert.Equal("700-5-30", new PanelItemType(Element.FromStandIn(placed)).PayItemNumber);
        }
    }
}
