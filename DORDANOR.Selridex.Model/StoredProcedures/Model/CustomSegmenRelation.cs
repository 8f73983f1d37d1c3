/*
 * Describes one primary table and key together with the foreign tables and keys linked to it, plus
 * a small id and category pair type.
 */
using System.Collections.Generic;
using DORDANOR.Selridex.Model.Entities;

namespace DORDANOR.Selridex.Model.StoredProcedures.Model
{
    public class CustomSegmenRelation
    {
        private string _primaryTableName;
        private string _primaryKey;
        /// <summary>
        /// Relations stays null until assigned, so callers enumerating it must check for null; one
        /// primary entry can hold many foreign pairs.
        /// </summary>
        private IEnumerable<CustomSegmenRelationDetail> _relations;

        public string PrimaryTableName { get => _primaryTableName; set => _primaryTableName = value; }
        public string primaryKey { get => _primaryKey; set => _primaryKey = value; }
        public IEnumerable<CustomSegmenRelationDetail> Relations { get => _relations; set => _relations = value; }
    }

    public class CustomSegmenRelationDetail
    {
        private string _forignTableName;
        private string _forignKey;

        public string ForignTableName { get => _forignTableName; set => _forignTableName = value; }
        public string ForignKey { get => _forignKey; set => _forignKey = value; }
    }

    /// <summary>
    /// Holds an int Id and a Category string, with no link to the relation types above.
    /// </summary>
    public class CustomReferenceModel
    {
        private int _id;
        private string _category;

        public int Id { get => _id; set => _id = value; }
        public string Category { get => _category; set => _category = value; }
    }
}
