/*
 * Holds an ordered list of chainable elements chosen as an alignment, and keeps a complex string
 * element built from them in step with that list. Every replacement clears first, so
 * ElementsAsComplexString is null exactly when the list is empty.
 */
using System.Collections.Generic;
using Bentley.Interop.MicroStationDGN;

namespace BraviLia
{
    internal class AlignmentSelection
    {
        readonly List<ChainableElement> _elements = new List<ChainableElement>();
        public IReadOnlyList<ChainableElement> Elements => _elements;
        public ComplexStringElement ElementsAsComplexString { get; private set; }

        public AlignmentSelection()
        {

        }

        public bool HasElements()
        {
            return _elements.Count > 0;
        }

        /// <summary>
        /// Replaces the whole selection. An empty list leaves it cleared, and no complex string is
        /// built from zero elements.
        /// </summary>
        public void SetElements(List<ChainableElement> elems, Application msApp)
        {
            Clear();

            if (elems.Count > 0)
            {
                _elements.AddRange(elems);
                UpdateComplexString(msApp);
            }
        }

        public void Clear()
        {
            _elements.Clear();
            this.ElementsAsComplexString = null;
        }

        void UpdateComplexString(Application msApp)
        {
            // The complex string chains the elements in the order they were added to the list.
            this.ElementsAsComplexString = msApp.CreateComplexStringElement1(_elements.ToArray());
        }

        public static AlignmentSelection CreateFromElements(List<ChainableElement> alignmentElements, Application msApp)
        {
            AlignmentSelection alignmentSelection = new AlignmentSelection();
            alignmentSelection.SetElements(alignmentElements, msApp);
            return alignmentSelection;

        }
    }
}
