/*
 * EF6 entity holding one initial delimiter text, Code, under its id.
 */
using Repository.Pattern.Ef6;

namespace DORDANOR.Selridex.Model.Entities
{
    public class InitialDelimiter : Entity
    {
        public int InitialDelimiterId { get; set; }
        public string Code { get; set; }
    }
}
