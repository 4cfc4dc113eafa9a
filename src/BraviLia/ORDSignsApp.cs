namespace BraviLia
{
    using System;
    using Bentley.MstnPlatformNET;
    using Bentley.MstnPlatformNET.InteropServices;
    using APP.PeltelinSigns.Forms;
    using SignsCommon;
    using Dralelin.Properties;
    using Bentley.DgnPlatformNET.Elements;
    using Bentley.DgnPlatformNET;
    using Bentley.GeometryNET;
    using System.ComponentModel;
    using System.Windows.Forms;

    /// <summary>
    /// AddIn Singleton Class
    /// </summary>
    [AddIn(MdlTaskID = "BraviLia")]
    public sealed class ORDSignsApp : AddIn
    {
        /// <summary>
        /// Stays null if AppLogger throws an ArgumentException in Run.
        /// </summary>
        public static AppLogger log;

        internal static PeltelinSigns peltelinSigns;
        public static ApplicationSettings appSettings;
        public static MainForm mainForm;

        public static ORDSignsApp App
        {
            get;
            private set;
        }

        public static string CellLibraryFolderForPlacement { get; set; }
        public static string CellLibraryForPlacement { get; set; }
        public static string CellNameForPlacement { get; set; }
        public static Bentley.Interop.MicroStationDGN.CellElement Assembly2ConnectCell { get; set; }
        public static Bentley.Interop.MicroStationDGN.Application microstation
        {
            get;
            private set;
        }

        // This constructor is needed by MicroStation.
        public ORDSignsApp(IntPtr mdlDesc) : base(mdlDesc)
        {
            // Set when MicroStation constructs the add-in, so Instance() and App are valid before
            // Run.
            App = this;
        }

        /// <summary>
        /// Run Function gets called when the dll is loaded by microstation
        /// </summary>
        /// <param name="commandLine">Any command line arguments you want to pass to to your dll</param>
        /// <returns>An integer that represents your AddIns return result for it's run function</returns>
        /// <remarks>If you do not want your dll to remain loaded, return a non-zero value from this method,
        /// this is the recommended practice if your addin loads dynamically based upon keyins</remarks>
        protected override int Run(string[] commandLine)
        {
            try
            {
                // Only ArgumentException is caught here. Any other exception leaves Run.
                log = new AppLogger(@"\BraviLia.Log", @"\Renvoto");
            }
            catch (System.ArgumentException ex)
            {
                System.Console.WriteLine("LOGGER EXCEPTOION DURING RUN: " + ex.Message);
            }
            Log("PELTELIN ORD SIGN SESSION STARTED");
            // Set when the add-in runs, so key-ins work before the main form is loaded.
            microstation = Bentley.MstnPlatformNET.InteropServices.Utilities.ComApp;
            // Removing before adding keeps a single SaveSettings handler if Run executes again.
            // Removing a handler that is not attached does nothing.
            Dralelin.Properties.Settings.Default.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(SaveSettings);
            Dralelin.Properties.Settings.Default.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(SaveSettings);
            // Returning zero keeps the add-in loaded.
            return 0;
        }

        /// <summary>
        /// Get the singleton object.
        /// This is the recommended way to get the singleton.
        /// </summary>
        /// <returns></returns>
        public static ORDSignsApp Instance()
        {
            return App;
        }

        //-----------------------------Methods used by Keyin handlers-------------------------------/

        /// <summary>
        /// Load Main Dialog
        /// </summary>
        internal void LoadMain()
        {
            peltelinSigns = new PeltelinSigns();

            // This allows the accessor to know about changed elements in the model; removing first
            // keeps a single handler when the main form is loaded again.
            ORDSignsApp.App.ElementChangedEvent -= new ElementChangedEventHandler(ElementChangedInModel);
            ORDSignsApp.App.ElementChangedEvent += new ElementChangedEventHandler(ElementChangedInModel);

            ApplicationFolders appFolders = new ApplicationFolders();
            appFolders.AssemblyLocation = base.GetType().Assembly.Location;
            appSettings = new ApplicationSettings(appFolders.AppExecutable, log);

            // Label styles are read from file here, before the main form is built.
            PeltelinSigns.labelSettings = new LabelSettings();

            // Starts with placement off, so deletions from here on go through the cleanup in
            // ElementChangedInModel.
            PeltelinSigns.IsPlacementCmd = false;
            mainForm = new MainForm();
            mainForm.Show();
        }

        /// <summary>
        /// Returns true if c0 and c1 are cell headers with equal snap origins
        /// </summary>
        /// <param name="c0"></param>
        /// <param name="c1"></param>
        /// <returns></returns>
        private static bool TestCellsAndEqualOrigins(Element c0, Element c1)
        {
            // The type check is by name text, so any type whose name contains "CellHeaderElement"
            // passes.
            if (false == c0.GetType().ToString().Contains("CellHeaderElement"))
            {
                return false;
            }

            if (false == c1.GetType().ToString().Contains("CellHeaderElement"))
            {
                return false;
            }

            DPoint3d p0 = new DPoint3d(0, 0, 0);
            (c0 as CellHeaderElement).GetSnapOrigin(out p0);

            DPoint3d p1 = new DPoint3d(0, 0, 0);
            (c1 as CellHeaderElement).GetSnapOrigin(out p1);

            // Origins must match exactly, with no tolerance.
            if (false == p0.Equals(p1))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns false if element station values are equal
        /// </summary>
        /// <param name="c0"></param>
        /// <param name="c1"></param>
        /// <returns></returns>
        private static bool IsStationChange(Element c0, Element c1)
        {
            PostItemType p0 = new PostItemType(c0);
            PostItemType p1 = new PostItemType(c1);
            string s0 = p0.Station;
            string s1 = p1.Station;

            // Exact, case- and whitespace-sensitive comparison, so " 10+00" and "10+00" count as a
            // change.
            if (s0.Equals(s1))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Responds to element changes in the model to handle delete behavior
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="Args"></param>
        private static void ElementChangedInModel(object sender, ElementChangedEventArgs Args)
        {
            // Don't process if element to be changed was created by this block of code.
            if (PeltelinSigns.IsPlacementCmd)
            {
                // Changes made while a placement command runs are ignored, so this add-in's own
                // edits do not trigger cleanup.
                return;
            }

            // Only deletions are handled. Adds and modifications pass through untouched.
            if (ChangeTrackKind.Delete == Args.Change)
            {
                // Built from the old reference, which still holds the deleted element's data.
                Element element = Element.GetFromElementRef(Args.OldElementRef);
                // Remove labels anchored by deleted element
                if (true == SignsItemTypeLibrary.IsAssemblyElement(element))
                {
                    // Assembly is tested before post. An element matching both gets only the
                    // assembly cleanup.
                    PeltelinSigns.RemoveLabels(element.ElementId);
                    PeltelinSigns.RemoveConnector(element);
                }
                else if (true == SignsItemTypeLibrary.IsPostElement(element))
                {
                    PeltelinSigns.RemoveLabels(element.ElementId);
                    PeltelinSigns.RemoveConnectorByPost(element);
                }
                // Remove assembly shape if label anchor was deleted
                else
                {
                    LabelItemType labelItemType = new LabelItemType(element);
                    // HasShape must be exactly "True". Other casings do not remove the shape.
                    if (true == labelItemType.IsValid && "True" == labelItemType.HasShape)
                    {
                        PeltelinSigns.RemoveShapeWithId(element.ElementId);
                    }
                }
            }
        }

        /// <summary>
        /// Finds the assembly cell for an assembly or post element, then rebuilds the connectors of
        /// all its posts.
        /// </summary>
        private static void ReconnectAllAssemblyPosts(Element element)
        {
            Element assemblyCellElement = null;
            // An assembly can be replaced by a cell with x, y posts and split lines
            // In this case, the element is a cell that must connect posts through the split lines
            if (true == SignsItemTypeLibrary.IsAssemblyElement(element))
            {
                assemblyCellElement = element;
            }
            // For move, posts and lines change coordinates - anchor cell element must be found
            else if (true == SignsItemTypeLibrary.IsPostElement(element))
            {
                string assemblyName = new PostItemType(element).AssemblyName;
                assemblyCellElement = PeltelinSigns.FindAssemblyFromPostElement(element);
                if (null == assemblyCellElement)
                {
                    // Falls back to the assembly name stored on the post when the direct lookup
                    // finds nothing.
                    assemblyCellElement = ElementUtility.FindAssemblyByName(assemblyName);
                }
            }

            if (null == assemblyCellElement)
            {
                // Elements that are neither an assembly nor a post end here.
                Log("ReconnectAllAssemblyPosts(): Invalid element");
                return;
            }

            ElementUtility.ReplaceConnectors(PeltelinSigns.FindAllPostsFromAssemblyElement(assemblyCellElement));
        }

        private static void SaveSettings(object sender, PropertyChangedEventArgs e)
        {
            // Each settings change is written to disk at once.
            Dralelin.Properties.Settings.Default.Save();
        }

        //-----------------------------Place Cell Setup-------------------------------/

        /// <summary>
        /// Returns Active DGN model information
        /// </summary>
        public static DgnModel GetActiveDgnModel()
        {
            return Session.Instance.GetActiveDgnModel();
        }

        /// <summary>
        /// Returns Active DGN file information
        /// </summary>
        public static DgnFile GetActiveDgnFile()
        {
            return Session.Instance.GetActiveDgnFile();
        }

        /// <summary>
        /// Report HorizontalAlignment
        /// </summary>
        /// <param name="reportAsAnnotation">unused now</param>
        internal void HorizontalAlignmentReport(bool reportAsAnnotation)
        {
        }

        //******************LOGGER FUNCTIONS*****************//
        public static void Log(string message)
        {
            MessageGenerator messageUser = new MessageGenerator(new LogMessage());
            messageUser.SendMessageToUser(message);
        }

        public static void LogEx(Exception ex)
        {
            MessageGenerator messageUser = new MessageGenerator(new LogMessage());
            messageUser.SendExceptionToUser(ex);
        }
    }

    /// <summary>
    /// Keyin Handlers - Add your Keyins to the KeyinTree.xml file
    /// </summary>
    public class Keyin
    {
        // All methods must be static and have the same signature as below
        public static void CmdLoadMain(string unparsed)
        {
            // The key-in text is ignored. Each call runs LoadMain, which builds and shows a new
            // main form.
            ORDSignsApp.Instance().LoadMain();
        }

        public static void CmdUpdateStation(string unparsed)
        {
            UpdatePost.UpdatePostWithStationsInDrawing();
        }
    }
}
