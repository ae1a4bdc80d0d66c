// Stand-in for EntityFramework6.Npgsql, which no registry here serves: EF6 provider services for PostgreSQL
// over the real Npgsql driver. Its SQL covers the command trees the shop makes; any other tree throws NotSupportedException.
using System;
using System.Data;
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.IO;
using System.Linq;
using System.Xml;

namespace Npgsql
{
    public class NpgsqlServices : DbProviderServices
    {
        public static readonly NpgsqlServices Instance = new NpgsqlServices();

        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            // A fixed token, without reading the connection; the real provider opens it and
            // reports the server's version.
            return "9.5";
        }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            // The token is ignored here, while the real provider builds its manifest from it.
            return new NpgsqlProviderManifest();
        }

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            var command = new NpgsqlCommand();
            command.CommandText = new SqlGenerator(command).Generate(commandTree);
            return CreateCommandDefinition(command);
        }
    }

    /// <summary>
    /// The store types the model uses: text and int4.
    /// </summary>
    public class NpgsqlProviderManifest : DbXmlEnabledProviderManifest
    {
        private const string Types = "<ProviderManifest Namespace=\"Npgsql\" xmlns=\"http://schemas.microsoft.com/ado/2006/04/edm/providermanifest\"><Types>"
            + "<Type Name=\"text\" PrimitiveTypeKind=\"String\"><FacetDescriptions>"
            + "<MaxLength DefaultValue=\"1073741823\" Constant=\"true\" /><Unicode DefaultValue=\"true\" Constant=\"true\" /><FixedLength DefaultValue=\"false\" Constant=\"true\" />"
            + "</FacetDescriptions></Type><Type Name=\"int4\" PrimitiveTypeKind=\"Int32\" /></Types></ProviderManifest>";

        public NpgsqlProviderManifest() : base(XmlReader.Create(new StringReader(Types))) { }

        public override TypeUsage GetEdmType(TypeUsage storeType)
        {
            return TypeUsage.CreateDefaultTypeUsage(PrimitiveType.GetEdmPrimitiveType(((PrimitiveType)storeType.EdmType).PrimitiveTypeKind));
        }

        public override TypeUsage GetStoreType(TypeUsage edmType)
        {
            var kind = ((PrimitiveType)edmType.EdmType).PrimitiveTypeKind;
            // An EDM kind other than String or Int32 makes First throw InvalidOperationException
            // here, while the real manifest maps many more kinds, such as booleans, decimals and
            // dates.
            return TypeUsage.CreateDefaultTypeUsage(GetStoreTypes().First(t => t.PrimitiveTypeKind == kind));
        }

        protected override XmlReader GetDbInformation(string informationType)
        {
            throw new NotSupportedException(informationType);
        }
    }

    internal class SqlGenerator
    {
        private readonly NpgsqlCommand command;

        public SqlGenerator(NpgsqlCommand command)
        {
            this.command = command;
        }

        public string Generate(DbCommandTree tree)
        {
            foreach (var parameter in tree.Parameters)
            {
                command.Parameters.Add(new NpgsqlParameter(parameter.Key, DbTypeOf(parameter.Value)));
            }
            switch (tree)
            {
                case DbQueryCommandTree query:
                    return Sql(query.Query);
                case DbInsertCommandTree insert:
                    return "INSERT INTO " + From(insert.Target)
                        + " (" + string.Join(", ", insert.SetClauses.Cast<DbSetClause>().Select(s => Column(s.Property))) + ")"
                        + " VALUES (" + string.Join(", ", insert.SetClauses.Cast<DbSetClause>().Select(s => Sql(s.Value))) + ")"
                        + Returning(insert.Returning);
                case DbUpdateCommandTree update:
                    return "UPDATE " + From(update.Target)
                        + " SET " + string.Join(", ", update.SetClauses.Cast<DbSetClause>().Select(s => Column(s.Property) + " = " + Sql(s.Value)))
                        + " WHERE " + Sql(update.Predicate) + Returning(update.Returning);
                case DbDeleteCommandTree delete:
                    return "DELETE FROM " + From(delete.Target) + " WHERE " + Sql(delete.Predicate);
            }
            throw new NotSupportedException(tree.CommandTreeKind.ToString());
        }

        private string Sql(DbExpression e)
        {
            switch (e)
            {
                case DbFilterExpression filter:
                    return "SELECT * FROM " + From(filter.Input) + " WHERE " + Sql(filter.Predicate);
                case DbProjectExpression project when project.Projection is DbNewInstanceExpression row:
                    return "SELECT " + Columns(row) + " FROM " + From(project.Input);
                case DbGroupByExpression group when group.Keys.Count == 0:
                    return "SELECT " + string.Join(", ", group.Aggregates.Select((a, i) => Aggregate(a) + " AS " + Quote(Row(group).Properties[i].Name)))
                        + " FROM " + From(group.Input.Expression, group.Input.GroupVariableName);
                case DbLimitExpression limit:
                    return "SELECT * FROM (" + Sql(limit.Argument) + ") AS \"Limit\" LIMIT " + Sql(limit.Limit);
                case DbPropertyExpression property:
                    return Sql(property.Instance) + "." + Quote(property.Property.Name);
                case DbVariableReferenceExpression variable:
                    return Quote(variable.VariableName);
                case DbParameterReferenceExpression parameter:
                    return "@" + parameter.ParameterName;
                case DbConstantExpression constant:
                    var name = "c" + command.Parameters.Count;
                    command.Parameters.Add(new NpgsqlParameter(name, DbTypeOf(constant.ResultType)) { Value = constant.Value });
                    return "@" + name;
                case DbNullExpression _:
                    return "NULL";
                case DbComparisonExpression equals when e.ExpressionKind == DbExpressionKind.Equals:
                    return "(" + Sql(equals.Left) + " = " + Sql(equals.Right) + ")";
                case DbAndExpression and:
                    return "(" + Sql(and.Left) + " AND " + Sql(and.Right) + ")";
                case DbOrExpression or:
                    return "(" + Sql(or.Left) + " OR " + Sql(or.Right) + ")";
                case DbNotExpression not:
                    return "(NOT " + Sql(not.Argument) + ")";
                case DbIsNullExpression isNull:
                    return "(" + Sql(isNull.Argument) + " IS NULL)";
                case DbFunctionExpression function when function.Function.FullName == "Edm.IndexOf":
                    return "strpos(" + Sql(function.Arguments[1]) + ", " + Sql(function.Arguments[0]) + ")";
            }
            throw new NotSupportedException(e is DbFunctionExpression f ? f.Function.FullName : e.ExpressionKind.ToString());
        }

        private string From(DbExpressionBinding binding)
        {
            return From(binding.Expression, binding.VariableName);
        }

        private string From(DbExpression input, string alias)
        {
            return (input is DbScanExpression scan ? Quote(scan.Target.Name) : "(" + Sql(input) + ")") + " AS " + Quote(alias);
        }

        private string Columns(DbNewInstanceExpression row)
        {
            var columns = ((RowType)row.ResultType.EdmType).Properties;
            return string.Join(", ", row.Arguments.Select((a, i) => Sql(a) + " AS " + Quote(columns[i].Name)));
        }

        private string Returning(DbExpression returning)
        {
            return returning is DbNewInstanceExpression row ? " RETURNING " + Columns(row) : "";
        }

        private string Aggregate(DbAggregate aggregate)
        {
            var function = ((DbFunctionAggregate)aggregate).Function;
            if (function.FullName != "Edm.Count")
            {
                throw new NotSupportedException(function.FullName);
            }
            return "CAST(COUNT(" + Sql(aggregate.Arguments[0]) + ") AS int4)";
        }

        private static RowType Row(DbExpression collection)
        {
            return (RowType)((CollectionType)collection.ResultType.EdmType).TypeUsage.EdmType;
        }

        private static string Column(DbExpression property)
        {
            return Quote(((DbPropertyExpression)property).Property.Name);
        }

        private static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        private static DbType DbTypeOf(TypeUsage type)
        {
            switch (((PrimitiveType)type.EdmType).PrimitiveTypeKind)
            {
                case PrimitiveTypeKind.Int32:
                    return DbType.Int32;
                case PrimitiveTypeKind.String:
                    return DbType.String;
            }
            throw new NotSupportedException(type.EdmType.Name);
        }
    }
}
