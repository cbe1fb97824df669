namespace talnerex.Empirum.Api.DataAccess
{
    /// <summary>
    /// A row of the deployment server's Software table, as DAOMisc.FillSoftware reads it.
    /// </summary>
    public class Software
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string PackageName { get; set; }
        public string Description { get; set; }
        public bool Discontinued { get; set; }
        public bool AllowUninstallation { get; set; }
        public int Category { get; set; }
    }
}
