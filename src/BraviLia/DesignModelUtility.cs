using System;
using System.Collections.Generic;
using System.Linq;
using Bentley.DgnPlatformNET;

namespace BraviLia
{
    public static class DesignModelUtility
    {
        /// <summary>
        /// The direct attachments of the active model, in their order, that pass the filter.
        /// </summary>
        public static IEnumerable<DgnAttachment> GetFilteredDgnAttachmentsFromActiveDgnModel(Func<DgnAttachment, bool> filter)
        {
            return ORDSignsApp.GetActiveDgnModel().GetDgnAttachments().Where(filter).ToList();
        }
    }
}
