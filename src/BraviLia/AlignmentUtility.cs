/*
 * Finds alignments by name in the active geometric model and in the geometric models of reference
 * attachments whose files are present, and formats their names. A name containing ":" is compared
 * with the qualified form from GetAlignmentName, "file:model:logical:alignment". A plain name is
 * compared with the bare alignment name. SetCurrentAlignmentFromName stores its match in
 * PeltelinSigns.m_al, and CurrentAlignmentName reads that back.
 */
using Bentley.CifNET.GeometryModel.SDK;
using Bentley.CifNET.SDK;
using Bentley.CifNET.SDK.Edit;
using Bentley.DgnPlatformNET;
using System.IO;

namespace BraviLia
{
    public static class AlignmentUtility
    {
        /// <summary>
        /// Used as the filter in every attachment search below, so attachments whose file is
        /// missing are skipped rather than opened.
        /// </summary>
        static bool DgnAttachmentFilter(DgnAttachment attachment)
        {
            return !attachment.IsMissingFile;
        }

        public static bool SetCurrentAlignmentFromName(string name)
        {
            // A name without ":" is first matched in the active geometric model by its whole
            // name, so an empty name matches none.
            if (!name.Contains(":"))            // The Alignment we are looking for has a single part (no ":")
            {
                GeometricModel geometricModel = ConsensusConnectionEdit.GetActive().GetActiveGeometricModel();
                // With no active geometric model the method returns false at once, and the
                // attachments are never searched.
                if ((ConsensusItem)geometricModel == null)              // Not in a Consensus File.
                {
                    return false;
                }
                foreach (Alignment alignment in geometricModel.Alignments)
                {
                    if (alignment.Name == name)       // check each Alignment Name in the model.
                    {
                        PeltelinSigns.m_al = alignment;
                        return true;                        // Found one. Get out of this function. We're done.
                    }
                }
            }

            // Reached for qualified names, and for plain names with no match in the active model.
            // The first match over attachments, then models, then alignments wins, so duplicate
            // names resolve to the first one found. The using block disposes each connection even
            // on the early return.
            foreach (var dgnAttachment in DesignModelUtility.GetFilteredDgnAttachmentsFromActiveDgnModel(DgnAttachmentFilter))
            {
                using (var consensusConnection = new ConsensusConnection(dgnAttachment))
                {
                    foreach (GeometricModel geometricModel in consensusConnection.GetAllGeometricModels())
                    {
                        foreach (Alignment alignment in geometricModel.Alignments)
                        {
                            // An alignment in the active model and active file formats to its bare
                            // name, so a qualified name such as "a.dgn:Design:Ref:CL" can never
                            // match it here. A plain "CL" is compared only with alignment.Name.
                            string alignmentName = name.Contains(":") ? GetAlignmentName(alignment) : alignment.Name;
                            if (name == alignmentName)
                            {
                                PeltelinSigns.m_al = alignment;
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        public static string CurrentAlignmentName => GetAlignmentName(PeltelinSigns.m_al);

        /// <summary>
        /// Returns "" for a null alignment. It returns the bare name when the model name, logical
        /// name and file name all equal those of the active model and design file. Otherwise it
        /// returns file:model:logical:name.
        /// </summary>
        public static string GetAlignmentName(Alignment alignment)
        {
            if ((ConsensusItem)alignment == null)
            {
                return string.Empty;
            }

            var model = alignment.DgnModel;
            var modelName = model.GetModelInfo().Name;
            var modelNameLogical = model.GetModelInfo().DefaultRefLogical;
            var dgnFileName = model.GetDgnFile().GetFileName();
            // Drops the directory, so only the file name is compared with the active design file's
            // name and placed in the qualified name.
            dgnFileName = Path.GetFileName(dgnFileName);
            var alignmentName = alignment.Name;

            var activeDgnFileName = ORDSignsApp.microstation.ActiveDesignFile.Name;
            var activeModelName = ORDSignsApp.microstation.ActiveModelReference.Name;
            var activeModelLogicalName = ORDSignsApp.microstation.ActiveModelReference.DefaultLogicalName;

            if (modelName == activeModelName
                && modelNameLogical == activeModelLogicalName
                && dgnFileName == activeDgnFileName)
            {
                return alignmentName;
            }

            return $"{dgnFileName}:{modelName}:{modelNameLogical}:{alignmentName}";

        }

        /// <summary>
        /// Runs the same attachment search as SetCurrentAlignmentFromName and returns the first
        /// match, or null. It never searches the active geometric model and leaves the current
        /// alignment unchanged.
        /// </summary>
        public static Alignment FindAlignmentByName(string name)
        {
            foreach (var dgnAttachment in DesignModelUtility.GetFilteredDgnAttachmentsFromActiveDgnModel(DgnAttachmentFilter))
            {
                using (var consensusConnection = new ConsensusConnection(dgnAttachment))
                {
                    foreach (GeometricModel geometricModel in consensusConnection.GetAllGeometricModels())
                    {
                        foreach (Alignment alignment in geometricModel.Alignments)
                        {
                            string alignmentName = name.Contains(":") ? GetAlignmentName(alignment) : alignment.Name;
                            if (name == alignmentName)
                            {
                                return alignment;
                            }
                        }
                    }
                }
            }

            return null;
        }

        public static bool AlignmentExists(string name)
        {
            foreach (var dgnAttachment in DesignModelUtility.GetFilteredDgnAttachmentsFromActiveDgnModel(DgnAttachmentFilter))
            {
                using (var consensusConnection = new ConsensusConnection(dgnAttachment))
                {
                    foreach (GeometricModel geometricModel in consensusConnection.GetAllGeometricModels())
                    {
                        foreach (Alignment alignment in geometricModel.Alignments)
                        {
                            // Unlike the searches above, this one always compares against the
                            // formatted name. A plain name therefore matches only an alignment
                            // that formats to its bare name, which is one in the active model.
                            string alignmentName = GetAlignmentName(alignment);
                            if (name == alignmentName)
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }
    }
}
