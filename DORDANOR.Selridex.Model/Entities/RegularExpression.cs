/*
 * Stores one regular-expression record as an id, a code and a description, with no navigations and
 * no logic.
 */
namespace DORDANOR.Selridex.Model.Entities
{
    public class RegularExpression : Repository.Pattern.Ef6.Entity
    {
        private int _regexId;
        private string _code;
        private string _description;

        public int RegexId { get => _regexId; set => _regexId = value; }
        public string Code { get => _code; set => _code = value; }
        public string Description { get => _description; set => _description = value; }
    }
}
