/*
 * An element-set tool that lets the user drag a reference attachment to a new position. The first
 * data button locates an element that must come from an attachment. It records the start point and
 * that element's model, then loads the model's elements and transforms them for dynamic display.
 * Each later data button moves the attachment by the offset from the start point, then refreshes
 * the view, replaces connectors and updates post and label stations. It then takes the new point
 * as the start, so the user can keep moving. Reset clears the state, removes highlights and exits.
 */
using System;
using System.Collections.Generic;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;

namespace BraviLia
{
    class MoveReferenceAttachmentTool : DgnElementSetTool
    {
        protected override string GetToolName()
        {
            return "Move reference attachment";
        }

        /// <summary>
        /// The located elements are not modified in place; the move is done on the attachment in
        /// MoveReferenceAttachment.
        /// </summary>
        protected override bool IsModifyOriginal()
        {
            return false;
        }

        private DgnModel SelectedModel { get; set; }

        private DPoint3d StartPoint { get; set; }

        protected override void OnPostInstall()
        {
            // Element picking and AccuSnap locate and snap are turned on before the base
            // post-install and the prompt.
            BeginPickElements();
            AccuSnap.LocateEnabled = true;
            AccuSnap.SnapEnabled = true;
            base.OnPostInstall();
            NotificationManager.OutputPrompt("Select an element from the referenced file you want to move.");
        }

        /// <summary>
        /// Rebuilds connectors for the post items that ElementUtility finds in the moved model.
        /// </summary>
        private void ReplaceConnectors()
        {
            ElementUtility.ReplaceConnectors(ElementUtility.FindPostItemTypesFromModel(SelectedModel));
        }

        public override StatusInt OnElementModify(Element element)
        {
            return StatusInt.Error;
        }

        protected override void OnRestartTool()
        {
            InstallNewInstance();
        }

        protected override bool OnResetButton(DgnButtonEvent ev)
        {
            // Reset clears the selection and exits the tool; it does not restart it.
            InitializeTool();
            ExitTool();
            return true;
        }

        public static void InstallNewInstance()
        {
            var tool = new MoveReferenceAttachmentTool();
            tool.InstallTool();

            //! Pause to prevent "Installed tool does not match expected." message.
            System.Threading.Thread.Sleep(3000);
        }

        /// <summary>
        /// Overriding this method allows dynamic drawing of the selected element.
        /// </summary>
        protected override void OnDynamicFrame(DgnButtonEvent ev)
        {
            // Nothing is drawn before the first pick. After it, the selected elements are drawn
            // shifted from StartPoint to the cursor.
            if (SelectedElements.Count > 0)
            {
                ElementUtility.DrawDynamicElements(SelectedElements, StartPoint, ev.Point);
            }
        }

        /// <summary>
        /// Applies the transform info that ElementUtility returns for SelectedModel to each
        /// selected element; it runs again after each reload of the list.
        /// </summary>
        private void ApplyTransformToSelectedElements()
        {
            var transformInfo = ElementUtility.GetDgnTransformInfo(SelectedModel);
            foreach (var ele in SelectedElements)
            {
                ele.ApplyTransform(transformInfo);
            }
        }

        private Bentley.Interop.MicroStationDGN.Transform3d CalculateTransform(DPoint3d startPoint, DPoint3d endPoint)
        {
            var modelRef = ElementUtility.GetModelReference(SelectedModel.ModelName);
            double uorPerMaster = SelectedModel.GetModelInfo().UorPerMaster;

            // The offset from StartPoint is in UORs, and dividing each axis by UorPerMaster gives
            // master units. For example, 20000 UORs at 10000 UORs per master becomes 2. The
            // interop call builds a translation from that point.
            var pointToMove = endPoint - StartPoint;

            var movePoint = new Bentley.Interop.MicroStationDGN.Point3d
            {
                X = pointToMove.X / uorPerMaster,
                Y = pointToMove.Y / uorPerMaster,
                Z = pointToMove.Z / uorPerMaster
            };

            return ORDSignsApp.microstation.Transform3dFromPoint3d(ref movePoint);
        }

        private void MoveReferenceAttachment(DPoint3d endPoint)
        {
            var modelRef = ElementUtility.GetModelReference(SelectedModel.ModelName);

            // When no model reference matches the model's name, nothing moves.
            if (modelRef == null)
            {
                return;
            }

            var transform = CalculateTransform(StartPoint, endPoint);

            var attachment = modelRef.AsAttachment;
            // The translation is applied to the attachment, and Rewrite stores the changed
            // attachment.
            attachment.Transform(ref transform, true);
            attachment.Rewrite();
        }

        /// <summary>
        /// Refresh view ...
        /// </summary>
        private static void RedrawView(int viewNumber)
        {
            // Copies the active view group into a new transient group, gives it the active view
            // information for this view number and makes it the active group.
            ViewInformation view = ORDSignsApp.GetActiveDgnFile().GetViewGroups().GetActiveViewInformation(viewNumber);

            var vg = new ViewGroup(ORDSignsApp.GetActiveDgnModel(), true, "Transient View Group", false);
            var options = new ViewGroupCopyOptions();
            options.NewName = "Transient View Group";

            vg.From(ORDSignsApp.GetActiveDgnFile().GetViewGroups().GetActive(), options);
            vg.SetViewInformation(view, viewNumber);

            ORDSignsApp.GetActiveDgnModel().GetDgnFile().GetViewGroups().MakeActive(vg, false);
        }

        /// <summary>
        /// Reports whether the element is not reached through an attachment and its ID exists in
        /// the active model; the interop lookup throws when the ID is not found, and the catch
        /// turns that into false.
        /// </summary>
        private static bool IsElementInActiveDgnModel(Element element)
        {
            bool exists = !element.DgnModelRef.IsDgnAttachment;
            try
            {
                ORDSignsApp.microstation.ActiveModelReference.GetElementByID64((long)element.ElementId);
            }
            catch (Exception)
            {
                exists = false;
            }

            return exists;
        }

        protected override bool OnDataButton(DgnButtonEvent ev)
        {
            if (SelectedElements.Count == 0)
            {
                var hitPath = DoLocate(ev, true, 0);

                if (hitPath == null)
                {
                    return false;
                }

                var cursorElement = hitPath.GetCursorElement();
                if (cursorElement == null) return false;

                // Elements in the active model itself are rejected; only an element reached
                // through an attachment starts a move.
                if (IsElementInActiveDgnModel(cursorElement))
                {
                    return false;
                }

                StartPoint = ev.Point;


                // The whole model of the picked element is loaded, so all of its elements move
                // together in dynamics.
                SelectedModel = cursorElement.DgnModelRef.GetDgnModel();

                SelectedElements = ElementUtility.GetElementsFromModel(SelectedModel);

                ApplyTransformToSelectedElements();

                // If the model has no elements, dynamics do not start, and the next data button
                // finds the list empty and locates again.
                if (SelectedElements.Count > 0)
                {
                    BeginDynamics();
                    NotificationManager.OutputPrompt("Select new position data point.");
                }
            }
            else
            {
                // A click on the start point is ignored, so a zero move is never applied.
                if (ev.Point == StartPoint) return false;

                // The flag is true during the move, redraw, connector replacement and station
                // update, and false after them.
                PeltelinSigns.IsPlacementCmd = true;

                MoveReferenceAttachment(ev.Point);

                RedrawView(ev.ViewNumber);
                ReplaceConnectors();
                ElementUtility.UpdatePostAndLabelStationFromActiveDgnModel();

                PeltelinSigns.IsPlacementCmd = false;

                // The clicked point becomes the new start, and the elements are reloaded and
                // transformed, so dynamics continue for another move from there.
                StartPoint = ev.Point;
                SelectedElements = ElementUtility.GetElementsFromModel(SelectedModel);
                ApplyTransformToSelectedElements();

                return true;
            }

            return true;
        }

        /// <summary>
        /// Clears the selection, model and start point so the next data button begins a new pick,
        /// and removes all highlights.
        /// </summary>
        private void InitializeTool()
        {
            SelectedElements.Clear();
            SelectedModel = null;
            StartPoint = new DPoint3d();

            PeltelinSigns.RemoveAllHighlightsFromDrawing();
        }

        /// <summary>
        /// Starts empty; whether it has elements is what separates the first data button from later
        /// ones.
        /// </summary>
        private List<Element> SelectedElements { get; set; } = new List<Element>();
    }
}
