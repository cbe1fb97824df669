/*
 * Gathers the fixed Guid ids and string names that the security code uses to recognise roles,
 * schema classes, attributes, relations and rule kinds. Many items come as a name string paired
 * with a Guid id. The two nested structs group the constants for attribute rule classes and type
 * rules; they have only static and const members, so an instance of either carries no data.
 * SecurityHelper matches the role ids against the current principal's role strings through
 * RoleArray.ContainsRole, which parses each string as a Guid.
 */
using System;

namespace talnerex.SPS.DataLayer.Security
{
	/// <summary>
	/// Specifies the conststants for the Security infrastructure
	/// </summary>
	public class SecurityConstants
	{
		#region Fields (36) 

		/// <summary>
		/// Specifies all authenticated users
		/// Role id value dor the group Everyone
		/// </summary>
		public static readonly Guid RoleTypeIdEveryone = new Guid("{2D8E4A8F-9B99-4d94-99E0-BCDA85814FB2}");
		
		/// <summary>
		/// Specifies all authenticated users
		/// Class id value dor the group Everyone
		/// </summary>
		public static readonly Guid RoleClassIdEveryone = new Guid("{6167BCDB-9A7D-4736-B215-4218FB64360D}");

		/// <summary>
		/// Specifies the role id value for the set of administrators
		/// </summary>
		public static readonly Guid RoleTypeIdAdministrators = new Guid("{77d0396f-79b1-45fe-921c-f43eaf3b1845}");
		/// <summary>
		/// SecurityHelper.IsCurrentUserInAdministratorRole looks for this value among the current
		/// principal's roles. Guid compares by value, so the braces and the upper or lower case hex
		/// in a literal have no effect on matching.
		/// </summary>
		public static readonly Guid RoleClassIdAdministrators = new Guid("{A5D7B682-B211-4D94-A96D-8C57EEDAFDEA}");

		/// <summary>
		/// Specifies the class id value for the set of schema administrators
		/// </summary>
		public static readonly Guid RoleClassIdSchemaAdministrators = new Guid("{A5D7B682-B211-4D94-A96D-8C57EEDAFDEA}");

		/// <summary>
		/// Specifies id value for the set of biz layer roles
		/// </summary>
		public static readonly Guid BizLayerRole = new Guid("c94b9fd8-f594-4720-97b2-99a0edbfc7aa");

        /// <summary>
        /// Specifies id value for the role to allow pickup update
        /// </summary>
	    public static readonly Guid AllowSystemPickupUpdate = new Guid("{77E96D25-606B-4F38-92DD-223D84BC8BFC}");

		/// <summary>
		/// Being static readonly rather than const, this is read at run time by code in other
		/// assemblies instead of being baked in when that code was compiled.
		/// </summary>
		public static readonly String FullSecurityReadView = "uvw_PLSC_Access_Read";
		
		/// <summary>
		/// From here on, classes and relations appear as an id paired with a name string. The two
		/// are separate literals, so changing one leaves the other as it is.
		/// </summary>
		public static readonly Guid SecurityTypeGroupClassId = new Guid("{5BF7AC7C-845F-4460-83E2-C166D10844DD}");
		public static readonly String SecurityTypeGroupClassName = "SchemaSecurityTypeGroup";

		public static readonly Guid SecurityTypeGroupToTypeRelationId = new Guid("{421E033B-8345-4455-815E-A969AD7B6ACC}");
		public static readonly String SecurityTypeGroupToTypeRelationName = "SchemaSecurityTypeGroupToType";

		public static readonly Guid SecurityTypeGroupAllId = new Guid("{54D77D92-7939-40e4-BC6B-929FD1928049}");

		public static readonly Guid SecuritySchemaDefinitionClassId = new Guid("{7D0771EE-2A77-42e5-B271-BE44E4CB48AF}");
		public static readonly String SecuritySchemaDefinitionClassName = "SchemaSecurityDefinition";

		/// <summary>
		/// These are the ids for the definition class and three of its attributes; the text names
		/// of these attributes follow a few lines below.
		/// </summary>
		public static readonly Guid SecuritySchemaDefinitionAttributeClassId = new Guid("{48FFCE11-15C7-404d-A122-72BE3D3FAE6B}");
		public static readonly Guid SecuritySchemaDefinitionAttributeAttributeId = new Guid("{382EBEB1-3B54-4beb-80C6-CE3661900DEC}");
		public static readonly Guid SecuritySchemaDefinitionAttributeAttributeType = new Guid("{3CD816B2-CC34-4b9e-8765-7AA07D3A3FD9}");
		public static readonly Guid SecuritySchemaDefinitionAttributeAttributeHasStructure = new Guid("{854BAD48-A722-4e03-82B4-8032E84C1C79}");

		/// <summary>
		/// These text names carry the same suffixes as the four ids above: ClassId, AttributeId,
		/// AttributeType and HasStructure.
		/// </summary>
		public static readonly String SecuritySchemaDefinitionAttributeNameClassId = "ClassId";
		public static readonly String SecuritySchemaDefinitionAttributeNameAttributeId = "AttributeId";
		public static readonly String SecuritySchemaDefinitionAttributeNameAttributeType = "AttributeType";
		public static readonly String SecuritySchemaDefinitionAttributeNameAttributeHasStructure ="HasStructure";

		public static readonly Guid SecuritySchemaViewClassId = new Guid("{DC433D9B-B33D-45c9-B727-0B5D3AF6669F}");
		public static readonly String SecuritySchemaViewClassName = "SchemaSecurityView";

		/// <summary>
		/// ViewName and Deny are given here as attribute ids and again just below as text names.
		/// </summary>
		public static readonly Guid SecuritySchemaViewAttributeIdViewName = new Guid("{FF9585D4-3D25-4ef4-A579-5A47B6BE9B91}");
		public static readonly Guid SecuritySchemaViewAttributeIdDeny = new Guid("{AABD696E-F9E6-435a-81F0-FC9B93DC8C86}");

		public static readonly String SecuritySchemaViewAttributeNameViewName = "ViewName";
		public static readonly String SecuritySchemaViewAttributeNameDeny = "Deny";

		public static readonly Guid SecuritySchemaRelationIdCover = new Guid("{FA27B123-00A1-4889-846B-D7AAB1E1E364}");
		public static readonly String SecuritySchemaRelationNameCover = "SchemaSecurityRelationCover";
		public static readonly String SecuritySchemaRelationLeftName = "CoveredBy";
		public static readonly String SecuritySchemaRelationRightName = "Covers";

		/// <summary>
		/// The rule type has both a name and an id, while the dimension prefix is a string with no
		/// id.
		/// </summary>
		public static readonly String PLSCAttributeRuleTypeName = "PLSCAttributeRuleType";
		public static readonly Guid PLSCAttributeRuleTypeId = new Guid("{0785497F-22A7-41ad-98E8-4EBE5F7DA7E1}");
		public static readonly String PLSCRuleDimensionPrefix = "PLSCRuleDimension";


		#endregion Fields 

		#region Structs (2) 

		/// <summary>
		/// PLSCAttributeRuleClass
		/// </summary>
		public struct PLSCAttributeRuleClassBase
		{
			#region Fields (16) 

		        /// <summary>
		        /// Name is const, so its text is copied into each compiled caller, and a change
		        /// needs those callers rebuilt. Id is static readonly and is read at run time.
		        /// </summary>
		        public const String Name = "PLSCAttributeRuleClassBase";
		        public static readonly Guid Id = new Guid("{BE48F5C0-3002-40eb-AC1A-EC37FA1E5671}");

		        /// <summary>
		        /// AttributeIdName and AttributeSecurityRuleName are text names only, while the
		        /// relation behind AttributeId has both an id and a name.
		        /// </summary>
		        public static readonly String AttributeIdName = "AttributeId";
		        public static readonly String AttributeSecurityRuleName = "AttributeSecurityRule";
		        public static readonly Guid AttributeIdRelationId = new Guid("{E9F71206-32A2-4d8c-B092-DDB2B622C7AA}");
		        public static readonly String AttributeIdRelationName = "SecurityAttributeRelation";

		        /// <summary>
		        /// Reader and Writer reappear as side segments of the relation table names below.
		        /// AttributeReadAccess and AttributeWriteAccess are separate text names.
		        /// </summary>
		        public static readonly String Reader = "Reader";
		        public static readonly String Writer = "Writer";
		        public static readonly String AttributeReadAccess = "AttributeReadAccess";
		        public static readonly String AttributeWriteAccess = "AttributeWriteAccess";

		        /// <summary>
		        /// Each access relation has a name, an id and a table name. The table names spell
		        /// out SchemaRelation-, then Name above, then Reader or Writer, then
		        /// -2SPSSecurityClassRole, all as literals, so renaming Name, Reader or Writer
		        /// leaves them unchanged.
		        /// </summary>
		        public static readonly String SecurityAttributeReadRelationName = "SecurityAttributeReadRelationName";
		        public static readonly Guid SecurityAttributeReadRelationId = new Guid("{53D54D80-9AD9-49b5-A883-D99A573883DF}");
		        public static readonly String SecurityAttributeReadRelationTableName = "SchemaRelation-PLSCAttributeRuleClassBase-Reader-2SPSSecurityClassRole";

		        public static readonly String SecurityAttributeWriteRelationName = "SecurityAttributeWriteRelationName";
		        public static readonly Guid SecurityAttributeWriteRelationId = new Guid("{EBBB913B-DB68-4fb7-A3D0-6A6FA28C0EE8}");
		        public static readonly String SecurityAttributeWriteRelationTableName = "SchemaRelation-PLSCAttributeRuleClassBase-Writer-2SPSSecurityClassRole";

		    #endregion Fields 
		}
		
		/// <summary>
		/// Specifies the rules
		/// </summary>
		public struct PLSCTypeRule
		{
			#region Fields (22) 

		        /// <summary>
		        /// This is also const, with the same rebuild rule as
		        /// PLSCAttributeRuleClassBase.Name.
		        /// </summary>
		        public const String Name = "PLSCTypeRule";
		        public static readonly Guid Id = new Guid("{5377B707-70D8-4cc6-BA47-E6FB835177DB}");

		        /// <summary>
		        /// Each rule from Read to Scalar is a name string followed by its Guid id; Type and
		        /// DefinedDataTypeRule are names without ids.
		        /// </summary>
		        public static readonly String Read = "Read";
		        public static readonly Guid ReadId = new Guid("{3B5FEF57-BE1F-4917-B854-EE8B46950829}");

		        public static readonly String Write = "Write";
		        public static readonly Guid WriteId = new Guid("{6B9D26F7-3EEB-4526-9478-2A2278FAF16F}");

		        public static readonly String Insert = "Insert";
		        public static readonly Guid InsertId = new Guid("{F7ED6DF6-71DB-46b1-93C8-293E1A1FC06B}");

		        public static readonly String Delete = "Delete";
		        public static readonly Guid DeleteId = new Guid("{528B0C20-FC13-48b8-AEC8-DBABF482B975}");

		        public static readonly String ScalarLessThanEqual = "ScalarLessThanEqual";
		        public static readonly Guid ScalarLessThanEqualId = new Guid("{447FD78F-1E8D-4385-8F05-1695DDB753B8}");

		        public static readonly String ScalarEqual = "ScalarEqual";
		        public static readonly Guid ScalarEqualId = new Guid("{8F91CE5B-CB53-42eb-9DAF-76BDAE56FF24}");

		        public static readonly String ScalarGreaterThanEqual = "ScalarGreaterThanEqual";
		        public static readonly Guid ScalarGreaterThanEqualId = new Guid("{D0561BC3-46AB-41fd-9D7E-D426D9721E39}");

		        public static readonly String Scalar = "Scalar";
		        public static readonly Guid ScalarId = new Guid("{48A5E12D-566F-42cb-8D34-49DA292E52E3}");

		        public static readonly String Type = "Type";

		        /// <summary>
		        /// Like the attribute relation in PLSCAttributeRuleClassBase, the data type
		        /// relation has both a name and an id.
		        /// </summary>
		        public static readonly String DefinedDataTypeRule = "DefinedDataTypeRule";
		        public static readonly String DataTypeRelationName = "SecurityDataTypeRelation";
		        public static readonly Guid DataTypeRelationId = new Guid("{6C0ED765-CDA4-46dd-9A09-B24B688DAE02}");

		    #endregion Fields 
		}
		
		#endregion Structs 
	}
}
