/*
 * Extension helpers for search code. They turn strings into parameter values or DBNull, with
 * optional trimming and LIKE wildcards. They build a full-text CONTAINS expression from free-text
 * criteria and read IDataReader columns with fallbacks for database nulls. The only shared state
 * is the set of reserved characters.
 */
namespace talnerex.ServiceManager.BizLogic.Services
{
  using System;
  using System.Collections.Generic;
  using System.Data;
  using System.Linq;
  using System.Text;
  using System.Text.RegularExpressions;
  using talnerex.ServiceManager.Common;
  using talnerex.ServiceManager.Common.DataContracts;
  using talnerex.SPS.Contracts.ServiceManager.DataContracts;
  using talnerex.SPS.DataLayer;
  using talnerex.SPS.Security;

  public static class SearchHelper
  {
    /// <summary>
    /// Criteria that contain any of these characters are searched as one phrase instead of being
    /// split into words.
    /// </summary>
    private static char[] reservedChars = new char[] { '&' };

    public static object ToValueOrDBNull(this string val)
    {
      return SearchHelper.ToValueOrDBNull(val, false);
    }

    public static object ToValueOrDBNull(this string val, bool liked = false, bool trimValue = false)
    {
      // Trimming happens before the empty check: "  " gives DBNull with trimming and stays "  "
      // without it; with liked, "abc" becomes "%abc%".
      if (trimValue)
        val = val?.Trim();
      if (string.IsNullOrEmpty(val))
        return DBNull.Value;
      if (liked)
        return "%" + val + "%";
      return val;
    }

    public static string GenerateFulltextContainsSearchCommandString(string criteria, SearchCriteriaCondition condition)
    {
      // Null becomes empty, and both single and double quotes become two single quotes.
      criteria = (criteria ?? string.Empty).Trim().Replace("'", "''").Replace("\"", "''");
      // The inflectional condition matches whole terms; every other condition uses prefix terms
      // such as "db*".
      string format = condition == SearchCriteriaCondition.InFLECTIONAL ? "\"{0}\"" : "\"{0}*\"";
      string searchCommand;
      // For Coordinated, or for criteria with a reserved character, the whole text is one term,
      // e.g. A&B gives "A&B*".
      if (condition == SearchCriteriaCondition.Coordinated || SearchHelper.reservedChars.Any<char>(r => criteria.Contains<char>(r)))
      {
        searchCommand = string.Format(format, criteria);
      }
      else
      {
        // Splits into runs of non-whitespace and drops tokens shorter than two characters: "db a
        // server" with And gives "db*" AND "server*".
        MatchCollection matchCollection = Regex.Matches(criteria, "[\\S*]+", RegexOptions.IgnoreCase);
        List<string> stringList = new List<string>();
        foreach (Match match in matchCollection)
        {
          if (match.Value.Length >= 2)
            stringList.Add(string.Format(format, match.Value));
        }
        switch (condition)
        {
          case SearchCriteriaCondition.Or:
            searchCommand = string.Join(" OR ", stringList);
            break;
          case SearchCriteriaCondition.OnlyCriteria:
            searchCommand = string.Join(" NEAR ", stringList);
            break;
          case SearchCriteriaCondition.And:
            searchCommand = string.Join(" AND ", stringList);
            break;
          case SearchCriteriaCondition.InFLECTIONAL:
            // The expansion uses INFLECTIONAL forms, matching the condition name.
            searchCommand = "FORMSOF(INFLECTIONAL, " + string.Join(", ", stringList) + ")";
            break;
          // Unlisted conditions, and lists left empty by short tokens under Or, NEAR or And, give
          // an empty string.
          default:
            searchCommand = string.Empty;
            break;
        }
      }
      return searchCommand;
    }

    public static string ReaderToString(this IDataReader reader, int ordinal)
    {
      return SearchHelper.ReaderToString(reader, ordinal, string.Empty);
    }

    public static string ReaderToString(this IDataReader reader, int ordinal, string defaultValue)
    {
      // A database null yields the default; any other value is read with GetString, so the column
      // must hold a string.
      return reader.IsDBNull(ordinal) ? defaultValue : reader.GetString(ordinal);
    }

    public static int ReaderToInt(this IDataReader reader, int ordinal)
    {
      return SearchHelper.ReaderToInt(reader, ordinal, 0);
    }

    public static int ReaderToInt(this IDataReader reader, int ordinal, int defaultValue)
    {
      // A database null yields the default; any other value is read with GetInt32.
      return reader.IsDBNull(ordinal) ? defaultValue : reader.GetInt32(ordinal);
    }
  }
}
