using System.IO;

namespace SignsCommon
{
    /// <summary>
    /// The add-in's folder, from the location of its assembly.
    /// </summary>
    public class ApplicationFolders
    {
        public string AssemblyLocation { get; set; } = string.Empty;

        public string AppExecutable
        {
            get { return Path.GetDirectoryName(AssemblyLocation); }
        }
    }
}
