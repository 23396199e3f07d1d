/*
 * Opens a MySQL connection per call from the provider part of the prodcepdiEntities Entity
 * Framework connection string, binds the named parameters and returns ExecuteScalar's first column
 * of the first row, so one helper serves both the inserts that seed rows and the single-value
 * reads.
 */
using System.Configuration;
using System.Data.Entity.Core.EntityClient;
using MySql.Data.MySqlClient;

namespace TimbradoWS.Tests
{
    /// <summary>Rows the tests put in, and read back from, the prodcepdi database.</summary>
    static class BaseDatos
    {
        static string Conexion()
        {
            return new EntityConnectionStringBuilder(ConfigurationManager.ConnectionStrings["prodcepdiEntities"].ConnectionString).ProviderConnectionString;
        }

        public static object Ejecuta(string sql, params (string nombre, object valor)[] parametros)
        {
            using (var conexion = new MySqlConnection(Conexion()))
            using (var comando = new MySqlCommand(sql, conexion))
            {
                foreach (var p in parametros) comando.Parameters.AddWithValue(p.nombre, p.valor);
                conexion.Open();
                return comando.ExecuteScalar();
            }
        }
    }
}
