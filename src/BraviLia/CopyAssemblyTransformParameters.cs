/*
 * Bundles an event point with the panel and post element lists to transform at that point. The
 * constructor stores the given list references rather than copies, so the Transformed fields share
 * the caller's lists.
 */
using System.Collections.Generic;
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;

namespace BraviLia
{
    public class CopyAssemblyTransformParameters
    {
        public DPoint3d EventPoint;
        public List<Element> TransformedPanelElements;
        public List<Element> TransformedPostElements;

        public CopyAssemblyTransformParameters(DPoint3d eventPoint, List<Element> panelElementsToTransform, List<Element> postElementsToTransform)
        {
            this.EventPoint = eventPoint;
            this.TransformedPanelElements = panelElementsToTransform;
            this.TransformedPostElements = postElementsToTransform;
        }
    }
}
