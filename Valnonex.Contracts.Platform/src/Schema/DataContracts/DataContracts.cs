using System;
using System.Runtime.Serialization;
namespace Valnonex.Contracts.Platform.Schema.DataContracts
{
    /// <summary>
    /// Indicates which data schema needs to process by ConfigurationItemRequestOptions or ConfigurationItemRequestOptions
    /// </summary>
    public enum SchemaType
    {
        /// <summary>
        /// This kind of schema aims to store the instances of the data definitions such as attributes, relations, ...etc.
        /// </summary>
        DataDefinition = 0,

        /// <summary>
        /// This kind of schema aims to store the instances of the configuration items such as database server, IIS server, SCOM server.... 
        /// </summary>
        ConfigurationItem = 1,

        /// <summary>
        /// This kind of schema is deprecated, please use DataDefinition instead.
        /// </summary>
        Pickup = 2,
    }

    /// <summary>
    /// Attribute types in database.
    /// </summary>
    public enum AttributeType
    {
        /// <summary>
        /// String/Varchar
        /// </summary>
        StringType,

        /// <summary>
        /// Guid/Uniqueidentifier
        /// </summary>
        GuidType,

        /// <summary>
        /// Int/Integer
        /// </summary>
        IntType,

        /// <summary>
        /// Date/Datetime
        /// </summary>
        DateType,

        /// <summary>
        /// Long
        /// </summary>
        LongType,

        /// <summary>
        /// Decimal/Float
        /// </summary>
        FloatType,

        /// <summary>
        /// Blob
        /// </summary>
        BlobType,

        /// <summary>
        /// Virtual relation (non-database)
        /// </summary>
        VirtualRelationEnd,

        /// <summary>
        /// Text/Varchar Max
        /// </summary>
        TextType,

        /// <summary>
        /// Bool
        /// </summary>
        BoolType,

        /// <summary>
        /// Decimal type
        /// </summary>
        DecimalType,

        /// <summary>
        /// Stands for a quoted guid literal in an expression, matching ExpressionGuidType in
        /// ColumnAttributeType and QueryAttributeType. Values here are implicit and positional, so
        /// a new member must go at the end, before Unknown, or the stored numbers of the following
        /// members will shift.
        /// </summary>
        ExpressionGuidType,

        /// <summary>
        /// bit type
        /// </summary>
        BitType,

        /// <summary>
        /// varbinary type
        /// </summary>
        VarBinaryType,

        /// <summary>
        /// Short StringType
        /// </summary>
        StringTypeShort,

        /// <summary>
        /// Currency type
        /// </summary>
        Currency,

        /// <summary>
        /// CurrencyCode type
        /// </summary>
        CurrencyCode,

        /// <summary>
        /// Fallback for types that cannot be mapped. It is pinned at 200, so it keeps its number as
        /// members are added above it. Any new members must stay below 200.
        /// </summary>
        Unknown = 200
    }

    /// <summary>
    /// Cardinality for schema relations
    /// </summary>
    public enum Cardinality
    {
        /// <summary>
        /// Only 1
        /// </summary>
        One,

        /// <summary>
        /// 1 to *
        /// </summary>
        OneOrMany,

        /// <summary>
        /// 0 to 1
        /// </summary>
        ZeroOrOne,

        /// <summary>
        /// 0 to *
        /// </summary>
        ZeroOrMany,

        /// <summary>
        /// Marks a cardinality that has not been set. It is pinned at 99, well above the four
        /// defined values, so adding new cardinalities will not collide with it. Note that the
        /// default value of this enum is One (0), not NotDefined.
        /// </summary>
        NotDefined = 99
    }

    /// <summary>
    /// Attribute types for query results
    /// </summary>
    public enum ColumnAttributeType
    {
        /// <summary>
        /// enumeration value not set
        /// </summary>
        Unknown,

        /// <summary>
        /// normal schema attribute of type String/Varchar. used to flag that the column references a direct scheme level table column
        /// </summary>
        StringType,

        /// <summary>
        /// normal schema attribute of type Guid/Uniqueidentifier. used to flag that the column references a direct scheme level table column
        /// </summary>
        GuidType,

        /// <summary>
        /// normal schema attribute of type Int/Integer. used to flag that the column references a direct scheme level table column
        /// </summary>
        IntType,

        /// <summary>
        /// normal schema attribute of type Date/Datetime. used to flag that the column references a direct scheme level table column
        /// </summary>
        DateType,

        /// <summary>
        /// normal schema attribute of type Long. used to flag that the column references a direct scheme level table column
        /// </summary>
        LongType,

        /// <summary>
        /// normal schema attribute of type Decimal/Float. used to flag that the column references a direct scheme level table column
        /// </summary>
        FloatType,

        /// <summary>
        /// normal schema attribute of type Blob. used to flag that the column references a direct scheme level table column
        /// </summary>
        BlobType,

        /// <summary>
        /// virtual schema attribute pointing "out" of a class (non native column). used to flag that the column references a direct scheme level table column
        /// </summary>
        VirtualRelationEnd,

        /// <summary>
        /// normal schema attribute of type Text/Varchar Max. used to flag that the column references a direct scheme level table column
        /// </summary>
        TextType,

        /// <summary>
        /// normal schema attribute of type Bool. used to flag that the column references a direct scheme level table column
        /// </summary>
        BoolType,

        /// <summary>
        /// normal schema attribute of type Decimal. used to flag that the column references a direct scheme level table column
        /// </summary>
        DecimalType,

        /// <summary>
        /// could be any result, that cannot be mapped to a column. In this case the name refers to the value of the underlying database server.
        /// e.g. select count(*) is resolved as eExpression and SQL Server will return the Caption "", since there is no build in localization.
        /// </summary>
        Expression,

        /// <summary>
        /// boolean result. used to store expressions as e.g. "column1 = 5".
        /// </summary>
        BoolExpression,

        /// <summary>
        /// "null" value in a query
        /// </summary>
        Null,

        /// <summary>
        /// "*" representation in a query. used in column "query.link.*", where "query.link" points to a class or query
        /// </summary>
        Asterisk,

        /// <summary>
        /// 'guid' representation in a query. e.g.  "'df4f4c1a-6e47-4c4d-9bc0-000000000001'"
        /// </summary>
        ExpressionGuidType,

        /// <summary>
        /// normal schema attribute which is of the schema type bit. The name attribute refers to the schema name (MBit_..). used to flag that the column references a direct scheme level table column.
        /// use this over the schema type "IntType" whenver the diplay representation is boolean
        /// </summary>
        BitType,

        /// <summary>
        /// normal schema attribute which is of the schema type blob The name attribute refers to the schema name. used to flag that the column references a direct scheme level table column.
        /// </summary>
        VarBinaryType
    }

    /// <summary>
    /// Attribute types for queries (external entry point)
    /// </summary>
    public enum QueryAttributeType
    {
        /// <summary>
        /// enumeration value not set
        /// </summary>
        Unknown,

        /// <summary>
        /// normal schema attribute of type String/Varchar.
        /// </summary>
        StringType,

        /// <summary>
        /// normal schema attribute of type Guid/Uniqueidentifier
        /// </summary>
        GuidType,

        /// <summary>
        /// normal schema attribute of type Int/Integer
        /// </summary>
        IntType,

        /// <summary>
        /// normal schema attribute of type Date/Datetime
        /// </summary>
        DateType,

        /// <summary>
        /// normal schema attribute of type Long
        /// </summary>
        LongType,

        /// <summary>
        /// normal schema attribute of type Decimal/Float
        /// </summary>
        FloatType,

        /// <summary>
        /// normal schema attribute of type Blob
        /// </summary>
        BlobType,

        /// <summary>
        /// virtual schema attribute pointing "out" of a class (non native column)
        /// </summary>
        VirtualRelationEnd,

        /// <summary>
        /// normal schema attribute of type Text/Varchar Max
        /// </summary>
        TextType,

        /// <summary>
        /// normal schema attribute of type Bool
        /// </summary>
        BoolType,

        /// <summary>
        /// normal schema attribute of type Decimal
        /// </summary>
        DecimalType,

        /// <summary>
        /// could be any result, that cannot be mapped to a column. In this case the name refers to the value of the underlying database server.
        /// e.g. select count(*) is resolved as eExpression and SQL Server will return the Caption "", since there is no build in localization.
        /// </summary>
        Expression,

        /// <summary>
        /// boolean result. used to store expressions as e.g. "column1 = 5".
        /// </summary>
        BoolExpression,

        /// <summary>
        /// "null" value in a query
        /// </summary>
        Null,

        /// <summary>
        /// "*" representation in a query. used in column "query.link.*", where "query.link" points to a class or query
        /// </summary>
        Asterisk,

        /// <summary>
        /// 'guid' representation in a query. e.g.  "'df4f4c1a-6e47-4c4d-9bc0-000000000001'"
        /// </summary>
        ExpressionGuidType,

        /// <summary>
        /// normal schema attribute which is of the schema type bit.
        /// </summary>
        BitType,

        /// <summary>
        /// normal schema attribute which is of the schema type blob.
        /// </summary>
        VarBinaryType,

        /// <summary>
        /// normal schema attribute of type Currency
        /// </summary>
        CurrencyType
    }

    /// <summary>
    /// Represents configuration item request options.
    /// </summary>
    [DataContract(Namespace = "http://valnonex.com/Services/DataServices/v1")]
    [Flags]
    public enum ConfigurationItemRequestOptions
    {
        /// <summary>
        /// None option.
        /// </summary>
        [EnumMember]
        None = 0,

        /// <summary>
        /// Indicate if the object state is requested.
        /// </summary>
        [EnumMember]
        WithObjectState = 1,
    }

    /// <summary>
    /// Represents data definition request options.
    /// </summary>
    [DataContract(Namespace = "http://valnonex.com/Services/DataServices/v1")]
    [Flags]
    public enum DataDefinitionRequestOptions
    {
        /// <summary>
        /// None option.
        /// </summary>
        [EnumMember]
        None = 0,

        /// <summary>
        /// Indicate if the object state is requested.
        /// </summary>
        [EnumMember]
        WithObjectState = 1,

        /// <summary>
        /// Indicate if the multi fragment attributes are requested.
        /// </summary>
        [EnumMember]
        MultiFragments = 2,
    }

    /// <summary>
    /// Represents the type of the schema class.
    /// </summary>
    public enum ObjectClassType
    {
        /// <summary>
        /// A class of the underlayying schema
        /// This class is generated in the basic system and stored in the dlldirectory.
        /// </summary>
        BasicSchemaClass = 0,

        /// <summary>
        /// A class of the CustomType (dialog based)
        /// </summary>
        CustomTypeClass = 1,

        /// <summary>
        /// A class that refers to a static relation (R_..)
        /// </summary>
        BasicSchemaRelationHelperClass = 2,

        /// <summary>
        /// A custom class. .NET class generator code will be emitted
        /// </summary>
        CustomClass = 3,

        /// <summary>
        /// A class of the underlying schema. This class is generated in the basic system and stored in the dlldirectory.
        /// It refers only to a subset and to derived classes should not be inherited.
        /// </summary>
        PickupValueClass = 4,

        /// <summary>
        /// This type is a pure schema type which has no .NET runtime representation. This class has no corresponing data table
        /// </summary>
        BasicSchemaTypeClass = 5,

        /// <summary>
        /// A result of a query
        /// </summary>
        QueryResultClass = 6,

        /// <summary>
        /// A class that referres to the list of languages. This type contains all languages in a static Data.Language.Instance
        /// </summary>
        LanguageClass = 7,

        /// <summary>
        /// A class used internally to stage import / export data
        /// </summary>
        StagingClass = 8,

        /// <summary>
        /// A class coming from a CCI source
        /// </summary>
        CustomCommonClass = 9,

        /// <summary>
        /// A class that is a view based bridge to another class
        /// </summary>
        ViewBasedClass = 10,

        /// <summary>
        /// A class that is coming from a structured file and is used to analyze the structure without actually matching an underlying table.
        /// </summary>
        StructureClass = 11
    }
}
