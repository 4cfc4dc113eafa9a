/*
 * An element-set tool that shows a "Connector" command and a first-cell prompt when it is
 * constructed, and reports an error for any element modification. On restart it resets its data
 * point counter and installs a fresh instance.
 */
using Bentley.DgnPlatformNET.Elements;
using Bentley.DgnPlatformNET;


namespace BraviLia
{
    internal class DrawConnectorNew : DgnElementSetTool
    {
        int datapointcount = 0;
        NotifyMessageDetails details = new NotifyMessageDetails(OutputMessagePriority.Info, "", "", NotifyTextAttributes.None, OutputMessageAlert.None);

        Bentley.DgnPlatformNET.Elements.CellHeaderElement cell1, cell2;
        DrawConnectorNew()
        {
            NotificationManager.OutputPrompt("Select First Cell");
            ORDSignsApp.microstation.ShowCommand("Connector");

        }

        /// <summary>
        /// Returning Error means this tool modifies no element through the element-set path.
        /// </summary>
        public override StatusInt OnElementModify(Element element)
        {
            return StatusInt.Error;
        }

        protected override void OnRestartTool()
        {
            datapointcount = 0;

            // The new instance's constructor shows the command and prompt again.
            InstallNewInstance();
        }

        /// <summary>
        /// Installs a new instance of the tool
        /// </summary>
        public static void InstallNewInstance() => new DrawConnectorNew().InstallTool();
    }
}
