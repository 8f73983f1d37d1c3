/*
 * Models a column definition for a file layout: each Column holds its name, type, length, flags,
 * sequence and an optional Category, and a Category names a list of ColumnReference code and
 * description pairs.
 */
using System;
using System.Collections.Generic;

namespace DORDANOR.Selridex.Model.StoredProcedures.Model
{
    public class Column
    {
        private string _name;
        private string _type;
        /// <summary>
        /// Length, the flags and Sequence are nullable, so null means unspecified and must be
        /// handled before use as a number or bool.
        /// </summary>
        private int? _length;
        private bool? _isPrimaryKey;
        private bool? _nullable;
        private string _mco;
        private string _description;
        private bool? _isDefault;
        private string _referenceCategory;
        private int? _sequence;
        /// <summary>
        /// Category is a nested object that stays null for columns with no reference list;
        /// ReferenceCategory is a separate string.
        /// </summary>
        private Category _category;

        public string Name { get => _name; set => _name = value; }
        public string Type { get => _type; set => _type = value; }
        public int? Length { get => _length; set => _length = value; }
        public bool? IsPrimaryKey { get => _isPrimaryKey; set => _isPrimaryKey = value; }
        public bool? Nullable { get => _nullable; set => _nullable = value; }
        public string Mco { get => _mco; set => _mco = value; }
        public string Description { get => _description; set => _description = value; }
        public bool? IsDefault { get => _isDefault; set => _isDefault = value; }
        public string ReferenceCategory { get => _referenceCategory; set => _referenceCategory = value; }
        public int? Sequence { get => _sequence; set => _sequence = value; }
        public Category Category { get => _category; set => _category = value; }
    }

    public class ColumnReference
    {
        private string _code;
        private string _description;

        public string Code { get => _code; set => _code = value; }
        public string Description { get => _description; set => _description = value; }
    }

    public class Category
    {
        private string _name;
        /// <summary>
        /// References stays null until assigned, so callers should check it before enumerating.
        /// </summary>
        private IEnumerable<ColumnReference> _references;

        public string Name { get => _name; set => _name = value; }
        public IEnumerable<ColumnReference> References { get => _references; set => _references = value; }
    }
}
