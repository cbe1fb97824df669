/*
 * Answers security questions for the data layer: whether a query or object class needs read
 * security, whether a class is securable, and facts about the current caller. The
 * NeedsReadSecurity overloads all lead into one private check that exempts unsecured requests and
 * several class kinds. Caller facts come from Thread.CurrentPrincipal cast to IM42Principal. When
 * that is missing, IsSecuredUser throws and the other members return false, Guid.Empty or an empty
 * string. Role checks build a RoleArray from the principal's role strings and test it for a Guid
 * from SecurityConstants.
 */
using System;
using System.Security.Principal;
using System.Threading;
using Valnonex.Contracts.Common.Security;
using talnerex.SPS.DataLayer.Persistence;
using talnerex.SPS.DataLayer.Persistence.Connector;
using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer.Schema.Internal;
// ReSharper disable InconsistentNaming


namespace talnerex.SPS.DataLayer.Security
{
	internal class SecurityHelper
	{
		/// <summary>
		/// The query and class overloads pass Secured.Where, while the attribute overload lets the
		/// caller choose the Secured value.
		/// </summary>
		internal static bool NeedsReadSecurity(ExpressionQuery expressionQuery)
		{
		    return NeedsReadSecurity(expressionQuery.QueryObjectClass, Secured.Where);
		}
        
		internal static bool NeedsReadSecurity(IDataDefinition objectClass)
		{
            return NeedsReadSecurity(objectClass, Secured.Where);
		}

        internal static bool NeedsReadSecurity(AttributeExpression attribute, Secured secured)
        {
            var objectClass = attribute.ObjectAttribute.BelongsToSchemaObjectClass;
            return NeedsReadSecurity(objectClass, secured);
        }

        /// <summary>
        /// Secured.Not returns false at once. Otherwise a null class fails every exemption test and
        /// so needs security. The exempt kinds are staging-area classes, custom and basic schema
        /// type classes, pickup value classes, relation helper classes, view-based classes, and
        /// language classes whose Owner attribute points at a type class or a pickup value class.
        /// </summary>
        private static bool NeedsReadSecurity(IDataDefinition objectClass, Secured secured)
        {
            
            if (secured == Secured.Not)
            {
                return false;
            }
            else
            {
                // Specify the object classes which will not be secured by infrastructure scope
                var isInStagingArea = objectClass != null && objectClass.IsSchemaObject == InternalType.Staging;

                var isTypeClass = objectClass != null &&
                                  (objectClass.ClassType == ObjectClassType.CustomTypeClass ||
                            objectClass.ClassType == ObjectClassType.BasicSchemaTypeClass ||
                            (objectClass.ClassType == ObjectClassType.LanguageClass && objectClass.AttributeTable.Contains("Owner") && (objectClass.AttributeTable["Owner"].RelationOtherSide.ClassType == ObjectClassType.CustomTypeClass || objectClass.AttributeTable["Owner"].RelationOtherSide.ClassType == ObjectClassType.BasicSchemaTypeClass)));

                var isPickupValueClassClass = objectClass != null &&
                                              (objectClass.ClassType == ObjectClassType.PickupValueClass ||
                            (objectClass.ClassType == ObjectClassType.LanguageClass && objectClass.AttributeTable.Contains("Owner") && objectClass.AttributeTable["Owner"].RelationOtherSide != null && objectClass.AttributeTable["Owner"].RelationOtherSide.ClassType == ObjectClassType.PickupValueClass));

                var isRelationHelperTable = objectClass != null &&
                                            (objectClass.ClassType ==
                                             ObjectClassType.BasicSchemaRelationHelperClass);

                var isViewBasedHelperTable = objectClass != null &&
                                            (objectClass.ClassType ==
                                             ObjectClassType.ViewBasedClass);

                if (isInStagingArea || isTypeClass || isRelationHelperTable || isPickupValueClassClass || isViewBasedHelperTable)
                {
                    return false;
                }
            }

            return true;

        }

		internal static bool IsSecurable(ExpressionQuery expressionQuery)
		{
			return IsSecurable(expressionQuery.QueryObjectClass);
		}

        /// <summary>
        /// Custom type classes are securable without further checks. A language class is judged by
        /// its owner class, fetched through the schema manager, and any other class by whether
        /// UsedInTypeTable has at least one entry. objectClass must not be null, because it is
        /// dereferenced at once.
        /// </summary>
        internal static bool IsSecurable(IDataDefinition objectClass)
        {
            if(objectClass.ClassType == ObjectClassType.CustomTypeClass)
            {
                return true;
            }

            if (objectClass.ClassType == ObjectClassType.LanguageClass)
            {
                var ownerClass = objectClass.SchemaManager.GetClass(objectClass.OwnerOfLanguageClassID);
                return ownerClass.UsedInTypeTable.Count > 0;
            }
            return objectClass.UsedInTypeTable.Count > 0;
        }

		/// <summary>
		/// This returns true when the principal's roles lack BizLayerRole, so callers without that
		/// role count as secured. A missing principal throws SPSSecurityException rather than
		/// returning a value.
		/// </summary>
		internal static bool IsSecuredUser
		{
			get 
			{
				var principal = GetPrincipal();

				if (principal == null)
				{
					throw new SPSSecurityException(typeof (SecurityManager), "PrincipalSet");
				}

				var roleArray = new RoleArray(principal.Roles);

				if (!roleArray.ContainsRole(SecurityConstants.BizLayerRole))
					return true;
				else
					return false;
			}
		}

        internal static bool IsSystemPickupUpdateAllowed
        {
            get
            {
                var principal = GetPrincipal();
                
                if (principal == null)
                    return false;

                var roleArray = new RoleArray(principal.Roles);

                return roleArray.ContainsRole(SecurityConstants.AllowSystemPickupUpdate);
            }
        }

		/// <summary>
		/// The Current properties read the principal's own M42Identity, while the Interactive
		/// properties read the identity of principal.InteractivePrincipal instead.
		/// </summary>
		internal static Guid GetCurrentUserFragmentId
		{
			get 
			{
				var principal = GetPrincipal();
				
				if (principal == null)
				{
					return Guid.Empty;
				}
                return principal.M42Identity.UserFragmentID;

			}
		}

		internal static string GetCurrentUserName
		{
			get
			{
				var principal = GetPrincipal();

				if (principal == null)
				{
					return "";
				}
                return principal.M42Identity.Name;
			}
		}

		internal static bool IsCurrentUserInBizlayerRole
		{
			get { return CurrentUserContainsRole(SecurityConstants.BizLayerRole); }
		}

		internal static bool IsCurrentUserInAdministratorRole
		{
			get { return CurrentUserContainsRole(SecurityConstants.RoleClassIdAdministrators); }
		}
	
		/// <summary>
		/// This is shared by the bizlayer and administrator properties. Unlike IsSecuredUser, it
		/// treats a missing principal as not being in the role rather than as an error.
		/// </summary>
		private static bool CurrentUserContainsRole(Guid id)
		{
			var principal = GetPrincipal();

			if (principal == null)
				return false;

			var roleArray = new RoleArray(principal.Roles);
		    return roleArray.ContainsRole(id);
		}

		internal static Guid GetInteractiveUserFragmentId
		{
			get 
			{
				var principal = GetPrincipal();

				if (principal == null)
				{
					return Guid.Empty;
				}
				return principal.InteractivePrincipal.M42Identity.UserFragmentID;

			}
		}

		internal static Guid GetInteractiveUserId
		{
			get 
			{
				var principal = GetPrincipal();
				
				if (principal == null)
				{
					return Guid.Empty;
				}

                return principal.InteractivePrincipal.M42Identity.UserObjectID;
			}
		}

		internal static string GetInteractiveUserName
		{
			get
			{
				var principal = GetPrincipal();

				if (principal == null)
				{
					return "";
				}
                return principal.InteractivePrincipal.M42Identity.Name;
			}
		}

        internal static bool HasValidIdentity
        {
            get => GetPrincipal() != null;
        }

	    /// <summary>
	    /// This yields null both when no principal is set and when the thread's principal is some
	    /// other type, since the as cast returns null on failure.
	    /// </summary>
	    private static IM42Principal GetPrincipal()
        {
            return Thread.CurrentPrincipal as IM42Principal;
        } 

	}
}
