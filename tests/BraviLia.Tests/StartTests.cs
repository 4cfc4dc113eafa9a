using System.IO;
using System.Linq;
using Bentley.StandIn;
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
    }
}
