using System;
using System.IO;
using System.Linq;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using Bentley.ECObjects.Instance;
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

            Assert.Contains("MUTCD", ORDSignsApp.appSettings.GetApplications());
            Assert.Contains(ORDSignsApp.appSettings.panelDefs, d => d.PanelName == "R1-1" && d.Sizes.Count > 0);
            Assert.Equal("Signs Proposed", ORDSignsApp.appSettings.GetStateLayer("Proposed"));
            Assert.NotEmpty(PeltelinSigns.labelSettings.SignLabelSettings);
        }

        [Fact]
        public void SettingsAreSavedAndDefaultsLoadOnFirstStartAndOnDefaults()
        {
            TestDrawing.Open();
            string defaultsFile = CheckCellFolderPaths.SettingsDefaultLocation;
            string shipped = File.ReadAllText(defaultsFile);
            try
            {
                // A change is saved at once (Run hooks SaveSettings), so a reload keeps it.
                Settings.Default.userZoomView = "7";
                Settings.Default.Reload();
                Assert.Equal("7", Settings.Default.userZoomView);

                // A new user's first start (MainAssembly ctor): folders loaded once, then flagged;
                // every session fills the toolbox settings that are still empty.
                string settingsFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                foreach (string saved in Directory.GetFiles(settingsFolder, "user.config", SearchOption.AllDirectories))
                    if (saved.Contains(typeof(StartTests).Assembly.GetName().Name + "_"))
                        File.Delete(saved);
                Settings.Default.Reload();
                var first = new SettingsUtility(false);
                Assert.False(first.FolderSettingsWasLoaded());
                first.LoadFolderSettings();
                first.AddDefaultsLoadedFlag();
                first.LoadDefaultToolboxSettings(false);
                Assert.Equal(CheckCellFolderPaths.ExpectedPanelPath, Settings.Default.userPanelBlockFolder);
                Assert.True(new SettingsUtility(false).FolderSettingsWasLoaded());
                for (int session = 0; session < 2; session++, Settings.Default.Reload())
                {
                    Assert.Equal("A", Settings.Default.userAssemblyNamePrefix);
                    Assert.Equal("Relative", Settings.Default.userRotation);
                    Assert.Equal("Sign Connectors", Settings.Default.userConnectorLayer);
                    Assert.Equal("0.00", Settings.Default.userStationPrecision);
                }

                // "Defaults" (btnDefaults_Click) puts the toolbox settings back.
                Settings.Default.userJustification = "Left";
                var defaults = new SettingsUtility(true);
                defaults.LoadFolderSettings();
                defaults.LoadDefaultToolboxSettings(true);
                Assert.Equal("Center", Settings.Default.userJustification);
            }
            finally
            {
                File.WriteAllText(defaultsFile, shipped);
                Settings.Default.userZoomView = "1";
            }
        }

        [Fact]
        public void OpeningMakesTheLibraryOnceAndUpgradesAnOlderOne()
        {
            TestDrawing.Open();
            Host.NewDesignFile();
            // An older library: pay item on the panel, PayName/PayItem on the post.
            using (var library = ItemTypeLibrary.Create("SignITL", ORDSignsApp.GetActiveDgnFile()))
            {
                var panel = library.AddItemType("SignPanelIT");
                foreach (var name in new[] { "PanelName", "PayItem" })
                    panel.AddProperty(name).Type = CustomProperty.TypeKind.String;
                var post = library.AddItemType("SignPostIT");
                foreach (var name in new[] { "AssemblyName", "PayName", "PayItem", "Station", "Alignment" })
                    post.AddProperty(name).Type = CustomProperty.TypeKind.String;
                library.Write();
            }
            var panelData = Host.ActiveModel.Add(new ElementData { Kind = ElementKind.Cell, Points = { new Bentley.GeometryNET.DPoint3d(0, 0, 0) } });
            var panelElement = Element.FromStandIn(panelData);
            var item = new CustomItemHost(panelElement, false).ApplyCustomItem(ItemTypeLibrary.FindByName("SignITL", ORDSignsApp.GetActiveDgnFile()).GetItemTypeByName("SignPanelIT"));
            ((IECValueContainer)item).GetPropertyValue("PayItem").StringValue = "700-1-11";
            item.WriteChanges();

            // The opening sequence of MainAssembly.
            SignsItemTypeLibrary.Create();
            SignsItemTypeLibrary.Create();
            new VersionTools.TransitionPlans.AN2APlan(restoreToCurrentVersion: false).ExecutePlan();
            new ItemTypeUpdater().UpdatePanelAndPostAttributes();

            var upgraded = ItemTypeLibrary.FindByName("SignITL", ORDSignsApp.GetActiveDgnFile());
            Assert.Equal(new[] { "SignAssemblyIT", "SignConnectorIT", "SignLabelIT", "SignPanelIT", "SignPostIT", "SignShapesIT" },
                upgraded.ItemTypes.Select(t => t.Name).OrderBy(n => n));
            Assert.Single(Host.File.ItemTypeLibraries);
            var postType = upgraded.GetItemTypeByName("SignPostIT");
            Assert.Null(postType.GetPropertyByName("PayName"));
            Assert.NotNull(postType.GetPropertyByName("PayItemNumber"));
            Assert.Equal("700-1-11", new PanelItemType(Element.FromStandIn(panelData)).PayItemNumber);
        }
    }
}
