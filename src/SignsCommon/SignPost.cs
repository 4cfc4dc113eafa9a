namespace SignsCommon
{
    /// <summary>
    /// The post of a sign assembly, as chosen from the post definitions of the catalog.
    /// </summary>
    public class SignPost
    {
        public string AssemblyName { get; set; } = string.Empty;
        public string PayName { get; set; } = string.Empty;
        public string PayItem { get; set; } = string.Empty;
        public string Units { get; set; } = string.Empty;
        public string Installation { get; set; } = string.Empty;
        public string Mounting { get; set; } = string.Empty;
        public string State { get; set; } = string.Empty;
        public string SignType { get; set; } = string.Empty;
        public string Option { get; set; } = string.Empty;
        public string BlockName { get; set; } = string.Empty;

        public SignPost Copy()
        {
            return (SignPost)MemberwiseClone();
        }
    }
}
