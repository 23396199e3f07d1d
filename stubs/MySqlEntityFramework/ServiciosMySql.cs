// Stand-in for an Entity Framework 6 provider for MySQL: DbProviderServices for the invariant
// name MySql.Data.MySqlClient. It builds parameterised MySQL commands for the command trees this
// program makes (a row by equality with FirstOrDefault, an insert returning its generated key)
// and runs them through MySql.Data.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Xml;
using MySql.Data.MySqlClient;

namespace Sustitutos.MySqlEntityFramework
{
    public class ServiciosMySql : DbProviderServices
    {
        public static readonly ServiciosMySql Instance = new ServiciosMySql();

        protected override string GetDbProviderManifestToken(DbConnection connection) { return "5.7"; }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken) { return new ManifiestoMySql(); }

        protected override bool DbDatabaseExists(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection) { return true; }

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            var comando = new MySqlCommand();
            var constantes = new List<object>();
            comando.CommandText = new GeneradorSql(constantes).Genera(commandTree);
            foreach (KeyValuePair<string, TypeUsage> p in commandTree.Parameters)
                comando.Parameters.Add(new MySqlParameter { ParameterName = p.Key, DbType = TipoDb(p.Value) });
            for (int i = 0; i < constantes.Count; i++)
                comando.Parameters.Add(new MySqlParameter("c" + i, constantes[i] ?? DBNull.Value));
            return CreateCommandDefinition(comando);
        }

        static DbType TipoDb(TypeUsage tipo)
        {
            switch (((PrimitiveType)tipo.EdmType).PrimitiveTypeKind)
            {
                case PrimitiveTypeKind.Int32: return DbType.Int32;
                case PrimitiveTypeKind.SByte: return DbType.SByte;
                case PrimitiveTypeKind.Decimal: return DbType.Decimal;
                case PrimitiveTypeKind.DateTime: return DbType.DateTime;
                default: return DbType.String;
            }
        }
    }

    public class ManifiestoMySql : DbXmlEnabledProviderManifest
    {
        public ManifiestoMySql() : base(XmlReader.Create(typeof(ManifiestoMySql).Assembly.GetManifestResourceStream("Manifiesto.xml"))) { }

        protected override XmlReader GetDbInformation(string informationType)
        {
            throw new System.Data.Entity.Core.ProviderIncompatibleException("El proveedor no describe el esquema: " + informationType);
        }

        public override TypeUsage GetEdmType(TypeUsage storeType)
        {
            Facet f;
            switch (storeType.EdmType.Name.ToLowerInvariant())
            {
                case "int": return TypeUsage.CreateDefaultTypeUsage(PrimitiveType.GetEdmPrimitiveType(PrimitiveTypeKind.Int32));
                case "tinyint": return TypeUsage.CreateDefaultTypeUsage(PrimitiveType.GetEdmPrimitiveType(PrimitiveTypeKind.SByte));
                case "datetime": return TypeUsage.CreateDateTimeTypeUsage(PrimitiveType.GetEdmPrimitiveType(PrimitiveTypeKind.DateTime), null);
                case "decimal":
                    byte precision = storeType.Facets.TryGetValue("Precision", false, out f) && f.Value != null ? (byte)f.Value : (byte)10;
                    byte scale = storeType.Facets.TryGetValue("Scale", false, out f) && f.Value != null ? (byte)f.Value : (byte)0;
                    return TypeUsage.CreateDecimalTypeUsage(PrimitiveType.GetEdmPrimitiveType(PrimitiveTypeKind.Decimal), precision, scale);
                case "varchar":
                    int largo = storeType.Facets.TryGetValue("MaxLength", false, out f) && f.Value is int ? (int)f.Value : 255;
                    return TypeUsage.CreateStringTypeUsage(PrimitiveType.GetEdmPrimitiveType(PrimitiveTypeKind.String), false, false, largo);
            }
            throw new NotSupportedException("Tipo de MySQL no soportado: " + storeType.EdmType.Name);
        }

        public override TypeUsage GetStoreType(TypeUsage edmType)
        {
            Facet f;
            switch (((PrimitiveType)edmType.EdmType).PrimitiveTypeKind)
            {
                case PrimitiveTypeKind.Int32: return TypeUsage.CreateDefaultTypeUsage(StoreTypeNameToStorePrimitiveType["int"]);
                case PrimitiveTypeKind.SByte: return TypeUsage.CreateDefaultTypeUsage(StoreTypeNameToStorePrimitiveType["tinyint"]);
                case PrimitiveTypeKind.DateTime: return TypeUsage.CreateDefaultTypeUsage(StoreTypeNameToStorePrimitiveType["datetime"]);
                case PrimitiveTypeKind.Decimal:
                    byte precision = edmType.Facets.TryGetValue("Precision", false, out f) && f.Value != null ? (byte)f.Value : (byte)10;
                    byte scale = edmType.Facets.TryGetValue("Scale", false, out f) && f.Value != null ? (byte)f.Value : (byte)0;
                    return TypeUsage.CreateDecimalTypeUsage(StoreTypeNameToStorePrimitiveType["decimal"], precision, scale);
                case PrimitiveTypeKind.String:
                    int largo = edmType.Facets.TryGetValue("MaxLength", false, out f) && f.Value is int ? (int)f.Value : 255;
                    return TypeUsage.CreateStringTypeUsage(StoreTypeNameToStorePrimitiveType["varchar"], false, false, largo);
            }
            throw new NotSupportedException("Tipo no soportado: " + edmType.EdmType.Name);
        }
    }
}
