using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Bentley.StandIn;
using Dralelin.Properties;
using SignsCommon;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BraviLia.Tests
{
    /// <summary>
    /// Opens a new drawing in the stand-in host with the add-in loaded as the host loads it, then
    /// does LoadMain's own lines up to the main form (WPF does not run here).
    /// </summary>
    internal static class TestDrawing
    {
        /// <summary>
        /// Because the add-in loads only once per test process, each Open after the first does not
        /// add another ElementChangedEvent handler.
        /// </summary>
        static bool loaded;

        public static string DataDir => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data");

        public static void Open()
        {
            Host.NewDesignFile();
            // These are the level names that the tests look up later, such as "Signs Proposed" for
            // posts and "Sign Jig" for the jig line.
            Host.File.AddLevel("Signs Proposed", 3);
            Host.File.AddLevel("Signs Existing", 4);
            Host.File.AddLevel("Sign Labels", 5);
            Host.File.AddLevel("Sign Connectors", 6);
            Host.File.AddLevel("Sign Jig", 7);
            // The folder path ends with a separator, so a library file name can be appended to it
            // directly.
            Settings.Default.userPanelBlockFolder = DataDir + Path.DirectorySeparatorChar;
            Settings.Default.userPostBlockLib = Path.Combine(DataDir, "Posts.cel");
            Settings.Default.userCustomGuide = Path.Combine(DataDir, "Guide.cel");
            Settings.Default.userJustification = "Center";
            Settings.Default.userRotation = "Relative";
            // Connect-on-place starts on in every test, and tests that want no connector turn it
            // off afterwards.
            Settings.Default.userConnectOnPlace = true;

            if (!loaded)
            {
                Host.LoadAddIn(typeof(ORDSignsApp).Assembly.Location);
                loaded = true;
                // LoadMain, before new MainForm():
                ORDSignsApp.peltelinSigns = new PeltelinSigns();
                // ElementChangedInModel is non-public and static, so it is found by reflection and
                // bound to the event's delegate type; CreateDelegate throws if its signature does
                // not match.
                var handler = typeof(ORDSignsApp).GetMethod("ElementChangedInModel", BindingFlags.NonPublic | BindingFlags.Static);
                ORDSignsApp.App.ElementChangedEvent += (Bentley.MstnPlatformNET.AddIn.ElementChangedEventHandler)Delegate.CreateDelegate(typeof(Bentley.MstnPlatformNET.AddIn.ElementChangedEventHandler), handler);
                ApplicationFolders appFolders = new ApplicationFolders();
                appFolders.AssemblyLocation = typeof(ORDSignsApp).Assembly.Location;
                ORDSignsApp.appSettings = new ApplicationSettings(appFolders.AppExecutable, ORDSignsApp.log);
                PeltelinSigns.labelSettings = new LabelSettings();
            }
            // MainAssembly ctor: the settings still empty take the shipped defaults.
            new SettingsUtility(false).LoadDefaultToolboxSettings(false);
            PeltelinSigns.IsPlacementCmd = false;
            // Clearing m_al and the alignment selection stops an alignment picked in an earlier
            // test from carrying over into this one.
            PeltelinSigns.m_al = null;
            PeltelinSigns.AlignmentSelection = new AlignmentSelection();
            SignsItemTypeLibrary.Create();
        }

        /// <summary>An assembly of catalog panels, as the Assembly Creation tab builds it.</summary>
        public static SignAssembly NewAssembly(string name, params string[] panelNames)
        {
            var assembly = new SignAssembly { Name = name, CreatedTime = DateTime.Now };
            int column = 0;
            foreach (string panelName in panelNames)
            {
                // First throws when the catalog has no panel with that name, and each panel takes
                // the first listed size.
                var def = ORDSignsApp.appSettings.panelDefs.First(d => d.PanelName == panelName);
                var panel = new SignPanel
                {
                    AssemblyName = name,
                    Application = def.App,
                    PanelClass = def.ClassName,
                    PanelName = def.PanelName,
                    PanelDescription = def.PanelDesc,
                    PanelSize = def.Sizes.First(),
                    State = "Proposed",
                };
                // Locations count up from "F00" in argument order, so two panels get "F00" and
                // "F01".
                panel.Location = "F0" + column++;
                assembly.Panels.Add(panel);
            }
            assembly.Structure = "Panel and Post";
            assembly.Post = new SignPost { Installation = "Ground Mount", Mounting = "Single Post", State = "Proposed", SignType = "Single Column", Option = "U-Channel" };
            PeltelinSigns.CurAssembly = assembly;
            // cbOption_SelectionChanged in Create mode
            var postDef = new PeltelinSignsXmlPosts(ORDSignsApp.appSettings.peltelinXmlDoc).GetPostDefs().Find(a => a.Installation == assembly.Post.Installation &&
                a.Mounting == assembly.Post.Mounting && a.State == assembly.Post.State && a.SignType == assembly.Post.SignType && a.Option == assembly.Post.Option);
            // Find returns null when no post definition matches all five fields, and then this
            // line throws.
            PeltelinSigns.CurAssembly.Post.BlockName = postDef.BlockName;
            PeltelinSigns.CurAssembly.Post.PayName = postDef.PayName;
            PeltelinSigns.CurAssembly.Post.PayItem = postDef.PayItem;
            return assembly;
        }

        public static ElementData[] Elements(Func<Bentley.DgnPlatformNET.Elements.Element, bool> test) =>
            Host.ActiveModel.Elements.Where(e => test(Bentley.DgnPlatformNET.Elements.Element.FromStandIn(e))).ToArray();
    }
}
