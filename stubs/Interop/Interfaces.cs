// Stand-in for the CAD host's API (Bentley.Interop.MicroStationDGN), written from the add-in's
// calls: the COM-style interfaces. Their implementations (Bentley.StandIn.Interop) work on the
// stand-in's design file, in master units.
using System.Collections;

namespace Bentley.Interop.MicroStationDGN
{
    /// <summary>
    /// Declares, with no bodies, the host's COM-style object model that the add-in is written
    /// against. Application gives the active model, design file, settings, message center and
    /// command state. It also has factory methods for points, matrices, transforms and elements.
    /// Element and its subtype interfaces expose geometry, attributes, and the Is/As checks and
    /// casts. ModelReference, Attachment, DesignFile and View reach stored data and the display.
    /// Commands implement ILocateCommandEvents or IPrimitiveCommandEvents and are handed to
    /// CommandState.StartLocate or StartPrimitive. Several calls, such as Transform3dFromPoint3d
    /// and GetElementByID, come both with a ref parameter and with a plain one, so callers can use
    /// either form.
    /// </summary>
    public interface Application
    {
        ModelReference ActiveModelReference { get; }
        DesignFile ActiveDesignFile { get; }
        CommandState CommandState { get; }
        MessageCenter MessageCenter { get; }
        Workspace ActiveWorkspace { get; }
        ActiveSettingsValues ActiveSettings { get; }
        CadInputQueue CadInputQueue { get; }
        bool IsCellLibraryAttached { get; }

        Point3d Point3dFromXYZ(double X, double Y, double Z);
        Point3d Point3dZero();
        Point3d Point3dSubtract(Point3d Point1, Point3d Point2);
        double Point3dDistance(Point3d Point1, Point3d Point2);
        double Point3dCrossProductXY(Point3d Vector1, Point3d Vector2);
        Point3d Point3dAddScaled(Point3d Point1, Point3d Point2, double Scale);
        Point3d Point3dFromTransform3d(ref Transform3d Transform);
        int Point3dInPolygonXY(ref Point3d Point, ref Point3d[] Points, double Tolerance);
        Matrix3d Matrix3dFromVectorAndRotationAngle(Point3d Axis, double Radians);
        Matrix3d Matrix3dFromScale(double Scale);
        Matrix3d Matrix3dIdentity();
        bool Matrix3dIsXYRotation(Matrix3d Matrix, ref double XYRotation);
        Transform3d Transform3dFromMatrix3dAndFixedPoint3d(ref Matrix3d Matrix, Point3d FixedPoint);
        Transform3d Transform3dFromMatrix3dAndFixedPoint3d(Matrix3d Matrix, Point3d FixedPoint);
        Transform3d Transform3dFromPoint3d(ref Point3d Point);
        Transform3d Transform3dFromPoint3d(Point3d Point);

        LineElement CreateLineElement2(Element Template, Point3d StartPoint, Point3d EndPoint);
        ArcElement CreateArcElement3(Element Template, Point3d StartPoint, Point3d MiddlePoint, Point3d EndPoint);
        ShapeElement CreateShapeElement1(Element Template, Point3d[] Vertices, MsdFillMode FillMode);
        CellElement CreateCellElement1(string Name, Element[] Elements, Point3d Origin, bool IsPointCell);
        CellElement CreateCellElement3(string CellName, ref Point3d Origin, bool TrueScale);
        CellElement CreateCellElement3(string CellName, Point3d Origin, bool TrueScale);
        ComplexStringElement CreateComplexStringElement1(ChainableElement[] Elements);
        TextNodeElement CreateTextNodeElement1(Element Template, Point3d Origin, Matrix3d Rotation);
        object CreateObjectInMicroStation(string ProgID);

        void AttachCellLibrary(string CellLibraryName, MsdConversionMode ConvertFromV7);
        CellInformationEnumerator GetCellInformationEnumerator(bool IncludeGraphicCells, bool IncludePointCells);
        int UpdateGraphicGroupNumber();
        void ShowPrompt(string Prompt);
        void ShowCommand(string Command);
    }

    public interface Element
    {
        long ID64 { get; }
        int GraphicGroup { get; set; }
        Range3d Range { get; }
        Level Level { get; set; }
        int Color { get; set; }
        bool IsGraphical { get; }
        ModelReference ModelReference { get; }

        bool IsCellElement();
        bool IsLineElement();
        bool IsArcElement();
        bool IsTextElement();
        bool IsTextNodeElement();
        bool IsComplexShapeElement();
        bool IsClosedElement();
        CellElement AsCellElement();
        LineElement AsLineElement();
        ArcElement AsArcElement();
        TextElement AsTextElement();
        TextNodeElement AsTextNodeElement();
        ComplexShapeElement AsComplexShapeElement();

        Element Clone();
        void Rewrite();
        void Redraw(MsdDrawingMode DrawMode);
        void Transform(Transform3d Transform);
        void AddUserAttributeData(int AttributeID, DataBlock Data);
        DataBlock[] GetUserAttributeData(int AttributeID);
    }

    public interface ChainableElement : Element
    {
        Point3d StartPoint { get; }
        Point3d ProjectPointOnPerpendicular2(Point3d Point, Matrix3d View);
    }

    public interface LineElement : ChainableElement
    {
        Point3d EndPoint { get; }
        double Length { get; }
        Point3d PointAtDistance(double Distance);
        Point3d[] GetIntersectionPoints(Element Element, Matrix3d Projection);
    }

    public interface ArcElement : ChainableElement
    {
    }

    public interface ComplexStringElement : ChainableElement
    {
    }

    public interface ShapeElement : Element
    {
    }

    public interface ComplexShapeElement : Element
    {
        bool IsHole { get; }
        double Area();
        ElementEnumerator GetSubElements();
    }

    public interface CellElement : Element
    {
        string Name { get; set; }
        Point3d Origin { get; }
        Matrix3d Rotation { get; }
        ElementEnumerator GetSubElements();
        void ResetElementEnumeration();
        bool MoveToNextElement(bool Recurse, ref int NestLevel);
        Element CopyCurrentElement();
        void ReplaceCurrentElement(Element Element);
        int DrawToEnhancedMetafile(int Width, int Height, bool DrawBackground);
    }

    public interface TextElement : Element
    {
        string Text { get; set; }
        int DataEntryRegionsCount { get; }
        TextStyle TextStyle { get; }
        string get_DataEntryRegionText(int Index);
        void set_DataEntryRegionText(int Index, string Value);
    }

    public interface TextNodeElement : Element
    {
        int TextLinesCount { get; }
        /// <summary>The lines by 1-based index (indexed property).</summary>
        TextNodeLines TextLine { get; }
        string get_TextLine(int Index);
        void set_TextLine(int Index, string Value);
        void AddTextLine(string Text);
        ElementEnumerator GetSubElements();
    }

    public interface TextStyle
    {
        string Name { get; }
        double Height { get; }
        double Width { get; }
        MsdTextJustification Justification { get; }
    }

    /// <summary>Enumerates TextStyle.</summary>
    public interface TextStyles : IEnumerable
    {
    }

    public interface ElementEnumerator
    {
        Element Current { get; }
        bool MoveNext();
        void Reset();
    }

    public interface CellInformationEnumerator
    {
        CellInformation Current { get; }
        bool MoveNext();
    }

    public interface CellInformation
    {
        string Name { get; }
    }

    public interface ModelReference
    {
        string Name { get; }
        string DefaultLogicalName { get; }
        bool Is3D { get; }
        bool IsAttachment { get; }
        double UORsPerMasterUnit { get; }
        DesignFile DesignFile { get; }
        Attachment AsAttachment { get; }
        Attachments Attachments { get; }
        ElementCache GraphicalElementCache { get; }
        Element GetElementByID64(long ElementID);
        Element GetElementByID(ref long ElementID);
        Element GetElementByID(long ElementID);
        void AddElement(Element Element);
        void PropagateAnnotationScale();
    }

    public interface Attachment : ModelReference
    {
        string LogicalName { get; }
        Transform3d GetReferenceToMasterTransform();
        void Transform(ref Transform3d Transform, bool TransformClipElements);
        void Rewrite();
    }

    /// <summary>Enumerates Attachment.</summary>
    public interface Attachments : IEnumerable
    {
    }

    public interface ElementCache
    {
        ElementEnumerator Scan(ElementScanCriteria Criteria);
    }

    public interface ElementScanCriteria
    {
        void IncludeOnlyGraphicGroup(int GraphicGroupNumber);
    }

    public interface DesignFile
    {
        string Name { get; }
        Levels Levels { get; }
        TextStyles TextStyles { get; }
        Views Views { get; }
    }

    public interface Levels
    {
        /// <summary>The level of that name, or null.</summary>
        Level Find(string Name);
    }

    public interface Level
    {
        int ElementColor { get; }
    }

    public interface Views
    {
        View this[int Index] { get; }
    }

    public interface View
    {
        /// <summary>The view's turn in the model: graphics turned by it stay upright in the view.</summary>
        Matrix3d Rotation { get; }
        void ZoomAboutPoint(Point3d ZoomPoint, double ZoomFactor);
        void Redraw();
    }

    public interface DataBlock
    {
        int Offset { get; set; }
        void CopyString(ref string Value, bool CopyToDataBlock);
        void CopyString(string Value, bool CopyToDataBlock);
        void CopyLong(ref int Value, bool CopyToDataBlock);
    }

    public interface MessageCenter
    {
        void AddMessage(string Message, string Details, MsdMessageCenterPriority Priority, bool OpenAlertBox);
    }

    public interface CommandState
    {
        void StartLocate(ILocateCommandEvents LocateCommandEvents);
        void StartPrimitive(IPrimitiveCommandEvents PrimitiveCommandEvents);
        void StartDefaultCommand();
        LocateCriteria CreateLocateCriteria(bool ReplaceCurrent);
        void SetLocateCriteria(LocateCriteria Criteria);
    }

    public interface LocateCriteria
    {
    }

    public interface CadInputQueue
    {
        void SendKeyin(string Keyin);
    }

    public interface Workspace
    {
        bool IsConfigurationVariableDefined(string Name);
        string ConfigurationVariableValue(string Name, bool Expand);
    }

    /// <summary>The type of Application.ActiveSettings.</summary>
    public interface ActiveSettingsValues
    {
        bool AnnotationScaleEnabled { get; set; }
        /// <summary>The active angle in radians.</summary>
        double Angle { get; }
    }

    public interface ILocateCommandEvents
    {
        void Accept(Element Element, ref Point3d Point, View View);
        void Cleanup();
        void Dynamics(ref Point3d Point, View View, MsdDrawingMode DrawMode);
        void LocateFailed();
        void LocateFilter(Element Element, ref Point3d Point, ref bool Accepted);
        void LocateReset();
        void Start();
    }

    public interface IPrimitiveCommandEvents
    {
        void Start();
        void DataPoint(ref Point3d Point, View View);
        void Dynamics(ref Point3d Point, View View, MsdDrawingMode DrawMode);
        void Reset();
        void Cleanup();
    }
}
