using System;
using System.Collections.Generic;
using System.Data;
using talnerex.SPS.DataLayer;

namespace Valnonex.BizLogic.Common.Components
{
  /// <summary>
  /// Proxy persons (representatives) of users: a user's ProxyPerson attribute names the user who
  /// acts for them, so approvals addressed to a user may also be decided by their proxy.
  /// </summary>
  public static class ProxyPerson
  {
    private const string UserClassName = "SPSUserClassBase";

    private static Guid UserClassId => SPSDataEngineSchemaReader.ClassGetIDFromName(ProxyPerson.UserClassName);

    /// <summary>
    /// The user and every user whose proxy person the user is: the users in whose place the user
    /// may act. The user comes first.
    /// </summary>
    public static List<Guid> GetUserRepresentatives(Guid userId)
    {
      List<Guid> result = new List<Guid>() { userId };
      DataTable table = FragmentRequestReport.SimpleLoad(ProxyPerson.UserClassId, "ID", string.Format("ProxyPerson = '{0}'", userId));
      foreach (DataRow row in table.Rows)
      {
        Guid representedId = (Guid) row["ID"];
        if (!result.Contains(representedId))
          result.Add(representedId);
      }
      return result;
    }

    /// <summary>
    /// Maps each user who may act for one of the given users to those of the given users they
    /// stand for: every given user to itself, and the proxy person of a given user to that user.
    /// </summary>
    public static Dictionary<Guid, List<Guid>> RepresentedUsersMap(List<Guid> userIds)
    {
      Dictionary<Guid, List<Guid>> map = new Dictionary<Guid, List<Guid>>();
      if (userIds == null || userIds.Count == 0)
        return map;
      foreach (Guid userId in userIds)
        ProxyPerson.AddToMap(map, userId, userId);
      DataTable table = FragmentRequestReport.SimpleLoad(ProxyPerson.UserClassId, "ID, ProxyPerson",
        Valnonex.Common.AsqlHelper.BuildInCondition("ID", userIds) + " AND ProxyPerson IS NOT NULL");
      foreach (DataRow row in table.Rows)
      {
        if (row["ProxyPerson"] is Guid proxyId && proxyId != Guid.Empty)
          ProxyPerson.AddToMap(map, proxyId, (Guid) row["ID"]);
      }
      return map;
    }

    private static void AddToMap(Dictionary<Guid, List<Guid>> map, Guid actingUserId, Guid representedUserId)
    {
      if (!map.TryGetValue(actingUserId, out List<Guid> represented))
        map[actingUserId] = represented = new List<Guid>();
      if (!represented.Contains(representedUserId))
        represented.Add(representedUserId);
    }
  }
}
