/*
 * Resolves Windows account names written as "DOMAIN\name" to Active Directory or local-machine
 * principals and answers membership questions about them. Each name is split on the backslash. The
 * domain part goes through FixDomain so that BUILTIN maps to this machine. Lookups then go to a
 * domain context, or to the machine context when the domain part equals the machine's connected
 * server name. Domain lookups first bind with the plain domain name, then retry with a container
 * taken from the domain's directory entry path. Many public methods catch failures, log them at
 * Info level, hand them back through an out Exception and return false or null.
 */
using System;
using System.Net;
using System.Text;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.DirectoryServices.ActiveDirectory;
using log4net;
using talnerex.SPS.Instrumentation;

namespace talnerex.SPS.Utility.Security
{
  public static class AccountManagementHelper
  {
    /// <summary>
    /// Pseudo-domain that FixDomain replaces with this machine's name; the comparison ignores
    /// letter case.
    /// </summary>
    private const string BuiltInDomainName = "BUILTIN";
    private static ILog _log = LoggerManager.GetLogger(typeof (AccountManagementHelper));

    /// <summary>
    /// Returns true only when GetGroup resolves the name; a lookup failure also yields false, and
    /// its exception comes back in exception.
    /// </summary>
    public static bool GroupExist(string name, bool isDomainGroup, out Exception exception)
    {
      return AccountManagementHelper.GetGroup(name, isDomainGroup, out exception) != null;
    }

    /// <summary>
    /// For domain groups the domain part must equal the domain's NetBIOS name, ignoring case; for
    /// local groups it must equal the machine context's connected server. Otherwise the result is
    /// null, and any exception is captured into exception with null returned.
    /// </summary>
    private static GroupPrincipal GetGroup(string name, bool isDomainGroup, out Exception exception)
    {
      exception = null;
      try
      {
        string[] parts = name.Split('\\');
        // A name with no backslash, such as "Admins", has one part, so no lookup is tried.
        if (parts.Length < 2)
        {
          AccountManagementHelper._log.Info("Group should contain domain name and group name.");
          return null;
        }
        string domainName = AccountManagementHelper.FixDomain(parts[0]);
        if (isDomainGroup)
        {
          string netbiosName = AccountManagementHelper.GetNetbiosName(domainName);
          // Only a domain part written as its NetBIOS name passes; a name that the directory
          // resolves to a different NetBIOS name is rejected here.
          if (string.Compare(domainName, netbiosName, true) != 0)
          {
            AccountManagementHelper._log.Info(string.Format("Invalid domain name. Domain: {0}, NetBiosName: {1}", domainName, netbiosName));
            return null;
          }
          string groupName = name.Substring(domainName.Length + 1);
          return AccountManagementHelper.FindDomainGroupByIdentity(domainName, groupName);
        }
        PrincipalContext principalContext = new PrincipalContext(ContextType.Machine);
        // Local groups are accepted only when the domain part names this machine.
        if (string.Compare(principalContext.ConnectedServer, domainName, true) != 0)
        {
          AccountManagementHelper._log.Info("Computer name and specified domain should match for local groups");
          return null;
        }
        // The group name is everything after the first backslash (the prefix length plus one), so
        // "HOST\Team\Sub" looks up "Team\Sub".
        return GroupPrincipal.FindByIdentity(principalContext, IdentityType.Name, name.Substring(parts[0].Length + 1));
      }
      catch (Exception ex)
      {
        exception = ex;
      }
      return null;
    }

    /// <summary>
    /// Finds the group by name in the local machine context and the user via GetUser, then adds the
    /// user and saves if they are not already a member. Returns true when the user is or becomes a
    /// member. Returns false when the group or user is not found, or on an exception, which is
    /// logged and returned in exception.
    /// </summary>
    public static bool AddUserToGroup(string user, string group, out Exception exception)
    {
      exception = null;
      bool isMember = false;
      try
      {
        using (PrincipalContext principalContext = new PrincipalContext(ContextType.Machine, (string) null))
        {
          // The group string is used whole here, without the domain split that GetGroup applies.
          GroupPrincipal groupPrincipal = GroupPrincipal.FindByIdentity(principalContext, IdentityType.Name, group);
          if (groupPrincipal == null)
            return false;
          // GetUser can set exception from a failed domain lookup and still return a user found
          // through its local fallback.
          UserPrincipal userPrincipal = AccountManagementHelper.GetUser(user, out exception);
          if (userPrincipal != null)
          {
            if (userPrincipal.IsMemberOf(groupPrincipal))
            {
              isMember = true;
            }
            else
            {
              groupPrincipal.Members.Add(userPrincipal);
              // Save commits the added member to the store; Members.Add alone only changes the
              // in-memory collection.
              groupPrincipal.Save();
              groupPrincipal.Dispose();
              AccountManagementHelper._log.Info(string.Format("User '{0}' was added to group '{1}' successfully.", user, group));
              isMember = true;
            }
          }
        }
      }
      catch (Exception ex)
      {
        exception = ex;
        AccountManagementHelper._log.Info(string.Format("Cannot add user '{0}' to group '{1}'", user, group), ex);
      }
      return isMember;
    }

    /// <summary>
    /// First asks the principal API whether the user is a member. If not, it searches LDAP in the
    /// user's domain for the account and compares the first RDN of each returned value, lower-cased
    /// with "cn=" stripped, against the group name. Returns false when either principal is missing
    /// or when an exception is caught.
    /// </summary>
    public static bool CheckUserBelongsToGroup(string user, string group, bool isDomainGroup, out Exception exception)
    {
      try
      {
        GroupPrincipal groupPrincipal = AccountManagementHelper.GetGroup(group, isDomainGroup, out exception);
        UserPrincipal userPrincipal = AccountManagementHelper.GetUser(user, out exception);
        if (userPrincipal == null || groupPrincipal == null)
        {
          AccountManagementHelper._log.Info(string.Format("User or group not found. User: {0}, Group: {1}", user, groupPrincipal));
          return false;
        }
        bool isMember = userPrincipal.IsMemberOf(groupPrincipal);
        if (!isMember)
        {
          string[] parts = user.Split('\\');
          string domain = AccountManagementHelper.FixDomain(parts[0]);
          string accountName = user.Substring(domain.Length + 1);
          DirectorySearcher directorySearcher = new DirectorySearcher(new DirectoryEntry("LDAP://" + domain))
          {
            Filter = "sAMAccountName=" + AccountManagementHelper.EscapeLdapFilterValue(accountName)
          };
          directorySearcher.PropertiesToLoad.Add("MemberOf");
          SearchResult searchResult = directorySearcher.FindOne();
          AccountManagementHelper._log.Info(string.Format("Find MemberOf. Is found: {0}", (searchResult != null)));
          if (searchResult.Properties != null && searchResult.Properties.PropertyNames != null)
          {
            // Every returned property is scanned, not only MemberOf, and each value is parsed as a
            // distinguished name.
            foreach (string propertyName in searchResult.Properties.PropertyNames)
            {
              foreach (object propertyValue in searchResult.Properties[propertyName])
              {
                string input = propertyValue.ToString();
                // "CN=Team Leads,OU=Groups,DC=corp,DC=local" becomes "team leads", which is
                // compared with the lower-cased group name.
                string commonName = input.Substring(0, input.IndexOf(",", 0)).ToLower().Replace("cn=", "").Trim();
                if (groupPrincipal.Name.ToLower() == commonName)
                  return true;
              }
            }
          }
        }
        return isMember;
      }
      catch (Exception ex)
      {
        exception = ex;
        AccountManagementHelper._log.Info("Cannot CheckUserBelongsToGroup", ex);
      }
      return false;
    }

    /// <summary>
    /// Resolves the parent group via GetGroup and scans its direct Members for a group whose
    /// DisplayName equals childGroup, ignoring case. Groups nested deeper are not expanded, and
    /// exceptions yield false.
    /// </summary>
    public static bool CheckGroupBelongsToGroup(string childGroup, string group, bool isDomainGroup, out Exception exception)
    {
      try
      {
        GroupPrincipal groupPrincipal = AccountManagementHelper.GetGroup(group, isDomainGroup, out exception);
        if (groupPrincipal == null)
          return false;
        foreach (Principal principal in groupPrincipal.Members)
        {
          if (principal is GroupPrincipal && string.Compare(principal.DisplayName, childGroup, true) == 0)
            return true;
        }
      }
      catch (Exception ex)
      {
        exception = ex;
      }
      return false;
    }

    public static UserPrincipal GetUser(string user, out Exception exception)
    {
      exception = null;
      string[] parts = user.Split('\\');
      if (parts.Length < 2)
      {
        AccountManagementHelper._log.Info(string.Format("User name parts count is invalid. Count: {0}", parts.Length));
        return null;
      }
      string domain = AccountManagementHelper.FixDomain(parts[0]);
      // Uses the original prefix length, so "BUILTIN\svc" still yields "svc" after FixDomain has
      // replaced BUILTIN with the machine name.
      string accountName = user.Substring(parts[0].Length + 1);
      UserPrincipal userPrincipal = null;
      try
      {
        userPrincipal = AccountManagementHelper.FindDomainUserByIdentity(domain, accountName);
      }
      catch (Exception ex)
      {
        AccountManagementHelper._log.Info("Cannot FindDomainUserByIdentity", ex);
        exception = ex;
      }
      if (userPrincipal == null)
      {
        AccountManagementHelper._log.Info("Try to find local user");
        PrincipalContext principalContext = new PrincipalContext(ContextType.Machine);
        if (string.Compare(principalContext.ConnectedServer, domain, true) != 0)
        {
          AccountManagementHelper._log.Info(string.Format("User is not local because Computer name differs from specified user domain. Domain: {0}, Computer: {1}", domain, principalContext.ConnectedServer));
          return null;
        }
        userPrincipal = UserPrincipal.FindByIdentity(principalContext, IdentityType.SamAccountName, accountName);
      }
      return userPrincipal;
    }

    /// <summary>
    /// Compares the resolved DNS host name of the server that answered the domain bind with that of
    /// localhost; equal names mean this machine is the one that answered. Any failure, for example
    /// when the machine is not joined to a domain, returns false.
    /// </summary>
    public static bool IsDomainController()
    {
      try
      {
        using (PrincipalContext principalContext = new PrincipalContext(ContextType.Domain))
        {
          string connectedServer = principalContext.ConnectedServer;
          string serverHostName = Dns.GetHostEntry(connectedServer).HostName;
          string localHostName = Dns.GetHostEntry("localhost").HostName;
          return string.Compare(serverHostName, localHostName, true) == 0;
        }
      }
      catch (Exception ex)
      {
        AccountManagementHelper._log.Info("Cannot retrieve info whether current machine is domain controller.", ex);
        return false;
      }
    }

    /// <summary>
    /// Gets the DNS name of the domain this machine belongs to and converts it with GetNetbiosName.
    /// Returns null when either step throws, and also when no partition entry matches.
    /// </summary>
    public static string GetCurrentDomainName()
    {
      try
      {
        string name = System.DirectoryServices.ActiveDirectory.Domain.GetCurrentDomain().Name;
        return AccountManagementHelper.GetNetbiosName(name);
      }
      catch (Exception ex)
      {
        AccountManagementHelper._log.Info("Cannot retrieve current domain name.", ex);
        return null;
      }
    }

    /// <summary>
    /// Returns true when the fixed domain part of "DOMAIN\name" is this machine's name or resolves
    /// as an Active Directory domain. domainName receives the fixed domain whenever a backslash is
    /// present.
    /// </summary>
    public static bool CheckDomainExistance(string userOrGroup, out string domainName, out Exception exception)
    {
      exception = null;
      Exception machineException = null;
      Exception domainException = null;
      domainName = null;
      string[] parts = userOrGroup.Split('\\');
      if (parts.Length < 2)
        return false;
      string domain = AccountManagementHelper.FixDomain(parts[0]);
      domainName = domain;
      try
      {
        if (string.Compare(new PrincipalContext(ContextType.Machine).ConnectedServer, domain, true) == 0)
          return true;
      }
      catch (Exception ex)
      {
        machineException = ex;
      }
      try
      {
        DirectoryContext context = new DirectoryContext(DirectoryContextType.Domain, domain);
        if (System.DirectoryServices.ActiveDirectory.Domain.GetDomain(context) != null)
          return true;
      }
      catch (Exception ex)
      {
        domainException = ex;
      }
      // When both checks threw, the machine-context error is the one reported; with no errors,
      // exception stays null.
      if (machineException != null)
        exception = machineException;
      else if (domainException != null)
        exception = domainException;
      return false;
    }

    public static string GetHostName()
    {
      return Dns.GetHostName();
    }

    /// <summary>
    /// Takes the domain's naming context from the last segment of its directory entry path. It then
    /// searches the Partitions container of the configuration naming context, read from RootDSE,
    /// for the crossRef whose ncName matches and returns its nETBIOSName. Returns null when no
    /// crossRef matches.
    /// </summary>
    private static string GetNetbiosName(string friendlyName)
    {
      DirectoryContext context = new DirectoryContext(DirectoryContextType.Domain, friendlyName);
      System.DirectoryServices.ActiveDirectory.Domain domain = System.DirectoryServices.ActiveDirectory.Domain.GetDomain(context);
      DirectoryEntry rootEntry = new DirectoryEntry("LDAP://RootDSE");
      DirectoryEntry partitionsEntry = new DirectoryEntry("LDAP://cn=Partitions," + rootEntry.Properties["configurationNamingContext"].Value);
      DirectoryEntry directoryEntry = domain.GetDirectoryEntry();
      int lastSlashIndex = directoryEntry.Path.LastIndexOf('/');
      string namingContext = directoryEntry.Path.Substring(lastSlashIndex + 1);
      DirectorySearcher directorySearcher = new DirectorySearcher(partitionsEntry);
      directorySearcher.Filter = string.Format("(&(objectCategory=crossRef)(ncName={0}))", namingContext);
      directorySearcher.SearchScope = SearchScope.Subtree;
      AccountManagementHelper._log.Info(string.Format("directorySearcher.Filter: {0}", directorySearcher.Filter));
      directorySearcher.PropertiesToLoad.Add("nETBIOSName");
      SearchResultCollection searchResults = directorySearcher.FindAll();
      AccountManagementHelper._log.Info(string.Format("directorySearcher.Count: {0}", searchResults.Count));
      if (searchResults.Count == 0)
        return null;
      return searchResults[0].Properties["nETBIOSName"][0].ToString();
    }

    /// <summary>
    /// Maps BUILTIN, in any letter case, to the machine context's connected server name so that
    /// built-in local accounts resolve against this machine; any other value is returned unchanged.
    /// </summary>
    private static string FixDomain(string domain)
    {
      if (string.Compare(domain, BuiltInDomainName, true) == 0)
      {
        string connectedServer = new PrincipalContext(ContextType.Machine).ConnectedServer;
        AccountManagementHelper._log.Info(string.Format("Fixed domain from '{0}' to '{1}'", domain, connectedServer));
        return connectedServer;
      }
      return domain;
    }

    /// <summary>
    /// Tries a domain context built from the name alone. On null or an exception it retries with
    /// the context from GetDomainPrincipalContext, and errors in that retry propagate to the
    /// caller.
    /// </summary>
    private static GroupPrincipal FindDomainGroupByIdentity(string domainName, string groupName)
    {
      PrincipalContext principalContext = new PrincipalContext(ContextType.Domain, domainName);
      try
      {
        GroupPrincipal groupPrincipal = GroupPrincipal.FindByIdentity(principalContext, IdentityType.Name, groupName);
        if (groupPrincipal != null)
          return groupPrincipal;
      }
      catch (Exception ex)
      {
        AccountManagementHelper._log.Info("Cannot find domain group", ex);
      }
      PrincipalContext domainPrincipalContext = AccountManagementHelper.GetDomainPrincipalContext(domainName);
      return GroupPrincipal.FindByIdentity(domainPrincipalContext, IdentityType.Name, groupName);
    }

    /// <summary>
    /// Makes up to three attempts: by SAM account name, then by a UPN built from the name, then by
    /// SAM account name again in a context with an explicit container. Failures of the first two
    /// are logged and fall through to the third.
    /// </summary>
    private static UserPrincipal FindDomainUserByIdentity(string domainName, string userName)
    {
      PrincipalContext principalContext = new PrincipalContext(ContextType.Domain, domainName);
      try
      {
        AccountManagementHelper._log.Info(string.Format("FindDomainUserByIdentity. Domain: {0}, User: {1}", domainName, userName));
        UserPrincipal userPrincipal = UserPrincipal.FindByIdentity(principalContext, IdentityType.SamAccountName, userName);
        if (userPrincipal != null)
          return userPrincipal;
        AccountManagementHelper._log.Info(string.Format("Cannot FindDomainUserByIdentity by SamAccountName. Domain: {0}, User: {1}", domainName, userName));
        DirectoryContext context = new DirectoryContext(DirectoryContextType.Domain, domainName);
        string[] pathParts = System.DirectoryServices.ActiveDirectory.Domain.GetDomain(context).GetDirectoryEntry().Path.Split('/');
        string internal_domain_name = pathParts[pathParts.Length - 2];
        userPrincipal = UserPrincipal.FindByIdentity(principalContext, IdentityType.UserPrincipalName, string.Format("{0}@{1}", userName, internal_domain_name));
        if (userPrincipal != null)
          return userPrincipal;
        AccountManagementHelper._log.Info(string.Format("Cannot FindDomainUserByIdentity by UserPrincipalName. Domain: {0}, User: {1}", internal_domain_name, userName));
      }
      catch (Exception ex)
      {
        AccountManagementHelper._log.Info("Cannot find domain user", ex);
      }
      PrincipalContext domainPrincipalContext = AccountManagementHelper.GetDomainPrincipalContext(domainName);
      return UserPrincipal.FindByIdentity(domainPrincipalContext, IdentityType.SamAccountName, userName);
    }

    private static PrincipalContext GetDomainPrincipalContext(string domainName)
    {
      // The last path segment, the naming context such as DC=corp,DC=local, becomes the container
      // of the new domain context.
      string internal_domain_name = System.DirectoryServices.ActiveDirectory.Domain.GetDomain(new DirectoryContext(DirectoryContextType.Domain, domainName)).GetDirectoryEntry().Path.Split('/').Last<string>();
      return new PrincipalContext(ContextType.Domain, domainName, internal_domain_name);
    }

    /// <summary>
    /// Replaces each character that is special in LDAP filter values with a backslash and two hex
    /// digits; null or empty input is returned as is. For example, "a*(b)" becomes "a\2a\28b\29".
    /// </summary>
    private static string EscapeLdapFilterValue(string value)
    {
      if (string.IsNullOrEmpty(value))
        return value;
      StringBuilder builder = new StringBuilder();
      foreach (char character in value)
      {
        switch (character)
        {
          case '\\':
            builder.Append("\\5c");
            break;
          case '*':
            builder.Append("\\2a");
            break;
          case '(':
            builder.Append("\\28");
            break;
          case ')':
            builder.Append("\\29");
            break;
          case '\0':
            builder.Append("\\00");
            break;
          default:
            builder.Append(character);
            break;
        }
      }
      return builder.ToString();
    }
  }
}
