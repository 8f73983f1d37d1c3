// Stand-in: EF6 provider for MariaDB over MySqlConnector (no EF6 provider for MariaDB/MySQL is served here).
using System;
using System.Collections.Generic;
using System.Data.Entity.Core;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Metadata.Edm;
using System.IO;
using System.Linq;
using System.Xml;

namespace MySqlEf
{
    /// <summary>Store types of MariaDB and their mapping to and from EDM primitive types.</summary>
    public sealed class MySqlProviderManifest : DbXmlEnabledProviderManifest
    {
        public const char LikeEscape = '~';
        const int MaxVarchar = 16383;   // utf8mb4 VARCHAR limit in characters
        const int MaxVarbinary = 65535;

        const string Xml = @"<?xml version='1.0' encoding='utf-8'?>
<ProviderManifest Namespace='MySqlEf' xmlns='http://schemas.microsoft.com/ado/2006/04/edm/providermanifest'>
 <Types>
  <Type Name='bool' PrimitiveTypeKind='Boolean' /><!-- TINYINT(1) -->
  <Type Name='tinyint' PrimitiveTypeKind='Byte' />
  <Type Name='smallint' PrimitiveTypeKind='Int16' />
  <Type Name='int' PrimitiveTypeKind='Int32' />
  <Type Name='bigint' PrimitiveTypeKind='Int64' />
  <Type Name='float' PrimitiveTypeKind='Single' />
  <Type Name='double' PrimitiveTypeKind='Double' />
  <Type Name='decimal' PrimitiveTypeKind='Decimal'><FacetDescriptions>
   <Precision Minimum='1' Maximum='65' DefaultValue='18' Constant='false' />
   <Scale Minimum='0' Maximum='30' DefaultValue='2' Constant='false' /></FacetDescriptions></Type>
  <Type Name='char' PrimitiveTypeKind='String'><FacetDescriptions>
   <MaxLength Minimum='1' Maximum='255' DefaultValue='1' Constant='false' />
   <Unicode DefaultValue='true' Constant='false' /><FixedLength DefaultValue='true' Constant='true' /></FacetDescriptions></Type>
  <Type Name='varchar' PrimitiveTypeKind='String'><FacetDescriptions>
   <MaxLength Minimum='1' Maximum='16383' DefaultValue='255' Constant='false' />
   <Unicode DefaultValue='true' Constant='false' /><FixedLength DefaultValue='false' Constant='true' /></FacetDescriptions></Type>
  <Type Name='longtext' PrimitiveTypeKind='String'><FacetDescriptions>
   <MaxLength DefaultValue='2147483647' Constant='true' />
   <Unicode DefaultValue='true' Constant='false' /><FixedLength DefaultValue='false' Constant='true' /></FacetDescriptions></Type>
  <Type Name='binary' PrimitiveTypeKind='Binary'><FacetDescriptions>
   <MaxLength Minimum='1' Maximum='255' DefaultValue='1' Constant='false' /><FixedLength DefaultValue='true' Constant='true' /></FacetDescriptions></Type>
  <Type Name='varbinary' PrimitiveTypeKind='Binary'><FacetDescriptions>
   <MaxLength Minimum='1' Maximum='65535' DefaultValue='255' Constant='false' /><FixedLength DefaultValue='false' Constant='true' /></FacetDescriptions></Type>
  <Type Name='longblob' PrimitiveTypeKind='Binary'><FacetDescriptions>
   <MaxLength DefaultValue='2147483647' Constant='true' /><FixedLength DefaultValue='false' Constant='true' /></FacetDescriptions></Type>
  <Type Name='datetime' PrimitiveTypeKind='DateTime'><FacetDescriptions>
   <Precision Minimum='0' Maximum='6' DefaultValue='0' Constant='false' /></FacetDescriptions></Type>
  <Type Name='time' PrimitiveTypeKind='Time'><FacetDescriptions>
   <Precision Minimum='0' Maximum='6' DefaultValue='0' Constant='false' /></FacetDescriptions></Type>
  <Type Name='guid' PrimitiveTypeKind='Guid' /><!-- stored as CHAR(36) -->
 </Types>
</ProviderManifest>";

        public static readonly MySqlProviderManifest Instance = new MySqlProviderManifest();

        readonly Dictionary<string, PrimitiveType> _store;

        MySqlProviderManifest() : base(XmlReader.Create(new StringReader(Xml)))
        {
            _store = GetStoreTypes().ToDictionary(t => t.Name, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Every information type throws here, unlike the EF6 SqlClient provider, which returns
        /// store schema definition and mapping for database-first tools.
        /// </summary>
        protected override XmlReader GetDbInformation(string informationType) =>
            throw new ProviderIncompatibleException("MySqlEf does not provide store schema information (" + informationType + ").");

        public override bool SupportsEscapingLikeArgument(out char escapeCharacter)
        {
            escapeCharacter = LikeEscape;
            return true;
        }

        public override string EscapeLikeArgument(string argument) =>
            argument.Replace("~", "~~").Replace("%", "~%").Replace("_", "~_");

        public override bool SupportsInExpression() => true;

        public override TypeUsage GetStoreType(TypeUsage edmType)
        {
            var kind = ((PrimitiveType)edmType.EdmType).PrimitiveTypeKind;
            switch (kind)
            {
                case PrimitiveTypeKind.Boolean: return Default("bool");
                case PrimitiveTypeKind.Byte: return Default("tinyint");
                case PrimitiveTypeKind.Int16: return Default("smallint");
                case PrimitiveTypeKind.Int32: return Default("int");
                case PrimitiveTypeKind.Int64: return Default("bigint");
                case PrimitiveTypeKind.Single: return Default("float");
                case PrimitiveTypeKind.Double: return Default("double");
                case PrimitiveTypeKind.DateTime: return Default("datetime");
                case PrimitiveTypeKind.Time: return Default("time");
                case PrimitiveTypeKind.Guid: return Default("guid");
                case PrimitiveTypeKind.Decimal:
                    return TypeUsage.CreateDecimalTypeUsage(_store["decimal"],
                        Facet<byte?>(edmType, "Precision") ?? 18, Facet<byte?>(edmType, "Scale") ?? 2);
                case PrimitiveTypeKind.String:
                {
                    var unicode = Facet<bool?>(edmType, "Unicode") ?? true;
                    var fixedLen = Facet<bool?>(edmType, "FixedLength") ?? false;
                    var max = Facet<int?>(edmType, "MaxLength");
                    if (max == null || max > MaxVarchar) return TypeUsage.CreateStringTypeUsage(_store["longtext"], unicode, false);
                    return fixedLen && max <= 255
                        ? TypeUsage.CreateStringTypeUsage(_store["char"], unicode, true, max.Value)
                        : TypeUsage.CreateStringTypeUsage(_store["varchar"], unicode, false, max.Value);
                }
                case PrimitiveTypeKind.Binary:
                {
                    var fixedLen = Facet<bool?>(edmType, "FixedLength") ?? false;
                    var max = Facet<int?>(edmType, "MaxLength");
                    if (max == null || max > MaxVarbinary) return TypeUsage.CreateBinaryTypeUsage(_store["longblob"], false);
                    return fixedLen && max <= 255
                        ? TypeUsage.CreateBinaryTypeUsage(_store["binary"], true, max.Value)
                        : TypeUsage.CreateBinaryTypeUsage(_store["varbinary"], false, max.Value);
                }
                default:
                    throw new NotSupportedException("MySqlEf: EDM type " + kind + " has no MariaDB mapping.");
            }
        }

        public override TypeUsage GetEdmType(TypeUsage storeType)
        {
            var edm = PrimitiveType.GetEdmPrimitiveType(((PrimitiveType)storeType.EdmType).PrimitiveTypeKind);
            switch (edm.PrimitiveTypeKind)
            {
                case PrimitiveTypeKind.String:
                {
                    var unicode = Facet<bool?>(storeType, "Unicode") ?? true;
                    var fixedLen = Facet<bool?>(storeType, "FixedLength") ?? false;
                    var max = storeType.EdmType.Name == "longtext" ? null : Facet<int?>(storeType, "MaxLength");
                    return max == null ? TypeUsage.CreateStringTypeUsage(edm, unicode, fixedLen)
                                       : TypeUsage.CreateStringTypeUsage(edm, unicode, fixedLen, max.Value);
                }
                case PrimitiveTypeKind.Binary:
                {
                    var fixedLen = Facet<bool?>(storeType, "FixedLength") ?? false;
                    var max = storeType.EdmType.Name == "longblob" ? null : Facet<int?>(storeType, "MaxLength");
                    return max == null ? TypeUsage.CreateBinaryTypeUsage(edm, fixedLen)
                                       : TypeUsage.CreateBinaryTypeUsage(edm, fixedLen, max.Value);
                }
                case PrimitiveTypeKind.Decimal:
                    return TypeUsage.CreateDecimalTypeUsage(edm, Facet<byte?>(storeType, "Precision") ?? 18, Facet<byte?>(storeType, "Scale") ?? 2);
                default:
                    return TypeUsage.CreateDefaultTypeUsage(edm);
            }
        }

        TypeUsage Default(string name) => TypeUsage.CreateDefaultTypeUsage(_store[name]);

        /// <summary>A facet's value, or null when it is absent, null or unbounded.</summary>
        internal static T Facet<T>(TypeUsage type, string name)
        {
            return type.Facets.TryGetValue(name, false, out var f) && f.Value != null && !f.IsUnbounded
                ? (T)Convert.ChangeType(f.Value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T))
                : default;
        }
    }
}
