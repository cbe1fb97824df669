/*
 * Builds one in-memory schema, TestSchema, and uses it to test schema lookups, the translation of
 * where-conditions to SQL, read-security decisions and a few helpers. TestSchema registers a SQL
 * connector creator named Test directly in the data engine's private table, so a SchemaManager can
 * exist without a database. It then defines Person, Ticket and Note, a one-to-many relation from
 * Person to Ticket, and an object type Incident over Ticket and Note. Its Sql method runs the
 * whole query path: parse, bind to the class, turn into an SQL tree, then write the condition and
 * its joins.
 */
using System;
using System.Collections.Concurrent;
using System.Data;
using System.Reflection;
using System.Text;
using talnerex.SPS.DataLayer.Persistence;
using talnerex.SPS.DataLayer.Persistence.Connector;
using talnerex.SPS.DataLayer.Persistence.Connector.Sql;
using talnerex.SPS.DataLayer.Persistence.Connector.Sql.QueryCreation;
using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Security;
using talnerex.SPS.DataLayer.Serialize;
using Xunit;
using SchemaType = talnerex.SPS.DataLayer.Schema.AttributeType;
using QueryType = talnerex.SPS.DataLayer.Query.AttributeType;

namespace talnerex.SPS.DataLayer.Tests
{
    /// <summary>
    /// A schema built in memory, as the schema factories build it from the database: Person 1:N
    /// Ticket (Ticket.Owner), a type Incident on Ticket with a common class Note.
    /// </summary>
    internal sealed class TestSchema
    {
        /// <summary>
        /// Built once and shared by every test class here.
        /// </summary>
        internal static readonly TestSchema Instance = new TestSchema();

        internal readonly SchemaManager Manager;
        internal readonly ObjectClass Person, Ticket, Note;
        internal readonly ObjectType Incident;

        private TestSchema()
        {
            // The schema context needs a connector creator; no database is contacted.
            var engine = SPSDataEngine.Instance();
            // The engine's connection manager keeps its connector creators in a private
            // dictionary; adding one under Test lets schema objects resolve a connector without
            // opening a connection.
            object connections = typeof(SPSDataEngine).GetField("_connectionManager", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(engine);
            var creators = (ConcurrentDictionary<string, IConnectorCreator>)connections.GetType()
                .GetField("_connectorCreatorTable", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(connections);
            IConnectorCreator creator = new SqlConnectorCreator();
            creator.ConnectorName = "Test";
            creator.DatabaseName = "TestDb";
            creator.DatabaseSchema = "dbo";
            creators["Test"] = creator;

            // The manager uses the connector name registered above; ResetSchema empties it before
            // any class is added.
            Manager = new SchemaManager("Test", null);
            Manager.ResetSchema();
            Person = Class("Person", ObjectClassType.CustomClass, "Name");
            // Class makes these attributes GUIDs; State and Created get their own types on the
            // next lines.
            Ticket = Class("Ticket", ObjectClassType.CustomTypeClass, "State", "Owner", "Expression-ObjectID", "Created");
            Ticket.AttributeTable["Created"].AttributeValueType = SchemaType.DateType;
            // Note carries UsedInType and TypeID, the columns the type tests read for a common
            // class. Expression-ObjectID, present in Ticket and Note, is the column the T operator
            // joins on.
            Note = Class("Note", ObjectClassType.CustomCommonClass, "UsedInType", "TypeID", "Expression-ObjectID");
            Ticket.AttributeTable["State"].AttributeValueType = SchemaType.IntType;
            // Tickets is a virtual end on Person with no stored column given here;
            // IDForVirtualRelation names Person.ID as its key.
            var tickets = new ObjectAttribute(Guid.NewGuid(), "Tickets", Person, SchemaType.VirtualRelationEnd, AttributeProxyRole.NotForProxy, AttributeAllowNull.AllowNull, Manager)
            {
                IDForVirtualRelation = Person.AttributeTable["ID"]
            };
            // The object is not kept. Constructing it links Ticket.Owner to Person, which the
            // relation test checks.
            new ObjectRelation(Guid.NewGuid(), "Person-Ticket", tickets, null, Ticket.AttributeTable["Owner"], null, Schema.ObjectRelationType.OneToMany, Manager);

            Incident = new ObjectType(Guid.NewGuid(), "Incident", Manager) { SchemaObjectClass = Ticket };
            Manager.ObjectTypes.Add(Incident);
            foreach (ObjectClass related in new[] { Ticket, Note })
            {
                // Ticket is attached with cardinality One and Note with ZeroOrMany. The type test
                // expects GetClasses to list Ticket, then Note.
                Incident.AddObjectTypeToClassRelation(new ObjectTypeToClass(Manager) { RelatedClass = related, RelatedClassCardinality = related == Ticket ? Cardinality.One : Cardinality.ZeroOrMany, ID = Guid.NewGuid() });
                Incident.SetRelationAttributes(related);
            }
        }

        /// <summary>
        /// Creates a class with a primary table of the same name and an ID primary key, then adds
        /// the given attributes and registers the class. Person's attributes are strings; every
        /// other class's are GUIDs.
        /// </summary>
        private ObjectClass Class(string name, ObjectClassType classType, params string[] attributes)
        {
            var objectClass = new ObjectClass(Guid.NewGuid(), name, Manager) { ClassType = classType };
            var table = new SchemaDataTable(name, SchemaDataTable.TableType.PrimaryTable, Manager.DefaultDataConnector, Manager);
            Attribute(objectClass, table, "ID").PrimaryKey = AttributePrimaryKey.PrimaryKey;
            foreach (string attribute in attributes)
            {
                Attribute(objectClass, table, attribute).AttributeValueType = name == "Person" ? SchemaType.StringType : SchemaType.GuidType;
            }
            Manager.AddClass(objectClass);
            return objectClass;
        }

        /// <summary>
        /// Every attribute is stored in a column of the same name in the class table and starts as
        /// a GUID.
        /// </summary>
        private ObjectAttribute Attribute(ObjectClass objectClass, SchemaDataTable table, string name)
        {
            return new ObjectAttribute(Guid.NewGuid(), name, objectClass, SchemaType.GuidType, AttributeProxyRole.ForProxy, AttributeAllowNull.AllowNull, Manager)
            {
                StoredInSchemaDataAttribute = new SchemaDataAttribute(name, table, Manager)
            };
        }

        /// <summary>
        /// Parses a condition, binds it to the class and writes the SQL the select connector uses.
        /// </summary>
        internal string Sql(ObjectClass objectClass, string where, SPSParameterCollection parameters = null, AsqlParameterCollection asql = null)
        {
            asql = asql ?? new AsqlParameterCollection();
            var binder = new VisitorAddSchemaInfo(objectClass);
            binder.SetParameters(asql);
            BaseExpression expression = binder.AddSchemaInfo(new WhereExpressionParser().Parse(where));
            // A where-condition must bind to a boolean; anything else fails here, before any SQL
            // is written.
            Assert.Equal(QueryType.BoolExpression, expression.AttributeType);
            expression = SqlAstCreatorVisitor.ConstructAst(expression, asql);

            // The main table gets the alias base, and joined tables get base-1 and so on, as the
            // expected strings show.
            var builder = new ExpressionStatementBuilder(objectClass.MainTableName, "TestDb", "dbo", "base", parameters, DbContext.Add);
            var sql = new StringBuilder();
            builder.BuildStatement(expression, sql);
            return System.Text.RegularExpressions.Regex.Replace((sql + " |" + builder.JoinStringBuilder).Replace("/**/", ""), @"\s+", " ").Trim();
        }
    }

    public class SchemaModelTests
    {
        private static readonly TestSchema S = TestSchema.Instance;

        [Fact]
        public void Relation_LinksBothClassesAndTheirTables()
        {
            // The lowercase owner still finds Owner, so the attribute table ignores case.
            ObjectAttribute owner = S.Ticket.AttributeTable["owner"];

            Assert.Same(S.Person, owner.RelationOtherSide);
            Assert.True(S.Person.RelatedAttributesTable.Contains(owner.ID));
            Assert.Equal("Ticket", S.Ticket.MainTableName);
            Assert.Equal("TestDb", S.Ticket.MainTableDatabaseName);
            Assert.Same(S.Incident, S.Ticket.DefinedObjectType);
        }

        /// <summary>
        /// Person has only ID and Name. IncludeKeyColumns adds ID and the raw Name next to the
        /// alias N, and All takes the schema columns and ignores the list. Of these options, only
        /// SecurityColumns keeps the security columns.
        /// </summary>
        [Theory]
        [InlineData(ColumnSelectOption.None, "Name AS N", "N", true)]
        [InlineData(ColumnSelectOption.NoneFragment, "Name AS N", "N", true)]
        [InlineData(ColumnSelectOption.IncludeKeyColumns, "Name AS N", "ID,N,Name", true)]
        [InlineData(ColumnSelectOption.All, "Name AS N", "ID,Name", true)]
        [InlineData(ColumnSelectOption.SecurityColumns, "Name AS N", "N", false)]
        public void ColumnSelectOption_ChoosesSchemaColumnsAndTheList(ColumnSelectOption option, string columns, string expected, bool securitySuppressed)
        {
            var request = new FragmentRequestBase(S.Person, option, columns);
            request.SetColumnExpressionTable();

            var names = new System.Collections.Generic.List<string>();
            foreach (BaseExpression column in request.ColumnExpressionTable) names.Add(column.DataSetColumnName);
            // Sorted ordinally so the order of the column table does not matter.
            names.Sort(StringComparer.Ordinal);
            Assert.Equal(expected, string.Join(",", names));
            Assert.Equal(securitySuppressed, request.SuppressSecurityColumns);
        }

        [Fact]
        public void Type_NamesTheColumnsThatLinkItsClasses()
        {
            // For Ticket, the class Incident is defined on, the used-in-type column name carries
            // the type name; for the common class Note it is the plain column. Only Note has a
            // TypeID column.
            Assert.Equal("UsedInTypeIncident", S.Incident.GetUsedInTypeColumnName(S.Ticket));
            Assert.Equal("UsedInType", S.Incident.GetUsedInTypeColumnName(S.Note));
            Assert.Equal("TypeID", S.Incident.GetTypeIDColumnName(S.Note));
            Assert.Null(S.Incident.GetTypeIDColumnName(S.Ticket));
            Assert.True(S.Note.UsedInTypeTable.Contains(S.Incident.ID));
            Assert.Equal(new[] { S.Ticket.ID, S.Note.ID }, S.Incident.GetClasses());
            Assert.Equal(new[] { S.Ticket.ID }, S.Incident.GetClasses(true));
            Assert.Equal(Cardinality.ZeroOrMany, S.Incident.GetCardinality(S.Note));
            // Note rows belong to Incident when TypeID equals Incident's ID; parentheses are
            // stripped before comparing.
            Assert.Equal("TypeID = '" + S.Incident.ID + "'", S.Incident.GetUsedInTypeCondition(S.Note).CalculatedQuery.Replace("(", "").Replace(")", ""));
        }

        /// <summary>
        /// A leading digit, a space or an empty name makes a name invalid, while underscores,
        /// dashes and later digits are accepted.
        /// </summary>
        [Theory]
        [InlineData("Incident_Class-2", true)]
        [InlineData("2Incident", false)]
        [InlineData("Drop Table", false)]
        [InlineData("", false)]
        public void SchemaNames_AreIdentifiers(string name, bool valid)
        {
            Assert.Equal(valid, SchemaBuilder.IsValidName(name));
        }

        [Fact]
        public void MetaInfo_IsSetReplacedAndCleared()
        {
            var group = new ObjectGroup(Guid.NewGuid(), "G", S.Manager);

            // Keys ignore case, so icon replaces Icon. A null value leaves an entry marked IsNull
            // rather than removing it.
            group.UpdateMetaInfo("Icon", "a.png");
            group.UpdateMetaInfo("icon", "b.png");
            Assert.Equal("b.png", group.MetaInfo["ICON"].Value);
            group.UpdateMetaInfo("Icon", null);
            Assert.True(group.MetaInfo["Icon"].IsNull);
        }
    }

    public class QuerySqlTests
    {
        private static readonly TestSchema S = TestSchema.Instance;

        /// <summary>
        /// Following Owner.Name adds a left join to Person as base-1. An explicit JOIN gives the
        /// same join with its condition in parentheses. String literals are written as N'...'.
        /// </summary>
        [Theory]
        [InlineData("State = 1 AND Owner.Name LIKE N'A%'", "(([base].[State] = 1) AND ([base-1].[Name] LIKE N'A%')) | [TestDb].[dbo].[Ticket] AS [base] " +
            "LEFT JOIN [TestDb].[dbo].[Person] AS [base-1] ON [base].[Owner] = [base-1].[ID]")]
        [InlineData("State IN (1, 2) OR Owner IS NULL", "([base].[State] IN (1, 2) OR [base].[Owner] IS NULL ) | [TestDb].[dbo].[Ticket] AS [base]")]
        [InlineData("JOIN([Person], L.Owner = R.ID).Name = 'x'", "([base-1].[Name] = N'x') | [TestDb].[dbo].[Ticket] AS [base] " +
            "LEFT JOIN [TestDb].[dbo].[Person] AS [base-1] ON ([base].[Owner] = [base-1].[ID])")]
        public void Where_BecomesSqlWithJoins(string where, string expected)
        {
            Assert.Equal(expected, S.Sql(S.Ticket, where));
        }

        [Fact]
        public void NotIn_KeepsTheTestedValueOutsideTheList()
        {
            string Text(string where) => new VisitorAddSchemaInfo(S.Ticket).AddSchemaInfo(new WhereExpressionParser().Parse(where)).CalculatedQuery;

            // NOT IN differs from IN only by its keyword; the tested column stays outside the
            // list.
            Assert.Equal(Text("State IN (1, 2)").Replace(" IN (", " NOT IN ("), Text("State NOT IN (1, 2)"));
        }

        [Fact]
        public void DateFormat_IsBuiltFromDateParts()
        {
            // A date CAST with a format becomes a concatenation of zero-padded DAY, MONTH and YEAR
            // parts, joined by dots.
            Assert.StartsWith("((RIGHT(N'00' + CAST(DAY([base].[Created]) AS NVARCHAR(2)), 2)+N'.'+" +
                "RIGHT(N'00' + CAST(MONTH([base].[Created]) AS NVARCHAR(2)), 2)+N'.'+RIGHT(N'0000' + CAST(YEAR([base].[Created]) AS NVARCHAR(4)), 4)) = N'01.02.2020')",
                S.Sql(S.Ticket, "CAST(Created, string, 'dd.MM.yyyy') = '01.02.2020'"));
        }

        [Fact]
        public void TOperator_JoinsTheClassesOfTheSameObject()
        {
            // T(Ticket) reaches the Ticket row of the same object by joining on the shared
            // Expression-ObjectID column.
            Assert.Equal("([base-1].[State] = 1) | [TestDb].[dbo].[Note] AS [base] LEFT JOIN [TestDb].[dbo].[Ticket] AS [base-1] " +
                "ON ([base].[Expression-ObjectID] = [base-1].[Expression-ObjectID])", S.Sql(S.Note, "T(Ticket).State = 1"));
        }

        [Fact]
        public void SubQuery_ReadsTheAliasedClass()
        {
            // The alias t becomes A-t in SQL, while base in the inner condition still refers to
            // the outer Person row.
            string sql = S.Sql(S.Person, "EXISTS(SUBQUERY(Ticket AS t, t.ID, t.Owner = base.ID))");

            Assert.StartsWith("EXISTS((SELECT [A-t].[ID] FROM [TestDb].[dbo].[Ticket] [A-t] WHERE ([A-t].[Owner] = [base].[ID]) ) )", sql);
        }

        [Fact]
        public void Parameter_IsBoundAndSentAsSqlParameter()
        {
            var asql = new AsqlParameterCollection();
            asql.Add("@name", QueryType.StringType, "Ann");
            var parameters = new SPSParameterCollection();

            // @name is written as @SelectParameter0, and one SQL parameter is added to the
            // collection passed in.
            string sql = S.Sql(S.Ticket, "Owner.Name = @name", parameters, asql);

            Assert.Contains("([base-1].[Name] = @SelectParameter0)", sql);
            Assert.Equal(1, parameters.Count);
        }

        [Theory]
        [InlineData("Missing = 1", "NoObjectAttributeResolve")]
        [InlineData("State = Owner", "BinaryOpNoConversion")]
        [InlineData("State = @unknown", "ParameterTypeUnknown")]
        public void Binding_RejectsWhatTheSchemaDoesNotHold(string where, string key)
        {
            // Binding rejects an unknown attribute, a comparison of an int with a relation, and a
            // parameter missing from the collection; each message contains its resource key.
            var error = Assert.ThrowsAny<Exception>(() => new VisitorAddSchemaInfo(S.Ticket).AddSchemaInfo(new WhereExpressionParser().Parse(where)));
            Assert.Contains(key, error.Message);
        }

        [Fact]
        public void VirtualRelationEnd_NeedsAPathUnlessTolerated()
        {
            // A bare virtual relation end binds only when IgnoreSchemaError.VirtualEnd is set.
            BaseExpression Bind(IgnoreSchemaError ignore) =>
                new VisitorAddSchemaInfo(S.Person) { IgnoreSchemaError = ignore }.AddSchemaInfo(new ColumnExpressionParser().Parse("Tickets")[0]);

            Assert.Equal(QueryType.VirtualRelationEnd, Bind(IgnoreSchemaError.VirtualEnd).AttributeType);
            Assert.ThrowsAny<Exception>(() => Bind(IgnoreSchemaError.None));
        }

        [Theory]
        [InlineData(QueryType.IntType, QueryType.DecimalType, QueryType.DecimalType)]
        [InlineData(QueryType.StringType, QueryType.TextType, QueryType.TextType)]
        [InlineData(QueryType.StringType, QueryType.GuidType, QueryType.GuidType)]
        [InlineData(QueryType.Null, QueryType.DateType, QueryType.DateType)]
        [InlineData(QueryType.Null, QueryType.Null, QueryType.Unknown)]
        [InlineData(QueryType.IntType, QueryType.StringType, QueryType.Unknown)]
        public void CastMatrix_GivesTheCommonType(QueryType left, QueryType right, QueryType expected)
        {
            // Each pair is checked both ways. Null takes the other side's type, while two Nulls,
            // or an int with a string, have no common type.
            Assert.Equal(expected, CastMatrix.CompatibilityMatrix[(int)left, (int)right]);
            Assert.Equal(expected, CastMatrix.CompatibilityMatrix[(int)right, (int)left]);
        }
    }

    public class SecurityTests
    {
        private static readonly Guid User = Guid.NewGuid();
        /// <summary>
        /// ByView uses Incident's ID, a type the schema knows.
        /// </summary>
        private static readonly Guid Open = Guid.NewGuid(), Denied = Guid.NewGuid(), ByView = TestSchema.Instance.Incident.ID;

        /// <summary>
        /// A security manager with a security schema and the read flags of one user as the rule
        /// views would give them.
        /// </summary>
        private static SecurityManager Manager()
        {
            var manager = new SecurityManager(TestSchema.Instance.Manager);
            // The security schema gets a base class id; the test that skips this step sees every
            // type unrestricted.
            manager.SecuritySchema.SecurityBaseClassId = Guid.NewGuid();
            var flags = new ReadViewCacheEntry(User);
            flags.SetFlag(Denied, SecurityManager.FlagDenied);
            flags.SetFlag(ByView, SecurityManager.FlagNoRule + 2);
            // The flags go straight into the private read cache, so nothing has to build them from
            // views.
            var cache = (ConcurrentDictionary<Guid, ReadViewCacheEntry>)typeof(SecurityManager)
                .GetField("_readCache", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(manager);
            cache[User] = flags;
            return manager;
        }

        /// <summary>
        /// Open alone is unrestricted and Denied alone is denied. Open with Denied restricts by
        /// type, and adding ByView needs the read view, which sorts the types into allowed,
        /// unrestricted and denied.
        /// </summary>
        [Theory]
        [InlineData(new[] { 0 }, SqlSecurityType.Unrestricted)]
        [InlineData(new[] { 1 }, SqlSecurityType.Deny)]
        [InlineData(new[] { 0, 1 }, SqlSecurityType.TypeRestricted)]
        [InlineData(new[] { 0, 1, 2 }, SqlSecurityType.ViewBased)]
        public void ReadSecurity_FollowsTheRulesPerType(int[] types, SqlSecurityType expected)
        {
            Guid[] all = { Open, Denied, ByView };
            ISqlReadSecurity security = Manager().GetSqlSecurity(Array.ConvertAll(types, i => all[i]), User);

            Assert.Equal(expected, security.Type);
            if (expected == SqlSecurityType.ViewBased)
            {
                Assert.Equal(new[] { ByView }, security.AllowedTypes);
                Assert.Equal(new[] { Open }, security.UnrestrictedTypes);
                Assert.Equal(new[] { Denied }, security.DeniedTypes);
                Assert.Equal(SecurityManager.ReadViewName, security.ViewName);
            }
        }

        [Fact]
        public void WithoutSecuritySchema_EverythingIsReadable()
        {
            var manager = new SecurityManager(TestSchema.Instance.Manager);

            Assert.False(manager.IsSecurityInitialized);
            // Without this setup even a type flagged Denied is readable.
            Assert.Equal(SqlSecurityType.Unrestricted, manager.GetSqlSecurity(new[] { Denied }, User).Type);
        }

        [Fact]
        public void WhereRestriction_ReadsTheViewForRestrictedTypes()
        {
            // Restricts Ticket reads to the ByView type.
            var builder = new SecurityWhereBuilder(TestSchema.Instance.Ticket, false, new[] { ByView }, null);

            string sql = builder.RestrictionStatement("base", "dbo", Manager(), User);

            // Objects of the restricted type pass through the read view; no type is open.
            Assert.StartsWith("((EXISTS(SELECT * FROM [dbo].[" + SecurityManager.ReadViewName + "] WHERE [Read]=1 AND ObjectID ", sql);
            Assert.Contains(" AND UserID='" + User + "' AND TypeID='" + ByView + "')) OR (1=0))", sql);
        }
    }

    public class HelperTests
    {
        [Fact]
        public void DataSetSurrogate_KeepsRowsAndTheirStates()
        {
            var dataSet = new DataSet("D");
            DataTable table = dataSet.Tables.Add("T");
            table.Columns.Add("ID", typeof(Guid));
            table.Columns.Add("Name", typeof(string));
            Guid id = Guid.NewGuid();
            table.Rows.Add(id, "old");
            dataSet.AcceptChanges();
            table.Rows[0]["Name"] = "new";
            table.Rows.Add(Guid.NewGuid(), "added");

            // The surrogate appends to an existing builder. The leading x checks that reading
            // starts at position 1 and that position ends exactly at the end of the text.
            var text = new StringBuilder("x");
            new DataSetSurrogate(dataSet).SerializeToString(text);
            int position = 1;
            DataSet copy = new DataSetSurrogate(text.ToString(), ref position).ConvertToDataSet();

            Assert.Equal(text.Length, position);
            DataTable copied = copy.Tables["T"];
            // Row states, and the original value of the modified row, survive the round trip.
            Assert.Equal(DataRowState.Modified, copied.Rows[0].RowState);
            Assert.Equal("old", copied.Rows[0]["Name", DataRowVersion.Original]);
            Assert.Equal(id, copied.Rows[0]["ID"]);
            Assert.Equal(DataRowState.Added, copied.Rows[1].RowState);
        }

        [Fact]
        public void SqlGuid_ReordersBytesForSqlServer()
        {
            var guid = new Guid("00112233-4455-6677-8899-aabbccddeeff");

            // The bytes of the first three groups are reversed and the last eight kept, so
            // 00112233 becomes 33221100.
            Assert.Equal(new Guid("33221100-5544-7766-9988-aabbccddeeff"), SequentialGuid.SetSortOrder(guid));
        }

        [Fact]
        public void ResourceString_FallsBackToTheKey()
        {
            // An unknown key comes back as itself; GetFormat fills placeholders as string.Format
            // does.
            Assert.Equal("NoSuchKey", Valnonex.Resources.GRM.GetString(typeof(HelperTests), "NoSuchKey"));
            Assert.Equal("a 1 b", Valnonex.Resources.GRM.GetFormat("a {0} b", 1));
        }
    }
}
