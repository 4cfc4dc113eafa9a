/*
 * A WPF toolbox control that gathers miscellaneous sign commands for the active MicroStation
 * design file. On construction it fills two combo boxes with the design's level names and
 * preselects the levels stored in user settings. It then hides several controls and relabels the
 * level captions. Most buttons start a MicroStation locate tool or install another tool instance.
 * The match-scale button rescales each assembly cell to the annotation scale and redraws the
 * cell's connector to its post.
 */
using Bentley.DgnPlatformNET;
using BraviLia;
using SignsCommon;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace APP.PeltelinSigns.Forms
{
    /// <summary>
    /// Interaction logic for Toolboxother.xaml
    /// </summary>
    public partial class ToolboxOther : UserControl
    {
        /// <summary>
        /// InitializeComponent must run first because SetLayers and the visibility changes below
        /// use the named controls it creates. An exception is logged, not rethrown, so the control
        /// can appear only partly set up.
        /// </summary>
        public ToolboxOther()
        {
            try
            {
                InitializeComponent();
                UserControlUtility.SetTheme(this);
                SetLayers();

                labelLayer.Content = "Set Level:";
                // These controls are collapsed rather than removed, so they stay defined but take
                // no layout space.
                labelSetLayer.Visibility = Visibility.Collapsed;
                chkConnectorLayer.Visibility = Visibility.Collapsed;
                btnConnectXref.Visibility = Visibility.Collapsed;

                expPlacement.Visibility = Visibility.Collapsed;
                btnGroupLabels.Visibility = Visibility.Collapsed;
                btnUnGroupLabels.Visibility = Visibility.Collapsed;
                exQuickBar.Visibility = Visibility.Collapsed;
                labelJigLayer.Content = "Set Level:";
            }
            catch (Exception exception)
            {
                AppLogger.Log("ToolboxOther - ToolboxOther: " + exception.Message);
            }
        }

        /// <summary>
        /// Rebuilds both level lists from the active file's level cache and preselects the saved
        /// levels. Its own exceptions are logged, so the boxes may be left empty.
        /// </summary>
        public void SetLayers()
        {
            try
            {
                string connectorLayer = Dralelin.Properties.Settings.Default.userConnectorLayer;
                string JigLayer = Dralelin.Properties.Settings.Default.userLabelJigLayer;
                // Clearing first means a repeated call refills the lists instead of duplicating
                // entries.
                cbConnectorLayer.Items.Clear();
                cbJigLayer.Items.Clear();
                List<string> layers = new List<string>();
                foreach (LevelHandle level in BraviLia.ORDSignsApp.GetActiveDgnFile().GetLevelCache().GetHandles())
                {
                    layers.Add(level.Name);
                }
                // Sorting once with the default string comparer gives both combo boxes the same
                // order.
                layers.Sort();
                foreach (string layer in layers)
                {
                    cbConnectorLayer.Items.Add(layer);
                    cbJigLayer.Items.Add(layer);
                }

                //Set Connector layer combo box
                if (cbConnectorLayer.Items.Contains(connectorLayer))
                {
                    cbConnectorLayer.Text = connectorLayer;
                }

                // The connector box above has no fallback and keeps its earlier text if its saved
                // level is missing. The jig box falls back to the literal text "0".
                if (cbJigLayer.Items.Contains(JigLayer))
                {
                    cbJigLayer.Text = JigLayer;
                }
                else
                {
                    cbJigLayer.Text = "0";
                }
            }
            catch (Exception exception)
            {
                AppLogger.Log("ToolboxOther - SetLayers: " + exception.Message);
            }
        }

        /// <summary>
        /// Hands control to a MicroStation locate session. Picking elements and drawing the
        /// connector happen inside DrawConnector, not here.
        /// </summary>
        private void btnConnect_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ORDSignsApp.microstation.CommandState.StartLocate(new DrawConnector());
            }
            catch (Exception exception)
            {
                AppLogger.Log("ToolboxOther - btnConnector_Click: " + exception.Message);
            }
        }

        private void btnCleanUp_Click(object sender, RoutedEventArgs e)
        {
            // Opens a modeless window, and each click creates a new instance.
            WindowCleanUp window = new WindowCleanUp();
            window.Show();
        }

        private void btnGroupLabels_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnUpdateAlignment_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnRemoveAssocation_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Starts a locate session in which RemoveAlignmentName works on the elements the
                // user picks.
                ORDSignsApp.microstation.CommandState.StartLocate(new RemoveAlignmentName());
            }
            catch (Exception exception)
            {
                AppLogger.Log("ToolboxOther - btnConvertFree_Click: " + exception.Message);
            }
        }

        private void btnUnGroupLabels_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnConnectXref_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Filters typing in the angle box. Setting e.Handled to true discards the keystroke, so
        /// only text that keeps the angle strictly between -360 and 360 gets through.
        /// </summary>
        private void tbAngle_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            try
            {
                double angle = 0;
                string text = e.Text;
                // Keeps only digits, '-' and '.'. If the result differs from the typed text, at
                // least one other character was typed.
                string match = new string((text.Where(c => char.IsDigit(c) || c == '-' || c == '.')).ToArray());
                if (text != match)
                {
                    e.Handled = true;
                    return;
                }

                // The angle the box would hold with the typed text in place of the selection.
                TextBox box = (TextBox)sender;
                // Builds the text the box would hold after this keystroke. Example: box "35",
                // caret at end, typing "0" gives 350, which is accepted; typing another "0" gives
                // 3500, which is rejected. Text that does not parse, such as "-" alone, leaves
                // angle at 0 and is accepted.
                double.TryParse(box.Text.Remove(box.SelectionStart, box.SelectionLength).Insert(box.SelectionStart, text), out angle);
                if ((angle > -360) && (angle < 360))
                {
                }
                else
                {
                    e.Handled = true;
                }
            }
            catch (Exception exception)
            {
                AppLogger.Log("ToolboxAssembly - cbAssemblies_MouseMove: " + exception.Message);
                // Any failure while checking also rejects the keystroke.
                e.Handled = true;
            }
        }

        private void btnQuick_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Visits each graphic element in the active model. Each assembly cell header is scaled
        /// uniformly about its origin so its X scale equals the annotation scale. Its connector is
        /// then removed and redrawn to the post found by assembly name. All of this runs
        /// synchronously before the await at the end.
        /// </summary>
        private async System.Threading.Tasks.Task DoWorkMatchScale()
        {
            int count = 0;
            int counted = 0;

            foreach (Bentley.DgnPlatformNET.Elements.Element element in BraviLia.ORDSignsApp.GetActiveDgnModel().GetGraphicElements())
            {
                count++;
                if (BraviLia.SignsItemTypeLibrary.IsAssemblyElement(element))
                {
                    counted++;
                    //get handle and element to replace 
                    Bentley.DgnPlatformNET.Elements.Element ele = Bentley.DgnPlatformNET.Elements.Element.GetFromElementRef(element.GetNativeElementRef());

                    if (element is Bentley.DgnPlatformNET.Elements.CellHeaderElement)
                    {
                        Bentley.GeometryNET.DVector3d scale = (element as Bentley.DgnPlatformNET.Elements.CellHeaderElement).Scale;
                        Bentley.GeometryNET.DPoint3d origin = new Bentley.GeometryNET.DPoint3d(0, 0, 0);
                        (element as Bentley.DgnPlatformNET.Elements.CellHeaderElement).GetTransformOrigin(out origin);

                        double fac = 1;
                        // A near-zero X scale leaves fac at 1, an identity transform, and avoids
                        // dividing by zero.
                        if (scale.X > 1e-5)
                        {
                            // Example: annotation scale 2 and current X scale 0.5 give fac 4, so X
                            // becomes 2. Y and Z are multiplied by the same 4 whatever their
                            // current values.
                            fac = BraviLia.PeltelinSigns.GetAnnoScale / scale.X;
                        }

                        // Using the cell's own origin as the fixed point keeps the cell in place
                        // while it grows or shrinks.
                        Bentley.DgnPlatformNET.TransformInfo transInfo = new Bentley.DgnPlatformNET.TransformInfo(Bentley.GeometryNET.DTransform3d.FromUniformScaleAndFixedPoint(origin, fac));
                        element.ApplyTransform(transInfo);

                        //replace the element in the dgn
                        element.ReplaceInModel(ele);
                        //remove the connector on the post in the dgn
                        BraviLia.PeltelinSigns.RemoveConnector(element as Bentley.DgnPlatformNET.Elements.CellHeaderElement);

                        //redo connector on the post in the dgn
                        string asmName = BraviLia.PeltelinSigns.GetAssemblyNameFromAssembly(element as Bentley.DgnPlatformNET.Elements.CellHeaderElement);
                        // If no post is found, the old connector has already been removed and no
                        // new one is drawn.
                        Bentley.DgnPlatformNET.Elements.Element post = BraviLia.PeltelinSigns.FindPostFromAssemblyName(asmName);
                        if (post != null)
                        {
                            // The same element IDs are looked up through the COM interop model
                            // because DrawConnectorLine takes interop cell elements. The
                            // assembly's graphic group is reused for the new line.
                            Bentley.Interop.MicroStationDGN.Element ec = ORDSignsApp.microstation.ActiveModelReference.GetElementByID64((long)element.ElementId);
                            Bentley.Interop.MicroStationDGN.Element ep = ORDSignsApp.microstation.ActiveModelReference.GetElementByID64((long)post.ElementId);
                            BraviLia.PlacementGuide.DrawConnectorLine(ec.AsCellElement(), ep.AsCellElement(), asmName, false, ec.GraphicGroup);
                        }
                    }
                }
            }

            await System.Threading.Tasks.Task.Run(() => { });
        }

        private async System.Threading.Tasks.Task DoNothing()
        {
            await System.Threading.Tasks.Task.Run(() => { });
        }

        private async void btnMatchScale_Click(object sender, RoutedEventArgs e)
        {
            // Control returns only after every assembly has been processed, since the work runs
            // before the final await.
            await DoWorkMatchScale();
        }

        private void btnUpdateStations_Click(object sender, RoutedEventArgs e)
        {
            // Updates posts with stations across the whole drawing in a single call, with no
            // locate step.
            BraviLia.UpdatePost.UpdatePostWithStationsInDrawing();
        }

        private void btnUpdatePayItems_Click(object sender, RoutedEventArgs e)
        {
            BraviLia.UpdatePost.UpdatePayItemsInDrawing();
        }

        private void btnChangeAlignments_Click(object sender, RoutedEventArgs e)
        {
            // Installs a new ChangeAlignmentTool instance, which then takes over user input.
            BraviLia.ChangeAlignmentTool.InstallNewInstance();
        }

        private void btnCopyAssembly_Click(object sender, RoutedEventArgs e)
        {
            
                BraviLia.CopyAssemblyTool.InstallNewInstance();

        }

        private void btnMoveReferenceAttachment_Click(object sender, RoutedEventArgs e)
        {
            BraviLia.MoveReferenceAttachmentTool.InstallNewInstance();
        }
    }
}
