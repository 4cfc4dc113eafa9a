// Stand-in for the CAD host's API (Bentley.Interop.MicroStationDGN), written from the add-in's
// calls: the one Application (Utilities.ComApp). It reads Host.File and Host.ActiveModel each
// time, so Host.NewDesignFile() starts it afresh (active settings and cell library included).
using System;
using System.Collections.Generic;
using System.Linq;
using Bentley.GeometryNET;
using Bentley.Interop.MicroStationDGN;

namespace Bentley.StandIn.Interop
{
    internal class ApplicationClass : Application
    {
        internal static readonly ApplicationClass Instance = new ApplicationClass();

        DesignFileData file;
        ActiveSettingsClass settings;
        CellLibraryData cellLibrary;
        readonly CommandStateClass commandState = new CommandStateClass();

        ApplicationClass() { }

        /// <summary>Starts the settings and cell library afresh when the host opened another file.</summary>
        void Sync()
        {
            if (ReferenceEquals(file, Host.File))
                return;
            file = Host.File;
            settings = new ActiveSettingsClass();
            cellLibrary = null;
        }

        /// <summary>The attached cell library, or null.</summary>
        internal CellLibraryData CellLibrary
        {
            get { Sync(); return cellLibrary; }
        }

        public ModelReference ActiveModelReference => ModelReferenceClass.Wrap(Host.ActiveModel);
        public DesignFile ActiveDesignFile => new DesignFileClass(Host.File, Host.File.FileName);
        public CommandState CommandState => commandState;
        public MessageCenter MessageCenter { get; } = new MessageCenterClass();
        public Workspace ActiveWorkspace { get; } = new WorkspaceClass();
        public CadInputQueue CadInputQueue { get; } = new CadInputQueueClass();
        public bool IsCellLibraryAttached => CellLibrary != null;

        public ActiveSettingsValues ActiveSettings
        {
            get { Sync(); return settings; }
        }

        public Point3d Point3dFromXYZ(double X, double Y, double Z) => new DPoint3d(X, Y, Z);
        public Point3d Point3dZero() => DPoint3d.Zero;
        public Point3d Point3dSubtract(Point3d Point1, Point3d Point2) => new DPoint3d(Point1.X - Point2.X, Point1.Y - Point2.Y, Point1.Z - Point2.Z);
        public double Point3dDistance(Point3d Point1, Point3d Point2) => ((DPoint3d)Point1).Distance(Point2);
        public double Point3dCrossProductXY(Point3d Vector1, Point3d Vector2) => Vector1.X * Vector2.Y - Vector1.Y * Vector2.X;
        public Point3d Point3dAddScaled(Point3d Point1, Point3d Point2, double Scale) =>
            new DPoint3d(Point1.X + Point2.X * Scale, Point1.Y + Point2.Y * Scale, Point1.Z + Point2.Z * Scale);

        /// <summary>The translation part of the transform.</summary>
        public Point3d Point3dFromTransform3d(ref Transform3d Transform)
        {
            var t = ((DTransform3d)Transform).Translation;
            return new DPoint3d(t.X, t.Y, t.Z);
        }

        /// <summary>1 inside, 0 on the boundary, -1 outside.</summary>
        public int Point3dInPolygonXY(ref Point3d Point, ref Point3d[] Points, double Tolerance) =>
            Geometry.PointInPolygon(Point, Points.Select(p => (DPoint3d)p).ToList(), Tolerance);

        public Matrix3d Matrix3dFromVectorAndRotationAngle(Point3d Axis, double Radians) => DMatrix3d.Rotation(new DVector3d(Axis.X, Axis.Y, Axis.Z), Radians);
        public Matrix3d Matrix3dFromScale(double Scale) => DMatrix3d.Scale(Scale);
        public Matrix3d Matrix3dIdentity() => DMatrix3d.Identity;

        /// <summary>True for a rotation about z only; XYRotation is set to its angle then.</summary>
        public bool Matrix3dIsXYRotation(Matrix3d Matrix, ref double XYRotation)
        {
            if (!((DMatrix3d)Matrix).IsXYRotation(out double radians))
                return false;
            XYRotation = radians;
            return true;
        }

        public Transform3d Transform3dFromMatrix3dAndFixedPoint3d(ref Matrix3d Matrix, Point3d FixedPoint) => DTransform3d.FromMatrixAndFixedPoint(Matrix, FixedPoint);
        public Transform3d Transform3dFromMatrix3dAndFixedPoint3d(Matrix3d Matrix, Point3d FixedPoint) => Transform3dFromMatrix3dAndFixedPoint3d(ref Matrix, FixedPoint);
        public Transform3d Transform3dFromPoint3d(ref Point3d Point) => DTransform3d.FromTranslation(new DVector3d(Point.X, Point.Y, Point.Z));
        public Transform3d Transform3dFromPoint3d(Point3d Point) => Transform3dFromPoint3d(ref Point);

        /// <summary>A new element in no model; the template gives its level and colour.</summary>
        static ElementData NewElement(ElementKind kind, Element template, params DPoint3d[] points)
        {
            var e = new ElementData { Kind = kind };
            e.Points.AddRange(points);
            if (template != null)
            {
                var t = ElementClass.DataOf(template);
                e.Level = t.Level;
                e.Color = t.Color;
            }
            return e;
        }

        public LineElement CreateLineElement2(Element Template, Point3d StartPoint, Point3d EndPoint) =>
            new LineElementClass(NewElement(ElementKind.Line, Template, StartPoint, EndPoint));

        public ArcElement CreateArcElement3(Element Template, Point3d StartPoint, Point3d MiddlePoint, Point3d EndPoint) =>
            new ArcElementClass(NewElement(ElementKind.Arc, Template, StartPoint, MiddlePoint, EndPoint));

        public ShapeElement CreateShapeElement1(Element Template, Point3d[] Vertices, MsdFillMode FillMode)
        {
            var e = NewElement(ElementKind.Shape, Template, Vertices.Select(v => (DPoint3d)v).ToArray());
            e.Filled = FillMode != MsdFillMode.NotFilled;
            return new ShapeElementClass(e);
        }

        /// <summary>A new cell holding copies of the elements.</summary>
        public CellElement CreateCellElement1(string Name, Element[] Elements, Point3d Origin, bool IsPointCell)
        {
            var cell = NewElement(ElementKind.Cell, null, Origin);
            cell.Name = Name;
            cell.IsPointCell = IsPointCell;
            foreach (var element in Elements)
                cell.AddChild(ElementClass.DataOf(element).Copy());
            return new CellElementClass(cell);
        }

        /// <summary>A copy of the attached library's cell, moved from its origin to Origin. The
        /// library is in master units, so TrueScale changes nothing.</summary>
        public CellElement CreateCellElement3(string CellName, ref Point3d Origin, bool TrueScale)
        {
            var library = CellLibrary ?? throw new InvalidOperationException("No cell library is attached.");
            var cell = library.Cells.FirstOrDefault(c => c.Name == CellName)
                ?? throw new ArgumentException($"Cell \"{CellName}\" is not in the cell library {library.Path}.");
            var copy = cell.Copy();
            copy.Transform(DTransform3d.FromTranslation(new DVector3d(copy.Origin, Origin)));
            return new CellElementClass(copy);
        }

        public CellElement CreateCellElement3(string CellName, Point3d Origin, bool TrueScale) => CreateCellElement3(CellName, ref Origin, TrueScale);

        public ComplexStringElement CreateComplexStringElement1(ChainableElement[] Elements)
        {
            var e = NewElement(ElementKind.ComplexString, null);
            foreach (var element in Elements)
                e.AddChild(ElementClass.DataOf(element).Copy());
            return new ComplexStringElementClass(e);
        }

        /// <summary>An empty text node in the file's first text style (or the template's style).</summary>
        public TextNodeElement CreateTextNodeElement1(Element Template, Point3d Origin, Matrix3d Rotation)
        {
            var e = NewElement(ElementKind.TextNode, Template, Origin);
            e.Rotation = Rotation;
            var style = Template != null
                ? Host.File.TextStyles.FirstOrDefault(s => s.Name == ElementClass.DataOf(Template).TextStyle)
                : Host.File.TextStyles.FirstOrDefault(s => s.Name == Host.File.ActiveTextStyle) ?? Host.File.TextStyles.FirstOrDefault();
            if (style != null)
            {
                e.TextStyle = style.Name;
                e.TextHeight = style.Height;
                e.TextWidth = style.Width;
                e.Justification = style.Justification;
            }
            return new TextNodeElementClass(e);
        }

        public object CreateObjectInMicroStation(string ProgID)
        {
            if (ProgID == "MicroStationDGN.DataBlock")
                return new DataBlockClass();
            throw new ArgumentException($"Unknown object \"{ProgID}\".");
        }

        /// <summary>Reads the library file (CellLibraryReader's format) and makes it the one attached
        /// library. A file that cannot be read leaves no library attached and throws.</summary>
        public void AttachCellLibrary(string CellLibraryName, MsdConversionMode ConvertFromV7)
        {
            Sync();
            cellLibrary = null;
            cellLibrary = new CellLibraryData { Path = CellLibraryName, Cells = CellLibraryReader.Read(CellLibraryName) };
        }

        /// <summary>The attached library's graphic cells (first flag) and point cells (second flag).</summary>
        public CellInformationEnumerator GetCellInformationEnumerator(bool IncludeGraphicCells, bool IncludePointCells)
        {
            var cells = CellLibrary?.Cells ?? new List<ElementData>();
            return new CellInformationEnumeratorClass(cells.Where(c => c.IsPointCell ? IncludePointCells : IncludeGraphicCells).Select(c => c.Name));
        }

        /// <summary>The next graphic group number of the file.</summary>
        public int UpdateGraphicGroupNumber() => ++Host.File.LastGraphicGroup;

        public void ShowPrompt(string Prompt) => Host.Prompts.Add(Prompt);

        public void ShowCommand(string Command) => Host.Commands.Add(Command);
    }

    internal class CellLibraryData
    {
        public string Path;
        public List<ElementData> Cells;
    }

    internal class CellInformationEnumeratorClass : CellInformationEnumerator
    {
        readonly List<string> names;
        int index = -1;

        internal CellInformationEnumeratorClass(IEnumerable<string> names) { this.names = names.ToList(); }

        public CellInformation Current => new CellInformationClass(names[index]);

        public bool MoveNext()
        {
            if (index + 1 >= names.Count)
                return false;
            index++;
            return true;
        }
    }

    internal class CellInformationClass : CellInformation
    {
        internal CellInformationClass(string name) { Name = name; }

        public string Name { get; }
    }

    internal class ActiveSettingsClass : ActiveSettingsValues
    {
        public bool AnnotationScaleEnabled { get; set; }
        public double Angle { get; set; }
    }

    /// <summary>Messages go to Host.Messages (the message text).</summary>
    internal class MessageCenterClass : MessageCenter
    {
        public void AddMessage(string Message, string Details, MsdMessageCenterPriority Priority, bool OpenAlertBox) => Host.Messages.Add(Message);
    }

    internal class CadInputQueueClass : CadInputQueue
    {
        /// <summary>Records the key-in; the one the add-in sends, textstyle active "NAME", makes
        /// that style the one new text takes.</summary>
        public void SendKeyin(string Keyin)
        {
            Host.Keyins.Add(Keyin);
            const string textStyleActive = "textstyle active ";
            if (Keyin.StartsWith(textStyleActive, StringComparison.OrdinalIgnoreCase))
            {
                Host.File.ActiveTextStyle = Keyin.Substring(textStyleActive.Length).Trim().Trim('"');
            }
        }
    }

    /// <summary>Configuration variables are the process's environment variables.</summary>
    internal class WorkspaceClass : Workspace
    {
        public bool IsConfigurationVariableDefined(string Name) => Environment.GetEnvironmentVariable(Name) != null;

        public string ConfigurationVariableValue(string Name, bool Expand)
        {
            var value = Environment.GetEnvironmentVariable(Name) ?? "";
            return Expand ? Environment.ExpandEnvironmentVariables(value) : value;
        }
    }
}
