namespace SignsCommon
{
    /// <summary>
    /// One post option of the sign catalog
    /// (SignPosts/Options/InstallationMethod/Mounting/State/SignType/Option in PELTELIN.Signs.xml).
    /// Area ranges are in square feet and width ranges in inches, as SignAssembly gives them.
    /// </summary>
    public class PostDef
    {
        public string Installation { get; set; } = string.Empty;
        public string Mounting { get; set; } = string.Empty;
        public string State { get; set; } = string.Empty;
        public string SignType { get; set; } = string.Empty;
        public string Option { get; set; } = string.Empty;
        public string BlockName { get; set; } = string.Empty;
        public string PayName { get; set; } = string.Empty;
        public string PayItem { get; set; } = string.Empty;
        public int AreaMin { get; set; }
        public int AreaMax { get; set; }
        public string AreaMinType { get; set; } = string.Empty;
        public string AreaMaxType { get; set; } = string.Empty;
        public int WidthMin { get; set; }
        public int WidthMax { get; set; }
        public string WidthMinType { get; set; } = string.Empty;
        public string WidthMaxType { get; set; } = string.Empty;
    }
}
