/*
 * Describes one navigation entry with title, description, template, icon class and URL; ParentId,
 * RoleId and IsEnable are nullable integers, while Id and OrderNumber are required.
 */
namespace DORDANOR.Selridex.Model.StoredProcedures.Model
{
    public class Navigation
    {
        public int Id { get; set; }
        public int? ParentId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Template { get; set; }
        public string IconClass { get; set; }
        public string Url { get; set; }
        public int? RoleId { get; set; }
        public int? IsEnable { get; set; }
        public int OrderNumber { get; set; }
    }
}
