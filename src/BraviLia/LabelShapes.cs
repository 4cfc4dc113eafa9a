using Bentley.DgnPlatformNET;
using Bentley.Interop.MicroStationDGN;
using System.Collections.Generic;
namespace BraviLia
{
	//-Draws a rectangle or radius box around sign text that is assigned toolkit shape level symbology in the library
	public class LabelShapes
	{
		/// <summary>
		/// Corners run clockwise from the top-left: point0 to point1 along the top, point2 at the
		/// bottom right, and point3 at the bottom left.
		/// </summary>
		Point3d point1, point2, point3, poc;
		List<Element> elements;
        public CellElement LabelCell
        {
          //-We can determine if we are working with a text element or a textnode. Must seperate conditions because each object link to text info differently
            get
            {
                // Text nodes are checked before plain text. For any other element type the
                // property returns null.
                if (element.IsTextNodeElement())
                    return DrawShapeOnTextNode();
                else
                {

                    if (element.IsTextElement())
                        return DrawShapeOnTextElement();

                }
                return null;
            }
        }

        private Bentley.DgnPlatformNET.Elements.Element currentelement
        {
         //-Get the element the command is currently being run on so that we can retrieve if the text element has shape data saved
         //-Returns a net element
            get
            {
                // This maps the interop element to its DgnPlatformNET counterpart by ID so its
                // item data can be read.
                long instanceId = this.element.ID64;
                ElementId eid = new ElementId(ref instanceId);
                return ORDSignsApp.GetActiveDgnModel().FindElementById(eid);
            }
        }
        double factor { get; set; }
        Element element { get; set; }

		double textheight { get; set; }
		double textlengthxwidth { get; set; }
		MsdTextJustification justification { get; set; }

        //-Based on the anchor point, which tells us where the text placement is made when changed. All text elements or textnodes can take on an anchor point.
        //-Based on what the anchor point is set to we return left, right, or center so we know which on scale factor to apply when drawing the shape
		private TextPosition LabelPosition
		{
			get
			{
				// Any justification that is not left or center, including right ones, counts as
				// Right.
				if (justification == MsdTextJustification.msdTextJustificationLeftBottom || justification == MsdTextJustification.msdTextJustificationLeftCenter || justification == MsdTextJustification.msdTextJustificationLeftTop)
				{
					return TextPosition.Left;
				}
				else if (justification == MsdTextJustification.msdTextJustificationCenterBottom || justification == MsdTextJustification.msdTextJustificationCenterCenter || justification == MsdTextJustification.msdTextJustificationCenterTop)
				{
					return TextPosition.Center;
				}
				return TextPosition.Right;
			}
		}

        //-Based on the anchor point of the label, this is determines where the starting point of the shape will be. For example if the anchor point is Left Middle then this
        //-means that the point0 will be at X.Low. It is assumed that starting point is the top left corner of the shape box.
		private Point3d point0
		{
			get
			{
				Point3d point = element.Range.High;
				if (LabelPosition == TextPosition.Left)
				{
					point.X = element.Range.Low.X;
				}
				else if (LabelPosition == TextPosition.Center)
				{
					// For centered text the X value is moved back by half the range width, then
					// back by half the text width.
					point.X = point.X - 0.5 * (element.Range.High.X - element.Range.Low.X);
					point.X = point.X - 0.5 * textlengthxwidth;
				}
				else
				{
					point.X = point.X - textlengthxwidth;
				}
				// The top edge sits an eighth of the text height below the range top.
				point.Y = point.Y - 0.125 * textheight;
				return point;
			}

		}
        //-Doesn't apply to rectangles.
        //-Draw the arcs that span between the edges of the rectangle, following the geometry of a semicircular arc.
		private void AddRadiusComponents()
		{


			poc = point0;
			// Each arc bulges half a text height sideways and passes through a point halfway down
			// the side. With a height of 2, the bulge point is 1 unit out and 1 unit down.
			poc.X = poc.X + (factor) * 0.5 * textheight;
			poc.Y = poc.Y - 0.5 * textheight;
			elements.Add(ORDSignsApp.microstation.CreateArcElement3(element, point0, poc, point3));

			poc = point1;
			poc.X = poc.X - (factor) * 0.5 * textheight;
			poc.Y = poc.Y - 0.5 * textheight;
			elements.Add(ORDSignsApp.microstation.CreateArcElement3(element, point1, poc, point2));

		}
        //-Create elements for the sign labels oval shape: two lines on the X-axis, joined by arcs at the sides.
		private void AssembleOvalElements()
        {
            //-Draw a line on the X-axis both above and below the text
			elements.Add(ORDSignsApp.microstation.CreateLineElement2(element, point0, point1));
			elements.Add(ORDSignsApp.microstation.CreateLineElement2(element, point2, point3));
            
            //-Determines the direction of the radius on the sides of the sign label.
			factor = -1;
            
        
            // point0 is left of point1 whatever the justification, so every label, left-justified
            // ones too, takes the direction that bulges the arcs outward.
            if (LabelPosition == TextPosition.Left)
			{
				factor = -1;
			}
			AddRadiusComponents();
			
		}

        //-Actually draw the shape around the labels text bodies.
		private CellElement DrawRadiusedShape()
		{
			elements = new List<Element>();
			// The corners must be set before the lines and arcs that use them are built.
			SetRemainingBoxPoints();
			AssembleOvalElements();
			// The cell is built at the origin, with the shape geometry already in world
			// coordinates.
			return ORDSignsApp.microstation.CreateCellElement1("ORDSIGNSOVL", elements.ToArray(), ORDSignsApp.microstation.Point3dZero(), false);
		}

        //-Get the Point3d of the last 3 for each corner of the rectangle shape
		private void SetRemainingBoxPoints()
		{
			point1 = point0;
			point1.X = point1.X + textlengthxwidth;

			point2 = point1;
			point2.Y = point2.Y - textheight;

			point3 = point2;
			point3.X = point0.X;
		}
        //-Draw 4 lines that will make up 1 rectangle
		private void AssembleBoxElements()
		{
			elements.Add(ORDSignsApp.microstation.CreateLineElement2(element, point0, point1));
			elements.Add(ORDSignsApp.microstation.CreateLineElement2(element, point1, point2));
			elements.Add(ORDSignsApp.microstation.CreateLineElement2(element, point2, point3));
			elements.Add(ORDSignsApp.microstation.CreateLineElement2(element, point3, point0));
			
		}

        //-Actually draw the rectangle around the labels text bodies.
		private CellElement DrawRectangle()
		{
			elements = new List<Element>();
			SetRemainingBoxPoints();
			AssembleBoxElements();
			return ORDSignsApp.microstation.CreateCellElement1("ORDSIGNSBOX", elements.ToArray(), ORDSignsApp.microstation.Point3dZero(), false);
		}


		string signcomponenttype { get; set; }

        //-Check to make if there is a shape symbology in the library for the label
		private bool hasshape
		{
			get
			{
				// Only the exact value "NO" means there is no shape; any other value, empty
				// included, counts as having one.
				if (new LabelItemType(currentelement).HasShape.Equals("NO"))
				{
					return false;
				}
				return true;
			}
		}

        //-Posts get a rectangular shape,
        //-otherwise the sign panel should be showing with a curved housing as the shape
		private CellElement DrawShape()
		{
			// The comparison is exact and case-sensitive. Any type other than "POST" gets the
			// oval.
			if (this.signcomponenttype.Equals("POST"))
			{
				return this.DrawRectangle();
			}
			else
			{
				return this.DrawRadiusedShape();
			}
		}


        //-For sign labels that are made up of text elements we know which font style, height, and width to draw. Text Nodes follow a different pattern for getting this information
        //-Always subtracts 0.5 from the character count, as this was found to be the optimal gap between the edges of shape
        //-and the text.
        private CellElement DrawShapeOnTextElement()
		{
			// The 1.5 factor leaves room above and below the text. Width is the character width
			// times (characters - 0.5): for 4 characters at width 2 and scale 1, that gives 7.
			this.textheight = 1.5 * PeltelinSigns.GetAnnoScale * this.element.AsTextElement().TextStyle.Height;
			double subtractorlength = this.element.AsTextElement().Text.Trim().Length - 0.5;
			this.textlengthxwidth = PeltelinSigns.GetAnnoScale * this.element.AsTextElement().TextStyle.Width * subtractorlength;
			this.justification = this.element.AsTextElement().TextStyle.Justification;
			return this.DrawShape();
		}

        //-For sign labels that are made up of text nodes we know which font style, height, and width to draw. Text elements follow a different pattern for getting this information
        //-Always subtracts 0.5 from the character count, as this was found to be the optimal gap between the edges of shape
        //-and the text.

		private CellElement DrawShapeOnTextNode()
		{
			if (element.AsTextNodeElement().TextLinesCount == 0)
			{
				return null;
			}

			// These fallback sizes apply when the node holds no sub-elements.
			textheight = 1.5 * PeltelinSigns.GetAnnoScale *  0.01;
			textlengthxwidth = PeltelinSigns.GetAnnoScale * 0.01;
			justification = MsdTextJustification.msdTextJustificationLeftBottom;
			ElementEnumerator elementEnum = element.AsTextNodeElement().GetSubElements();
			elementEnum.Reset();
			while (elementEnum.MoveNext())
			{
				
				this.textheight = 1.5 * PeltelinSigns.GetAnnoScale * elementEnum.Current.AsTextElement().TextStyle.Height;
				this.justification = elementEnum.Current.AsTextElement().TextStyle.Justification;
				double subtractorlength = elementEnum.Current.AsTextElement().Text.Trim().Length - 0.5;
				this.textlengthxwidth = PeltelinSigns.GetAnnoScale * elementEnum.Current.AsTextElement().TextStyle.Width * subtractorlength;
				



				// Only the first line of the node sets the size, so later, longer lines are not
				// measured.
				break;
			}
			return this.DrawShape();
		}

		


		public LabelShapes(Element element, string signcomponenttype)
		{
			this.element = element;
			this.signcomponenttype = signcomponenttype;

		}
		
		private enum TextPosition
		{
			Left,
			Right,
			Center
		}

	}
}
