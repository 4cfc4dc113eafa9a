// Stand-in for the CAD host's API, written from the add-in's calls: reads the stand-in's own
// cell library files (AttachCellLibrary).
//
// The format is plain XML in master units; points are "x,y" or "x,y,z", point lists separate
// points with spaces; "level" is optional on every element (default "Default"):
//
// <CellLibrary>
//   <Cell name="R1-1" origin="0,0">                       origin optional, default 0,0
//     <Shape points="0,0 10,0 10,5 0,5" hole="false"/>    a closed shape; hole optional
//     <ComplexShape hole="true">                          a closed outline of lines and arcs
//       <Line start="1,1" end="9,1"/>
//       <Arc start="9,1" mid="9.5,2" end="9,3"/>
//       <Line start="9,3" end="1,1"/>
//     </ComplexShape>
//     <Line start="0,0" end="10,0"/>
//     <LineString points="0,0 5,5 10,0"/>
//     <Arc start="0,0" mid="5,5" end="10,0"/>
//     <Text origin="1,1" height="1" width="1" style="Standard">SPEED ___</Text>
//     <Cell name="nested">...</Cell>                      a nested cell, same content
//   </Cell>
// </CellLibrary>
//
// Text: height and width default to 1, style to none. Each run of underscores in the text is one
// enter-data field, whose text is that run of underscores until it is set.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Bentley.GeometryNET;

namespace Bentley.StandIn.Interop
{
    internal static class CellLibraryReader
    {
        /// <summary>The library's cells (top-level Cell elements).</summary>
        public static List<ElementData> Read(string path)
        {
            XDocument document;
            using (var stream = File.OpenRead(path))
                document = XDocument.Load(stream);
            if (document.Root.Name.LocalName != "CellLibrary")
                throw new FormatException($"{path} is not a cell library.");
            return document.Root.Elements().Select(ReadElement).ToList();
        }

        static ElementData ReadElement(XElement x)
        {
            var e = new ElementData { Level = (string)x.Attribute("level") ?? "Default" };
            switch (x.Name.LocalName)
            {
                case "Cell":
                    e.Kind = ElementKind.Cell;
                    e.Name = (string)x.Attribute("name") ?? "";
                    e.Points.Add(x.Attribute("origin") != null ? Point((string)x.Attribute("origin")) : DPoint3d.Zero);
                    foreach (var c in x.Elements())
                        e.AddChild(ReadElement(c));
                    break;
                case "Shape":
                    e.Kind = ElementKind.Shape;
                    e.Points.AddRange(Points((string)x.Attribute("points")));
                    e.IsHole = (bool?)x.Attribute("hole") ?? false;
                    break;
                case "ComplexShape":
                    e.Kind = ElementKind.ComplexShape;
                    e.IsHole = (bool?)x.Attribute("hole") ?? false;
                    foreach (var c in x.Elements())
                        e.AddChild(ReadElement(c));
                    break;
                case "Line":
                    e.Kind = ElementKind.Line;
                    e.Points.Add(Point((string)x.Attribute("start")));
                    e.Points.Add(Point((string)x.Attribute("end")));
                    break;
                case "LineString":
                    e.Kind = ElementKind.LineString;
                    e.Points.AddRange(Points((string)x.Attribute("points")));
                    break;
                case "Arc":
                    e.Kind = ElementKind.Arc;
                    e.Points.Add(Point((string)x.Attribute("start")));
                    e.Points.Add(Point((string)x.Attribute("mid")));
                    e.Points.Add(Point((string)x.Attribute("end")));
                    break;
                case "Text":
                    e.Kind = ElementKind.Text;
                    e.Points.Add(Point((string)x.Attribute("origin") ?? "0,0"));
                    e.TextHeight = (double?)x.Attribute("height") ?? 1.0;
                    e.TextWidth = (double?)x.Attribute("width") ?? 1.0;
                    e.TextStyle = (string)x.Attribute("style") ?? "";
                    e.Text = x.Value;
                    e.EnterData.AddRange(Regex.Matches(e.Text, "_+").Cast<Match>().Select(m => m.Value));
                    break;
                default:
                    throw new FormatException($"Unknown cell library element <{x.Name.LocalName}>.");
            }
            return e;
        }

        static IEnumerable<DPoint3d> Points(string text) =>
            text.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(Point);

        static DPoint3d Point(string text)
        {
            var v = text.Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            return new DPoint3d(v[0], v[1], v.Length > 2 ? v[2] : 0);
        }
    }
}
