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

        /// <summary>
        /// The token is fixed here, while the MySQL provider derives it from the server version it
        /// reads through the connection.
        /// </summary>
        protected override string GetDbProviderManifestToken(DbConnection connection) { return "5.7"; }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken) { return new ManifiestoMySql(); }

        /// <summary>
        /// Always reports the database as present without querying, unlike the MySQL provider,
        /// which checks that the schema exists.
        /// </summary>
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
            // Any request for store schema information throws here; the MySQL provider's manifest
            // returns its schema definition and mapping.
            throw new System.Data.Entity.Core.ProviderIncompatibleException("El proveedor no describe el esquema: " + informationType);
        }

        static T Faceta<T>(TypeUsage tipo, string nombre, T predeterminado)
        {
            Facet f;
            return tipo.Facets.TryGetValue(nombre, false, out f) && f.Value is T ? (T)f.Value : predeterminado;
        }

        public override TypeUsage GetEdmType(TypeUsage storeType)
        {
            switch (storeType.EdmType.Name.ToLowerInvariant())
            {
                case "int": return TypeUsage.CreateDefaultTypeUsage(PrimitiveType.GetEdmPrimitiveType(PrimitiveTypeKind.Int32));
                case "tinyint": return TypeUsage.CreateDefaultTypeUsage(PrimitiveType.GetEdmPrimitiveType(PrimitiveTypeKind.SByte));
                case "datetime": return TypeUsage.CreateDateTimeTypeUsage(PrimitiveType.GetEdmPrimitiveType(PrimitiveTypeKind.DateTime), null);
                case "decimal":
                    return TypeUsage.CreateDecimalTypeUsage(PrimitiveType.GetEdmPrimitiveType(PrimitiveTypeKind.Decimal), Faceta(storeType, "Precision", (byte)10), Faceta(storeType, "Scale", (byte)0));
                case "varchar":
                    return TypeUsage.CreateStringTypeUsage(PrimitiveType.GetEdmPrimitiveType(PrimitiveTypeKind.String), false, false, Faceta(storeType, "MaxLength", 255));
            }
            throw new NotSupportedException("Tipo de MySQL no soportado: " + storeType.EdmType.Name);
        }

        public override TypeUsage GetStoreType(TypeUsage edmType)
        {
            switch (((PrimitiveType)edmType.EdmType).PrimitiveTypeKind)
            {
                case PrimitiveTypeKind.Int32: return TypeUsage.CreateDefaultTypeUsage(StoreTypeNameToStorePrimitiveType["int"]);
                case PrimitiveTypeKind.SByte: return TypeUsage.CreateDefaultTypeUsage(StoreTypeNameToStorePrimitiveType["tinyint"]);
                case PrimitiveTypeKind.DateTime: return TypeUsage.CreateDefaultTypeUsage(StoreTypeNameToStorePrimitiveType["datetime"]);
                case PrimitiveTypeKind.Decimal:
                    return TypeUsage.CreateDecimalTypeUsage(StoreTypeNameToStorePrimitiveType["decimal"], Faceta(edmType, "Precision", (byte)10), Faceta(edmType, "Scale", (byte)0));
                case PrimitiveTypeKind.String:
                    return TypeUsage.CreateStringTypeUsage(StoreTypeNameToStorePrimitiveType["varchar"], false, false, Faceta(edmType, "MaxLength", 255));
            }
            throw new NotSupportedException("Tipo no soportado: " + edmType.EdmType.Name);
        }
    }
}
