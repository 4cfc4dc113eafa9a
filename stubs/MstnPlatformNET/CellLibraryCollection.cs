// Stand-in for the CAD host's API (Bentley.MstnPlatformNET), written from the add-in's calls:
// the cells of the attached cell library (Application.AttachCellLibrary).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Bentley.StandIn.Interop;

namespace Bentley.MstnPlatformNET
{
    [Flags]
    public enum CellLibraryOptions
    {
        ForeignFiles = 1,
        Sort = 2,
        AddReferences = 4,
    }

    public class CellLibraryInfo
    {
        internal CellLibraryInfo(string name) { Name = name; }

        public string Name { get; }
    }

    /// <summary>The attached library's cells by name (none when no library is attached), sorted by
    /// name with Sort. The stand-in's library has no foreign formats or references to add.</summary>
    public class CellLibraryCollection : IEnumerable<CellLibraryInfo>
    {
        readonly List<CellLibraryInfo> cells;

        public CellLibraryCollection(CellLibraryOptions options)
        {
            var names = (ApplicationClass.Instance.CellLibrary?.Cells.Select(c => c.Name) ?? Enumerable.Empty<string>()).ToList();
            if ((options & CellLibraryOptions.Sort) != 0)
                names.Sort(StringComparer.OrdinalIgnoreCase);
            cells = names.Select(n => new CellLibraryInfo(n)).ToList();
        }

        public IEnumerator<CellLibraryInfo> GetEnumerator() => cells.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
