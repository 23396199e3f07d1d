// Part of the stand-in EF6 provider for MySQL: turns the command trees this program makes into
// MySQL text. Every value is a parameter (@name for the query's own, @cN for the tree's constants);
// any other kind of expression is refused.
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Linq;

namespace Sustitutos.MySqlEntityFramework
{
    class GeneradorSql
    {
        readonly List<object> constantes;

        public GeneradorSql(List<object> constantes) { this.constantes = constantes; }

        public string Genera(DbCommandTree arbol)
        {
            var consulta = arbol as DbQueryCommandTree;
            if (consulta != null) return Relacion(consulta.Query);
            var insercion = arbol as DbInsertCommandTree;
            // Only query trees and inserts get SQL here. An update, delete or function command
            // tree throws NotSupportedException, whereas an EF6 provider's generator, MySQL's
            // included, turns updates and deletes into UPDATE and DELETE statements, so
            // SaveChanges with a modified or removed entity fails in this stub.
            if (insercion == null) throw new NotSupportedException("Comando no soportado: " + arbol.CommandTreeKind);
            EntitySetBase tabla = ((DbScanExpression)insercion.Target.Expression).Target;
            var columnas = insercion.SetClauses.Cast<DbSetClause>().ToList();
            string sql = "INSERT INTO " + Nombre(Tabla(tabla)) + " (" + string.Join(", ", columnas.Select(c => Nombre(((DbPropertyExpression)c.Property).Property.Name)))
                + ") VALUES (" + string.Join(", ", columnas.Select(c => Valor(c.Value))) + ")";
            if (insercion.Returning == null) return sql;
            var devueltas = ((DbNewInstanceExpression)insercion.Returning).Arguments.Cast<DbPropertyExpression>().Select(p => Nombre(p.Property.Name));
            return sql + ";\nSELECT " + string.Join(", ", devueltas) + " FROM " + Nombre(Tabla(tabla))
                + " WHERE row_count() > 0 AND " + Nombre(tabla.ElementType.KeyMembers.Single().Name) + " = last_insert_id()";
        }

        static string Tabla(EntitySetBase conjunto)
        {
            MetadataProperty tabla = conjunto.MetadataProperties.FirstOrDefault(p => p.Name == "Table");
            return tabla?.Value as string ?? conjunto.Name;
        }

        static string Nombre(string nombre) { return "`" + nombre.Replace("`", "``") + "`"; }

        string Origen(DbExpressionBinding enlace) { return "(" + Relacion(enlace.Expression) + ") AS " + Nombre(enlace.VariableName); }

        /// <summary>A SELECT for a relational expression.</summary>
        string Relacion(DbExpression e)
        {
            switch (e.ExpressionKind)
            {
                case DbExpressionKind.Scan:
                    return "SELECT * FROM " + Nombre(Tabla(((DbScanExpression)e).Target));
                case DbExpressionKind.Filter:
                    var filtro = (DbFilterExpression)e;
                    return "SELECT * FROM " + Origen(filtro.Input) + " WHERE " + Valor(filtro.Predicate);
                case DbExpressionKind.Limit:
                    var limite = (DbLimitExpression)e;
                    return "SELECT * FROM (" + Relacion(limite.Argument) + ") AS `Limite` LIMIT " + Convert.ToInt64(((DbConstantExpression)limite.Limit).Value);
                case DbExpressionKind.Project:
                    var proyeccion = (DbProjectExpression)e;
                    var fila = (DbNewInstanceExpression)proyeccion.Projection;
                    var nombres = ((RowType)fila.ResultType.EdmType).Properties;
                    return "SELECT " + string.Join(", ", fila.Arguments.Select((a, i) => Valor(a) + " AS " + Nombre(nombres[i].Name))) + " FROM " + Origen(proyeccion.Input);
            }
            throw new NotSupportedException("Expresion no soportada: " + e.ExpressionKind);
        }

        /// <summary>A scalar or boolean expression.</summary>
        string Valor(DbExpression e)
        {
            switch (e.ExpressionKind)
            {
                case DbExpressionKind.Property:
                    var propiedad = (DbPropertyExpression)e;
                    var instancia = propiedad.Instance as DbVariableReferenceExpression;
                    return (instancia == null ? "" : Nombre(instancia.VariableName) + ".") + Nombre(propiedad.Property.Name);
                case DbExpressionKind.ParameterReference:
                    return "@" + ((DbParameterReferenceExpression)e).ParameterName;
                case DbExpressionKind.Constant:
                    constantes.Add(((DbConstantExpression)e).Value);
                    return "@c" + (constantes.Count - 1);
                case DbExpressionKind.Null:
                    return "NULL";
                case DbExpressionKind.IsNull:
                    return "(" + Valor(((DbIsNullExpression)e).Argument) + " IS NULL)";
                case DbExpressionKind.Not:
                    return "(NOT " + Valor(((DbNotExpression)e).Argument) + ")";
                case DbExpressionKind.And:
                    return "(" + Valor(((DbAndExpression)e).Left) + " AND " + Valor(((DbAndExpression)e).Right) + ")";
                case DbExpressionKind.Or:
                    return "(" + Valor(((DbOrExpression)e).Left) + " OR " + Valor(((DbOrExpression)e).Right) + ")";
                case DbExpressionKind.Equals:
                case DbExpressionKind.NotEquals:
                case DbExpressionKind.LessThan:
                case DbExpressionKind.GreaterThan:
                case DbExpressionKind.LessThanOrEquals:
                case DbExpressionKind.GreaterThanOrEquals:
                    var comparacion = (DbComparisonExpression)e;
                    string op = new Dictionary<DbExpressionKind, string> {
                        { DbExpressionKind.Equals, "=" }, { DbExpressionKind.NotEquals, "<>" }, { DbExpressionKind.LessThan, "<" },
                        { DbExpressionKind.GreaterThan, ">" }, { DbExpressionKind.LessThanOrEquals, "<=" }, { DbExpressionKind.GreaterThanOrEquals, ">=" } }[e.ExpressionKind];
                    return "(" + Valor(comparacion.Left) + " " + op + " " + Valor(comparacion.Right) + ")";
            }
            throw new NotSupportedException("Expresion no soportada: " + e.ExpressionKind);
        }
    }
}
