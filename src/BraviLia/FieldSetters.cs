/*
 * Moves sign panel field values between a SignPanel and the enter data texts of a MicroStation
 * cell. SetFields(panel) attaches the panel's cell library, builds the panel cell and marks one
 * slot in Fields and FieldsUsed per data entry text. SetFields(id, ref panel) reads those texts
 * from a placed cell, and InsertFieldData writes Fields back into them. All three walk the cell
 * with the same descending enumeration, so field indexes follow text order. SetFields(panel) and
 * InsertFieldData first screen the cell with the private grouped-hole tests and leave such cells
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bentley.Interop.MicroStationDGN;
using Dralelin.Properties;
using System.IO;
using System.Windows;
using SignsCommon;

namespace BraviLia
{
    public class FieldSetters
    {
        public FieldSetters() { }

        /// <summary>
        /// Takes the start point of each line and arc child in enumeration order and repeats the
        /// first point at the end to close the polygon. A shape with no line or arc children leaves
        /// the list empty, and list[0] then throws.
        /// </summary>
        private Point3d[] GetVerticesFromComplexShape(ComplexShapeElement complexShape)
        {
            List<Point3d> list = new List<Point3d>();
            
            ElementEnumerator childrenOfBigShape = complexShape.GetSubElements();

            childrenOfBigShape.Reset();
            while (childrenOfBigShape.MoveNext())
            {

                Element child = childrenOfBigShape.Current;
                if (child.IsLineElement())
                {
                    list.Add(child.AsLineElement().StartPoint);
                }

                if (child.IsArcElement())
                {
                    list.Add(child.AsArcElement().StartPoint);
                }
            }


            list.Add(list[0]);

            return list.ToArray();
        }

        private bool CheckIfBigShapeEnclosesSmallShape(ComplexShapeElement bigComplexShape, ComplexShapeElement smallComplexShape)
        {
            try
            {
                
                Point3d[] smallShapeVertices = GetVerticesFromComplexShape(smallComplexShape);
                Point3d[] bigShapeVertices = GetVerticesFromComplexShape(bigComplexShape);

                // Each vertex of the small shape is tested against the big shape's outline. Only a
                // negative result from Point3dInPolygonXY, called with a 0.001 tolerance, ends the
                // test with false. Any exception is written to the console and also gives false.
                for (int i = 0; i < smallShapeVertices.Count(); i++)
                {
                    Point3d point = smallShapeVertices[i];
                    Point3d[] polygon = bigShapeVertices;
                    if (0 > ORDSignsApp.microstation.Point3dInPolygonXY(ref point, ref polygon, 0.001))
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("EXCEPTION - CheckIfBigShapeEnclosesSmallShape:" + ex.Message);
            }



            return false;
        }

        /// <summary>
        /// Scans the cell's children for closed hole shapes and returns true at the first one whose
        /// area is no larger than the given shape's. For example, a solid of area 100 with a hole
        /// of 40 gives true, while a hole of 120 alone gives false.
        /// </summary>
        private bool EnclosesShapeWithHole(CellElement cell, ComplexShapeElement complexShape)
        {
            ElementEnumerator children = cell.GetSubElements();

            children.Reset();
                
            while (children.MoveNext())
            {

                Element child = children.Current;

                if (child.IsComplexShapeElement())
                {
                    if (child.AsComplexShapeElement().IsClosedElement() && child.AsComplexShapeElement().IsHole)
                    {

                        CheckIfBigShapeEnclosesSmallShape(complexShape, child.AsComplexShapeElement());

                        if (complexShape.Area() >= child.AsComplexShapeElement().Area())
                        {
                            return true;
                        }
                    }
                }

            }

            return false;
        }


        /// <summary>
        /// True when some closed shape in this cell that is not a hole passes EnclosesShapeWithHole
        /// against the hole shapes of the same cell.
        /// </summary>
        private bool IsGroupedHoleElement(CellElement cell)
        {

            ElementEnumerator children = cell.GetSubElements();

            children.Reset();
            while (children.MoveNext())
            {

                Element child = children.Current;
                if (child.IsComplexShapeElement())
                {
                    if (child.AsComplexShapeElement().IsClosedElement() && !child.AsComplexShapeElement().IsHole && EnclosesShapeWithHole(cell, child.AsComplexShapeElement()))
                    {
                        return true;
                    }
                }
            }

            return false;

        }

        /// <summary>
        /// Only children that are themselves cells are examined, each through IsGroupedHoleElement;
        /// the outer cell's own shapes are not tested.
        /// </summary>
        private bool CellContainsGroupedHole(CellElement cell)
        {

            ElementEnumerator eEnum = cell.GetSubElements();

            eEnum.Reset();
            while (eEnum.MoveNext())
            {
                Element oElement;

                oElement = eEnum.Current;
                if (oElement.IsCellElement() && IsGroupedHoleElement(oElement.AsCellElement()))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True as soon as one text element among the cell's sub-elements has at least one data
        /// entry region.
        /// </summary>
        private bool CellContainsEnterDataField(CellElement cell)
        {

            ElementEnumerator eEnum = cell.GetSubElements();

            eEnum.Reset();
            while (eEnum.MoveNext())
            {
                Element oElement;
                oElement = eEnum.Current;
                if (oElement.IsTextElement())
                {
                    if (oElement.AsTextElement().DataEntryRegionsCount > 0)
                    {
                        return true;
                    }
                }
            }

            return false;

        }


        /// <summary>
        /// A cell without enter data fields is always allowed because there is nothing to change; a
        /// grouped hole blocks only cells that also have fields.
        /// </summary>
        private bool EnterDataFieldCellCanBeModified(CellElement cell)
        {

            if (!CellContainsEnterDataField(cell))
            {
                return true;
            }

            if (CellContainsGroupedHole(cell))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Changes values of enter data fields
        /// </summary>
        /// <param name="oCell">cell that contains the enter data fields</param>
        /// <param name="panel">SignPanel object that contains the values of the enter data fields</param>
        /// <returns>cell with modified enter data field values</returns>
        public CellElement InsertFieldData(CellElement oCell, SignPanel panel)
        {

            if (!EnterDataFieldCellCanBeModified(oCell))
            {
                string msg = "Cell contains a grouped hole. Unable to change field data.";
                ORDSignsApp.microstation.MessageCenter.AddMessage(msg, "", MsdMessageCenterPriority.msdMessageCenterPriorityInfo, false);
                ORDSignsApp.Log(msg);
                return oCell;
            }

            // The cell is erased from view before its texts change and redrawn in normal mode
            // afterwards; the catch redraws it too, so an error does not leave it erased.
            oCell.Redraw(MsdDrawingMode.msdDrawingModeErase);

            try
            {
                int f = 0;
                int nEntityType = 0;

                oCell.ResetElementEnumeration();
                // Passing true makes the enumeration descend into nested cells, giving the text
                // order that SetFields uses to number fields.
                while (oCell.MoveToNextElement(true, ref nEntityType))
                {
                    // Each sub-element is edited as a copy and then written back with
                    // ReplaceCurrentElement.
                    Element subElementCopy = oCell.CopyCurrentElement();

                    if (subElementCopy.IsTextElement() && subElementCopy.AsTextElement().DataEntryRegionsCount > 0)
                    {
                        // Only texts with exactly one data entry region take a value and advance
                        // f; texts with several regions are passed over without using an index.
                        if (subElementCopy.AsTextElement().DataEntryRegionsCount == 1)
                        {
                            // A blank field keeps the text's current content but still uses its
                            // index. With Fields {"I-95", " ", "EXIT"}, the first and third texts
                            // change and the second stays as it was. An index past the end of
                            // Fields throws, and the catch handles it.
                            if (panel.Fields[f].Trim().Length > 0)
                            {
                                subElementCopy.AsTextElement().Text = panel.Fields[f];

                                subElementCopy.AsTextElement().set_DataEntryRegionText(1, panel.Fields[f]);

                                oCell.ReplaceCurrentElement(subElementCopy);
                            }

                            f++;
                        }
                    }
                }

                oCell.Redraw(MsdDrawingMode.msdDrawingModeNormal);
                return oCell;
            }
            catch (Exception oErr)
            {
                ORDSignsApp.LogEx(oErr);
                oCell.Redraw(MsdDrawingMode.msdDrawingModeNormal);
            }

            return oCell;
        }

        public void SetFields(SignPanel panel)
        {
            try
            {
                if (panel == null)
                {
                    return;
                }

                // Clearing first means a panel whose cell cannot be resolved ends with no fields
                // set.
                panel.ClearFields();

                string blockLibrary = panel.BlockLibrary;

                string blockName = panel.BlockName;

                string cellFilePath = string.Empty;

                if (string.IsNullOrWhiteSpace(blockName))
                {
                    return;
                }

                // Guide sign classes, as UseGuideSign decides, use the custom guide library file
                // from the settings. Other classes join the panel folder setting and BlockLibrary
                // with no separator added, so C:\WS\Cell\ and signs.cel give C:\WS\Cell\signs.cel.
                if (ORDSignsApp.appSettings.UseGuideSign(panel.PanelClass))
                {
                    cellFilePath = Settings.Default.userCustomGuide;
                    FileInfo fi = new FileInfo(cellFilePath);
                    blockLibrary = fi.DirectoryName;
                }
                else
                {

                    if (string.IsNullOrWhiteSpace(blockLibrary))
                    {
                        return;
                    }

                    if (string.IsNullOrWhiteSpace(Settings.Default.userPanelBlockFolder))
                    {
                        return;
                    }

                    cellFilePath = Settings.Default.userPanelBlockFolder + blockLibrary;
                }

                if (!File.Exists(cellFilePath))
                {
                    return;
                }

                if (!File.Exists(cellFilePath))
                {
                    return;
                }

                // CreateCellElement3 looks up BlockName in the attached library; the cell is built
                // at the zero point and only inspected, not added to a model here.
                ORDSignsApp.microstation.AttachCellLibrary(cellFilePath, MsdConversionMode.msdConversionModeDefault);

                Point3d origin = ORDSignsApp.microstation.Point3dZero();
                CellElement panelCell = ORDSignsApp.microstation.CreateCellElement3(panel.BlockName, ref origin, false);

                if (!EnterDataFieldCellCanBeModified(panelCell))
                {
                    string msg = "Cell contains a grouped hole. Unable to change field data.";
                    ORDSignsApp.microstation.MessageCenter.AddMessage(msg, "", MsdMessageCenterPriority.msdMessageCenterPriorityInfo, false);
                    ORDSignsApp.Log(msg);
                    return;
                }
                // The fields are marked where InsertFieldData writes them: texts directly in the
                // cell and in its nested cells, in the same order.
                int i = 0;
                int nEntityType = 0;

                panelCell.ResetElementEnumeration();
                while (panelCell.MoveToNextElement(true, ref nEntityType))
                {

                    Element child = panelCell.CopyCurrentElement();

                    // Each data entry text reserves the next slot: its field is set empty and
                    // marked used, so three such texts fill slots 0 to 2.
                    if (child.IsGraphical && child.IsTextElement() && child.AsTextElement().DataEntryRegionsCount > 0)
                    {
                        panel.Fields[i] = string.Empty;
                        panel.FieldsUsed[i] = true;
                        i++;
                    }
                }

            }
            catch (Exception oErr)
            {
                ORDSignsApp.LogEx(oErr);
            }
        }

        /// <summary>
        /// Sets the field values of a SignPanel object from the enter data fields of an element in the active model
        /// </summary>
        /// <param name="id">id of the element in the active model</param>
        /// <param name="panel">SignPanel object that receives the field values</param>
        internal void SetFields(long id, ref SignPanel panel)
        {
            try
            {
                if (panel == null)
                {
                    return;
                }

                panel.ClearFields();

                ModelReference mdlRef = ORDSignsApp.microstation.ActiveModelReference;

                // The element with this id must be a cell. Fields are read where InsertFieldData
                // writes them: texts directly in the cell and in its nested cells, in that order.
                CellElement cell = mdlRef.GetElementByID(ref id).AsCellElement();

                int i = 0;
                int nEntityType = 0;

                cell.ResetElementEnumeration();
                while (cell.MoveToNextElement(true, ref nEntityType))
                {

                    Element childElement = cell.CopyCurrentElement();
                    if (childElement.IsGraphical && childElement.IsTextElement())
                    {
                        if (childElement.AsTextElement().DataEntryRegionsCount > 0)
                        {
                            // Only the first data entry region of each text is read into the
                            // field.
                            panel.Fields[i] = childElement.AsTextElement().get_DataEntryRegionText(1);
                            panel.FieldsUsed[i] = true;
                            i++;
                        }
                    }
                }

            }
            catch (Exception oErr)
            {
                ORDSignsApp.LogEx(oErr);
            }
        }


    }
}
