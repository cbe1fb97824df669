namespace Valnonex.Services.Description.Contracts
{
    using Newtonsoft.Json.Linq;

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    /// <summary>
    /// AllowMultiple is false, so at most one display name applies per class, property or field.
    /// Type selects how Name and ServiceName are interpreted, and it defaults to FromField (0) when
    /// not set.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]

    public class DisplayNameAttribute : Attribute
    {
        public string Name { get; set; }

        public string ServiceName { get; set; }

        /// <summary>
        /// When this is left unset, the default value of the enum is FromField, because FromField
        /// is explicitly 0.
        /// </summary>
        public DisplayNameTypes Type { get; set; }
    }

    /// <summary>
    /// The position is required by the only constructor, so the attribute cannot be applied without
    /// an order value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public class OrderAttribute : Attribute
    {
        public OrderAttribute(int position)
        {
            Position = position;
        }

        public int Position { get; set; }
    }

    /// <summary>
    /// Attribute to mark a property used as an identifier for the element
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class IdentifierAttribute : Attribute
    {
        public IdentifierAttribute() : base()
        { }
    }

    /// <summary>
    /// API Explorer Guesser requirement
    /// </summary>
    public class OperationTypeAttribute : System.Attribute
    {
        public OperationType OperationType { get; private set; }
        public string ExtraParameters { get; set; }

        /// <summary>
        /// OperationType has a private setter, so it can be set only through this constructor and
        /// stays fixed after construction. Because OperationType is a Flags enum, several operation
        /// kinds can be combined in one value.
        /// </summary>
        public OperationTypeAttribute(OperationType operationType)
        {
            OperationType = operationType;
        }
    }

    /// <summary>
    /// Attribute to mark a type as service.
    /// It shouldn't be used when the object is already declared as service in the Framework.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter, AllowMultiple = false)]
    public class ServiceAttribute : Attribute
    {
        public ServiceAttribute(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public string Filter { get; set; }
    }

    /// <summary>
    /// Attribute to declare that the type of the property should be determined by the type of other property that should 
    /// be referenced by the target attribute path
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter, AllowMultiple = false)]
    public class TargetAttributePathAttribute : System.Attribute
    {
        /// <summary>
        /// With params, applying the attribute with no arguments gives an empty array, not null.
        /// Paths stays settable, so later code may still set it to null.
        /// </summary>
        public TargetAttributePathAttribute(params string[] paths)
        {
            Paths = paths;
        }

        public string[] Paths { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class TypeNameAttribute : Attribute
    {
        public string TypeName { get; set; }

        public bool Dynamic { get; set; }

        /// <summary>
        /// Dynamic is optional and defaults to false, so [TypeName("x")] and [TypeName("x", false)]
        /// are equivalent.
        /// </summary>
        public TypeNameAttribute(string typeName, bool dynamic = false)
        {
            TypeName = typeName;
            Dynamic = dynamic;
        }
    }

    /// <summary>
    /// Provide information to apply an documentation templare for collection properties
    /// </summary>
    public class ReturnMemberInfo : MemberInfo
    {
        /// <summary>
        /// Path to the collection. NULL for the case if the returned result is a collection
        /// and you don't need to provide documentation description for the item itself.
        /// Empty string for the reruned result
        /// </summary>
        public string PathToData { get; set; }

        /// <summary>
        /// Path to the count of elements
        /// </summary>
        public string PathToCount { get; set; }

        /// <summary>
        /// How to determine the count of elements
        /// </summary>
        public ReturnCountType ReturnCountType { get; set; }
    }

    /// <summary>
    /// Information Class to describe a operation in a service
    /// </summary>
    public class ApiDescriptionInfo
    {
        /// <summary>
        /// Name of the method
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Name of the Service
        /// </summary>
        public string ControllerName { get; set; }

        /// <summary>
        /// URl for the service. It could be null for ODataActions.
        /// </summary>
        public string ActionName { get; set; }

        /// <summary>
        /// Description of the operation
        /// </summary>
        public OperationDescriptor Description { get; set; }
    }

    /// <summary>
    /// Description of an Action in a service. Should represent the answer
    /// for the controller <see cref="ServicesDescriptionController"/>
    /// </summary>
    public class ApiDescriptionWrapper
    {
        /// <summary>
        /// Collection of method parameters. Used when the type has not been
        /// defined.
        /// </summary>
        public IEnumerable<ApiParameterReflectionInfo> Parameters { get; set; }

        public MethodInfo ActionMethodInfo { get; set; }

        /// <summary>
        /// Service documentation declared by the Request header.
        /// If you send a GET method, only one request is enough to check the type of the operation
        /// </summary>
        public string ResponseDocumentation { get; set; }

        /// <summary>
        /// Returns the Action description entitled in the XML documentation
        /// </summary>
        public string ActionDocumentation { get; set; }

        /// <summary>
        /// The HTTP URl to access this operation
        /// </summary>
        public string RelativePath { get; set; }

        // The resource route template for this API
        public string RouteTemplate { get; set; }

        // The HTTP method to call the service
        public string HttpMethod { get; set; }

        public string ActionName { get; set; }
    }

    /// <summary>
    /// Implementation of a wrapper interface for methods and properties description,
    /// to allow to use the type description mechanism with 
    /// </summary>
    /// <remarks>Created to some day in future to use the too with the internal architecture</remarks>
    public sealed class ApiParameterReflectionInfo : ReflectionInfoWrapper
    {
        private readonly IEnumerable<Attribute> _attributes;

        public ApiParameterReflectionInfo(
            string parameterName,
            Type parameterType,
            IEnumerable<Attribute> attributes,
            string documentation,
            ApiParameterSource source)
        {
            Name = parameterName;
            Type = parameterType;
            // The attribute sequence is kept as given, not copied. A lazily evaluated or
            // later-mutated sequence is enumerated again on each GetCustomAttributes call.
            _attributes = attributes;
            Documentation = documentation;
            Source = source;
        }

        /// <summary>
        /// This builds a parameter that has only documentation: Name, Type and the attribute list
        /// are left null and Source is fixed to FromUri. Callers must not rely on Name, Type or
        /// GetCustomAttributes for such instances.
        /// </summary>
        public ApiParameterReflectionInfo(string documentation)
        {
            Documentation = documentation;
            Source = ApiParameterSource.FromUri;
        }

        /// <summary>
        /// There is no underlying reflection member for an API parameter, so consumers of
        /// ReflectionInfoWrapper must handle a null MemberInfo here.
        /// </summary>
        public override System.Reflection.MemberInfo MemberInfo => null;

        public string Documentation { get; }

        public ApiParameterSource Source { get; }

        public override string Name { get; }

        public override Type Type { get; }

        /// <summary>
        /// This throws ArgumentNullException when the instance was built with the
        /// documentation-only constructor, because _attributes stays null there. The inherit flag
        /// is ignored because there is no reflected member to walk.
        /// </summary>
        public override object[] GetCustomAttributes(bool inherit) => _attributes.Cast<object>().ToArray();
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter, AllowMultiple = false)]
    public class RequiredAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public class ServiceReturnTypeAttribute : System.Attribute
    {
        public Type Type { get; set; }

        /// <summary>
        /// Path to the collection. NULL for the case if the returned result is a collection
        /// and you don't need to provide documentation description for the item itself.
        /// Empty string for the reruned result
        /// </summary>
        public string PathToData { get; set; }

        /// <summary>
        /// Path to the count of elements
        /// </summary>
        public string PathToCount { get; set; }

        /// <summary>
        /// How to determine the count of elements
        /// </summary>
        public ReturnCountType ReturnCountType { get; set; }

        /// <summary>
        /// The parameterless form leaves Type and both paths null and ReturnCountType as
        /// NotProvided (0), so it declares nothing until its properties are set by name.
        /// </summary>
        public ServiceReturnTypeAttribute()
        {
        }

        public ServiceReturnTypeAttribute(Type type)
        {
            Type = type;
        }

        /// <summary>
        /// This form leaves Type null and describes only where the data and count are found. The
        /// constructor takes its arguments in the order data, count, kind, while the body assigns
        /// them in a different order; the order of assignment has no effect because the setters are
        /// independent.
        /// </summary>
        public ServiceReturnTypeAttribute(string pathToData, string pathToCount, ReturnCountType returnCountType)
        {
            PathToCount = pathToCount;
            ReturnCountType = returnCountType;
            PathToData = pathToData;
        }

        public ServiceReturnTypeAttribute(Type type, string pathToData, string pathToCount, ReturnCountType returnCountType)
        {
            Type = type;
            PathToCount = pathToCount;
            ReturnCountType = returnCountType;
            PathToData = pathToData;
        }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public class StringValidationAttribute : System.Attribute
    {
        /// <summary>
        /// This sets Kind to Unknown explicitly, which is also the enum default of 0. MinLength and
        /// MaxLength stay at 0 unless they are set by name, so 0 cannot be told apart from "not
        /// specified".
        /// </summary>
        public StringValidationAttribute()
        {
            Kind = StringKind.Unknown;
        }

        public StringKind Kind { get; set; }

        /// <summary>
        /// Minimal allowed number of characters in a string
        /// </summary>
        public int MinLength { get; set; }

        /// <summary>
        /// Maximum numbers of characters in the string
        /// </summary>
        public int MaxLength { get; set; }

        /// <summary>
        /// Regex pattern to control the input. Used only in cases when the kind is not <see cref="StringKind"/>.Unknown.
        /// </summary>
        public string Pattern { get; set; }
    }

    /// <summary>
    /// Operation contract info
    /// </summary>
    public class ContractInfo
    {
        /// <summary>
        /// UsedTypes starts as an empty dictionary, so callers can add entries without checking for
        /// null. The property is still settable, and assigning null would undo that guarantee.
        /// </summary>
        public ContractInfo()
        {
            UsedTypes = new Dictionary<string, JToken>();
        }

        /// <summary>
        /// Dictionary of used types in the contract
        /// </summary>
        public Dictionary<string, JToken> UsedTypes { get; set; }

        /// <summary>
        /// Contract description
        /// </summary>
        public JToken ContractDescriptor { get; set; }
    }

    /// <summary>
    /// Provide extra information to the db field that represent
    /// business object metadata
    /// </summary>
    public class DbMemberInfo : MemberInfo
    {
        public bool Required { get; set; }

        public bool Obsolete { get; set; }

        public int MaxLength { get; set; }

        public string ResourceKey { get; set; }
    }

    /// <summary>
    /// Base class with common members description things
    /// </summary>
    public class MemberInfo
    {
        public string Documentation { get; set; }

        public string Title { get; set; }

        public string[] Paths { get; set; }

        /// <summary>
        /// The type is held as a JToken rather than a System.Type, so it can carry a JSON type
        /// description built by ITypeDescriptor.DescribeType.
        /// </summary>
        public JToken Type { get; set; }
    }

    /// <summary>
    /// Description of an operation supported in a service
    /// </summary>
    public class OperationDescriptor
    {
        /// <summary>
        /// Id of the operation
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Declare the body of the operation
        /// </summary>
        public ContractInfo RequestContract { get; set; }

        /// <summary>
        /// Declare the response of the operation
        /// </summary>
        public ContractInfo ResponseContract { get; set; }

        /// <summary>
        /// Relative path used by the operation.
        /// </summary>
        public string RelativePath { get; set; }

        /// <summary>
        /// Represent the operation supported by the API
        /// equivalents to the HTTP method.
        /// </summary>
        public OperationType SupportedOperation { get; set; }

        /// <summary>
        /// Represents the route where the service has to be accessed
        /// </summary>
        public string RouteTemplate { get; set; }

        /// <summary>
        /// Action to be invoked in the controller
        /// </summary>
        public string ActionName { get; set; }

        /// <summary>
        /// Service to be invoked
        /// </summary>
        public string ServiceName { get; set; }

        /// <summary>
        /// Prefix to be added in the route template
        /// </summary>
        public string ServiceRoutePrefix { get; set; }

        /// <summary>
        /// HTTP method to be used when the console client communicates with a service
        /// </summary>
        public string HttpMethod { get; set; }

        /// <summary>
        /// Flag to represent if the service can be accessed publicly, without a principal
        /// </summary>
        public bool IsPublic { get; set; }

        /// <summary>
        /// Decode the Http method to integer
        /// </summary>
        /// <returns>Http method as integer</returns>
        public int GetHttpMethodCode()
        {
            // Unrecognised, null or lowercase values (including "GET", "PATCH" or "get") all fall
            // through to 1, so the code is lossy: "PATCH" maps to 1 and comes back from
            // SetHttpMethodCode as "GET". The match is ordinal and case-sensitive, so only the
            // exact upper-case names map to 2, 3 or 4.
            switch (HttpMethod)
            {
                case "POST":
                    return 2;
                case "PUT":
                    return 3;
                case "DELETE":
                    return 4;
                default:
                    return 1;
            }
        }

        /// <summary>
        /// Set a property HTTP Method based on the integer previously set.
        /// </summary>
        /// <param name="code">Integer representing the http method</param>
        public void SetHttpMethodCode(int code)
        {
            // This is the inverse of GetHttpMethodCode for codes 1 to 4. Any other integer,
            // including 0 and negatives, becomes "GET" rather than failing. For example,
            // SetHttpMethodCode(7) sets "GET", and GetHttpMethodCode then returns 1, not 7.
            switch (code)
            {
                case 2:
                    HttpMethod = "POST";
                    break;
                case 3:
                    HttpMethod = "PUT";
                    break;
                case 4:
                    HttpMethod = "DELETE";
                    break;
                default:
                    HttpMethod = "GET";
                    break;
            }
        }

        /// <summary>
        /// Documentation entitled in the xml docs in the operation method name.
        /// </summary>
        public string Documentation { get; set; }
    }

    /// <summary>
    /// Information to aggregate to parameters of an action
    /// </summary>
    public class ParameterInfo : MemberInfo
    {
        /// <summary>
        /// From where the parameter is sent
        /// </summary>
        public ApiParameterSource Source { get; set; }

        /// <summary>
        /// Property used as reference for the parameter type,
        /// used when the type is declared as an <see cref="ServiceReturnTypeAttribute"/>
        /// </summary>
        public string ReferenceTo { get; set; }

        /// <summary>
        /// These are nullable, unlike DbMemberInfo.Required and DbMemberInfo.Obsolete, so null can
        /// mean "not stated", distinct from false.
        /// </summary>
        public bool? Required { get; set; }

        public bool? Obsolete { get; set; }
    }

    public sealed class PropertyReflectionInfo : ReflectionInfoWrapper
    {
        private readonly PropertyInfo _propertyInfo;

        /// <summary>
        /// A null propertyInfo is not rejected here. Name, Type and GetCustomAttributes would then
        /// throw NullReferenceException on first use.
        /// </summary>
        public PropertyReflectionInfo(PropertyInfo propertyInfo)
        {
            _propertyInfo = propertyInfo;
        }

        /// <summary>
        /// Unlike ApiParameterReflectionInfo, this always exposes the wrapped PropertyInfo, so
        /// MemberInfo is null only if the instance was constructed with null.
        /// </summary>
        public override System.Reflection.MemberInfo MemberInfo => _propertyInfo;

        public override string Name => _propertyInfo.Name;

        public override Type Type => _propertyInfo.PropertyType;

        public override object[] GetCustomAttributes(bool inherit) => _propertyInfo.GetCustomAttributes(inherit);
    }

    /// <summary>
    /// This extends the db field metadata with the target of a reference and an optional filter for
    /// the referenced values.
    /// </summary>
    public class ReferenceMemberInfo : DbMemberInfo
    {
        public string ReferenceTo { get; set; }
        public string ReferenceFilter { get; set; }
    }

    /// <summary>
    /// This is a common view over reflected properties and synthetic API parameters, so one
    /// describing routine can read a name, a type and attributes from either source. MemberInfo may
    /// be null for implementations that have no reflected member.
    /// </summary>
    public abstract class ReflectionInfoWrapper
    {
        public abstract System.Reflection.MemberInfo MemberInfo { get; }

        public abstract string Name { get; }

        public abstract Type Type { get; }
        public abstract object[] GetCustomAttributes(bool inherit);
    }

    public class ServiceInfo
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public IEnumerable<OperationDescriptor> Operations { get; set; }

        /// <summary>
        /// This is recomputed on every read by OR-ing the flags of all operations. For example, a
        /// GetObject (1) operation plus an Insert (16) operation gives 17. With an empty collection
        /// the result is None. A null Operations throws NullReferenceException, because the loop
        /// does not check for null.
        /// </summary>
        public OperationType SupportedOperationTypes
        {
            get
            {
                // The accumulation starts from None (0), so it is the identity for bitwise OR and
                // a service with no operations reports None.
                var types = OperationType.None;

                foreach (var operation in Operations)
                {
                    types |= operation.SupportedOperation;
                }

                return types;
            }
        }

        public string Prefix { get; set; }

        public string Documentation { get; set; }

        public string ImplementationType { get; set; }

        public string ImplementationAssembly { get; set; }
    }
}

namespace Valnonex.Services.Description.Contracts.Operation
{
    /// <summary>
    /// These are plain, settable shapes with no behaviour, so every array and string may be null
    /// when received.
    /// </summary>
    public class OperationDescriptionProxy
    {
        public OperationTypeDescriptionProxy[] Types { get; set; }
        
        public OperationParameterDescriptionProxy[] Parameters { get; set; }

        public string Return { get; set; }

        public string ReturnDescription { get; set; }
    }

    public class OperationParameterDescriptionProxy
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public string Type { get; set; }

        public string Title { get; set; }

        public string Value { get; set; }
    }

    /// <summary>
    /// This reuses the parameter fields (name, type, title and value) for a type entry. Properties
    /// lists its members, and IsEnum marks enum types.
    /// </summary>
    public class OperationTypeDescriptionProxy : OperationParameterDescriptionProxy
    {
        public OperationParameterDescriptionProxy[] Properties { get; set; }

        public bool IsEnum { get; set; }
    }
}

namespace Valnonex.Services.Description.Contracts.Attributes
{
    using System;

    /// <summary>
    /// Attribute that should be used for all exposed api services with our api explorer to be enable via web
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public class PublicApiAttribute : Attribute
    {
        public PublicApiAttribute() : base()
        {
        }
    }
}

namespace Valnonex.Services.Description.Contracts
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// From where a parameter of an action is sent
    /// </summary>
    public enum ApiParameterSource
    {
        /// <summary>
        /// These values are explicit, so the integer form stays stable. FromUri is 0, which makes
        /// it the default for an uninitialised ApiParameterSource.
        /// </summary>
        FromUri = 0,

        FromBody = 1,

        Unknown = 2,
    }

    /// <summary>
    /// Enumerator that determines the type of a possible value based on the BusinessLogic column type
    /// </summary>
    public enum ColumnType
    {
        /// <summary>
        /// Basic string type
        /// </summary>
        StringType = 0,

        /// <summary>
        /// Standart GUID type
        /// </summary>
        GuidType = 1,

        /// <summary>
        /// Common Int type
        /// </summary>
        IntType = 2,

        /// <summary>
        /// DateTime type. No specific format
        /// </summary>
        DateType = 3,

        /// <summary>
        /// Large Integers
        /// </summary>
        LongType = 4,

        /// <summary>
        /// Floats type numbers
        /// </summary>
        FloatType = 5,

        /// <summary>
        /// Binary large object column type
        /// </summary>
        BlobType = 6,

        /// <summary>
        /// A relation reverse end type
        /// </summary>
        VirtualRelationEnd = 7,

        /// <summary>
        /// Text column type with the possibility to hold large string
        /// </summary>
        TextType = 8,

        /// <summary>
        /// Boolean type
        /// </summary>
        BoolType = 9,

        /// <summary>
        /// Decimal type with a large field - 24 digits before and 6 after the comma\dot
        /// </summary>
        DecimalType = 10,

        /// <summary>
        /// A column that contains a security expression
        /// </summary>
        ExpressionGuidType = 11,

        /// <summary>
        /// BitType column
        /// </summary>
        BitType = 12,

        /// <summary>
        /// VarBinary column. IMPORTANT: Only valid for MSSQL Server
        /// </summary>
        VarBinaryType = 13,

        /// <summary>
        /// Smaller Text Type.
        /// IMPORTANT:Normally the datatype will be replaced by a <see cref="StringType"/>
        /// </summary>
        StringTypeShort = 14,

        /// <summary>
        /// Type for Currency Column - Decimal type with 12 digits after the separator
        /// </summary>
        Currency = 15,

        /// <summary>
        /// Type for CurrencyCode Column
        /// </summary>
        CurrencyCode = 16,

        /// <summary>
        /// EnumType, is a custom type based on the StringType
        /// </summary>
        EnumType = 17,

        /// <summary>
        /// Unknown column type
        /// </summary>
        Unknown = 200,
    }

    /// <summary>
    /// Only FromField has an explicit value, 0. The following members take 1, 2 and 3 in
    /// declaration order, so inserting or reordering members changes any stored or serialized
    /// integer values.
    /// </summary>
    public enum DisplayNameTypes
    {
        FromField = 0,
        Static,
        FromExternalService,
        FromLocalizationService,
    }

    /// <summary>
    /// Options for describing the contracts
    /// </summary>
    public interface IDescribeOptions
    {
        /// <summary>
        /// Information that will be pushed into the descriptor
        /// </summary>
        ContractInfo ContractInfo { get; }

        /// <summary>
        /// Short for Process External Attributes "PEA" - Process extra information from the reflection process
        /// that could be attribute based.
        /// </summary>
        void ProcessExternalAttributes(Attribute attribute, IMemberDescriptor memberDescriptor);
    }

    /// <summary>
    /// Basic descriptor member implementation
    /// </summary>
    public interface IMemberDescriptor
    {
        /// <summary>
        /// Type descriptor interface
        /// </summary>
        ITypeDescriptor TypeDescriptor { get; set; }

        /// <summary>
        /// Represents the paths to the object - where could be a JSON or property path for reflection
        /// </summary>
        JToken DescribeMember(IDescribeOptions options);

        /// <summary>
        /// Initial reference to the title
        /// </summary>
        string Title { get; set; }

        /// <summary>
        /// Attribute Documentation. Could be used or not
        /// </summary>
        string Documentation { get; set; }

        /// <summary>
        /// Variable name
        /// </summary>
        string Name { get; set; }
    }

    public interface ITypeDescriptor
    {
        /// <summary>
        /// Documentations that should append the descriptor type
        /// </summary>
        string Documentation { get; set; }

        /// <summary>
        /// Return the type declared by the member or property in the object
        /// </summary>
        string Type { get; }

        /// <summary>
        /// Set the type of the contract from a POCO object
        /// </summary>
        Type ContractType { get; }

        /// <summary>
        /// Traverse object or a reflection type to describe it
        /// </summary>
        /// <param name="options">The describe options</param>
        /// <returns>The description</returns>
        JToken DescribeType(IDescribeOptions options);
    }

    /// <summary>
    /// Main interface to expose services definition to the Apps.Console program and
    /// MSS up communication
    /// </summary>
    public interface IWebApiExplorer
    {
        /// <summary>
        /// Returns all services declared with our occurstomized API explorer in the Asp.Net framework
        /// </summary>
        /// <param name="controllerName">Filter the result for a controller</param>
        /// <param name="relativePath">Filter the result per Location access</param>
        /// <param name="implementationType">Filter the result per Implementation type</param>
        /// <returns>Return operations grouped by Controller type</returns>
        IEnumerable<ServiceInfo> GetServicesInfo(string controllerName = null, string relativePath = null, string implementationType = null);

        /// <summary>
        /// Returns a operation description based on a service and operation
        /// </summary>
        /// <param name="implementation">Implementation type</param>
        /// <param name="serviceName">Service name</param>
        /// <param name="operationName">Operation name</param>
        /// <param name="routeTemplate">Route Template to be checked</param>
        /// <param name="httpMethod">HTTP Method that should be checked</param>
        /// <returns>A description of all parameters and return of a service</returns>
        ApiDescriptionWrapper GetServiceOperation(string implementation, string serviceName, string operationName, string routeTemplate, string httpMethod);

        /// <summary>
        /// Returns a service description for an description object provided by a description api explorer
        /// </summary>
        /// <param name="apiDescription">Description object from the Api Explorer provided by the controller</param>
        /// <returns>Description of the service</returns>
        OperationDescriptor GetServiceOperation(ApiDescriptionWrapper apiDescription);

        /// <summary>
        /// Event for processing individual attributes in order to make description of contract and domain types easier
        /// and to avoid to have our internal attributes in Valnonex.Services.Description.Contracts namespace
        /// </summary>
        Action<Attribute, IMemberDescriptor> ProcessExternalAttributes { get; set; }
    }

    /// <summary>
    /// Facility to decoupling the contract security from the service contract
    /// </summary>
    /// <remarks>This interface has no implementation. You need to create this to apply into the ApiExplorer the security policy</remarks>
    public interface IWebServiceRepositorySecurity
    {
        /// <summary>
        /// Determinate based in a security class if the user has permission to access a method or property
        /// </summary>
        bool IsMethodAllowed(MethodInfo operation, string method, IEnumerable<KeyValuePair<string, IEnumerable<string>>> headers = null);

        /// <summary>
        /// Return the description of a operation if it is declared with the <see cref="Attributes.PublicApiAttribute"/> only
        /// if the operation is not declared as public, it returns null
        /// </summary>
        /// <param name="operation">Reflection of the operation in the service</param>
        /// <returns>Description of the operation</returns>
        OperationDescriptor GetPublishedWebApiOperation(MethodInfo operation);
    }

    /// <summary>
    /// Operation supported by a service
    /// </summary>
    [Flags]
    public enum OperationType
    {
        /// <summary>
        /// Empty service - doesn't support any operation
        /// </summary>
        None = 0,

        /// <summary>
        /// Supported GET operation expecting a single object as return
        /// </summary>
        GetObject = 1,

        /// <summary>
        /// Supported GET operation expecting a collection as a return
        /// </summary>
        GetList = 2,

        /// <summary>
        /// Supported GET operation expecting a OData Supported list
        /// </summary>
        ODataList = 4,

        /// <summary>
        /// Supported POST/PUT operation that expects a return
        /// </summary>
        Update = 8,

        /// <summary>
        /// Supported POST/ PUT operation that creates a object
        /// </summary>
        Insert = 16,

        /// <summary>
        /// Supported DELETE operation to delete a object in the data base
        /// </summary>
        Delete = 32,
    }

    /// <summary>
    /// Represents how to determine the service count
    /// </summary>
    public enum ReturnCountType
    {
        /// <summary>
        /// Count is not provided or there is no support for it.
        /// </summary>
        NotProvided = 0,

        /// <summary>
        /// The count is fetched from the object returned by the service. The replacement only applies
        /// to OData queries.
        /// </summary>
        FromObject = 1,

        /// <summary>
        /// The count is returned in the response headers
        /// </summary>
        FromHeader = 2,

        /// <summary>
        /// Count must be fetched from the service. Only applicable for OData services
        /// </summary>
        FromService = 3,
    }

    /// <summary>
    /// Kind of string that be used in our UI system in order to provide validation patterns
    /// </summary>
    public enum StringKind
    {
        /// <summary>
        /// Basic String
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Simple Text
        /// </summary>
        String = 1,

        /// <summary>
        /// Multi line text
        /// </summary>
        Text = 2,

        /// <summary>
        /// String that represents a HTML content
        /// </summary>
        Html = 3,

        /// <summary>
        /// String that represents an email
        /// </summary>
        Email = 4,

        /// <summary>
        /// String that represents an phone number
        /// </summary>
        Phone = 5,

        /// <summary>
        /// String that represents an URL
        /// </summary>
        Url = 6,

        /// <summary>
        /// String that represents an IP
        /// </summary>
        Ip = 7,
    }
}
