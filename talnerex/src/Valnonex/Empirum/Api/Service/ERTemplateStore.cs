namespace Valnonex.Empirum.Api.Service
{
    /// <summary>
    /// Copy of an easy-recovery template from the backup service, detached from the service's data contract.
    /// </summary>
    public class ERTemplateStore : IERTemplate
    {
        public ERTemplateStore(IERTemplate template)
        {
            Description = template.Description;
            Name = template.Name;
            Partition = template.Partition;
            TemplateID = template.TemplateID;
        }

        public string Description { get; set; }
        public string Name { get; set; }
        public string[] Partition { get; set; }
        public int TemplateID { get; set; }
    }
}
