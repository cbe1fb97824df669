/*
 * Records a user's 0–5 rating on a data-layer object and keeps a summary on that object with the
 * average and count of its ratings. The RatingInfo and string/Guid overloads lead to the SPSObject
 * overload; the string/Guid overload first loads the object inside a security context. That
 * overload checks the range and rejects a second active rating by the same user through IsRated.
 * It then applies type rules in Validate, appends the rating fragment, recomputes the summary
 * including the new rating and saves everything with one Update call. SetRatingAbandoned flags
 * ratings so that IsRated no longer counts them.
 */
namespace talnerex.ServiceManager.BizLogic.Services
{
  using Valnonex.Common;
  using Valnonex.Contracts.ServiceManagement.ServiceContracts;
  using System;
  using System.Collections.Generic;
  using System.Data;
  using System.Linq;
  using talnerex.SPS.Contracts.ServiceManager.DataContracts;
  using talnerex.SPS.DataLayer;
  using talnerex.SPS.DataLayer.Command;
  using talnerex.SPS.Security;
  using talnerex.SPS.Utility.GlobalConfiguration;

  /// <summary>
  /// Implementation of <see cref="IRatingService"/>.
  /// </summary>
  public class RatingService : IRatingService
  {
    /// <summary>
    /// Rates the specified object.
    /// </summary>
    /// <param name="ratingInfo">Rating info.</param>
    /// <returns>Summary information True if success.</returns>
    public Valnonex.Contracts.ServiceManagement.DataContracts.RatingSummaryInfo Rate(RatingInfo ratingInfo)
    {
      Guard.NullArgument(ratingInfo, "ratingInfo");
      // The enum value is passed on as an int; its range is checked only in the SPSObject
      // overload.
      return this.Rate(ratingInfo.EntityType, ratingInfo.Id, (int)ratingInfo.Rate, ratingInfo.Comments);
    }

    /// <summary>
    /// Rates the specified object.
    /// </summary>
    /// <param name="entityType">Type of the entity.</param>
    /// <param name="objectId">The id of the object to rate.</param>
    /// <param name="rate">The rate</param>
    /// <param name="comments">The comments</param>
    /// <returns>Summary information True if success.</returns>
    public Valnonex.Contracts.ServiceManagement.DataContracts.RatingSummaryInfo Rate(string entityType, Guid objectId, int rate, string comments)
    {
      Guard.NullArgument(entityType, "entityType");
      // IsRated, reached through the SPSObject overload, opens its own security context nested
      // inside this one.
      using (new SpsBizLogicSecurityContext())
      {
        // The entity type name is resolved to a type ID before the object is loaded by type and
        // ID.
        SPSObject spsObject = talnerex.SPS.DataLayer.ObjectRequest.GetSPSObject(SPSDataEngineSchemaReader.TypeGetIDFromName(entityType), objectId);
        return this.Rate(spsObject, rate, comments);
      }
    }

    /// <summary>
    /// Sets the rating to abandoned.
    /// </summary>
    /// <param name="objectId">The id of the object to rate.</param>
    public void SetRatingAbandoned(Guid objectId)
    {
      // Flags every rating row of the object, not only those of the current user, so afterwards
      // IsRated returns false for all users and new ratings are accepted again.
      new UpdateQueryCommand(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSRatingClassBase"), "IsAbandoned", "1 as IsAbandoned", string.Format("[Expression-ObjectID] = '{0}'", objectId)).Execute();
    }

    /// <summary>
    /// Determines whether the specified tic has already been rated by the current user.
    /// </summary>
    /// <param name="objectId">The ticket id.</param>
    /// <returns>
    /// <c>true</c> if the specified object is rated.
    /// </returns>
    public bool IsRated(Guid objectId)
    {
      using (new SpsBizLogicSecurityContext())
      {
        // This is the same user fragment ID that Rate writes into the User column, so the check
        // matches ratings made through Rate.
        Guid userFragmentId = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;
        DataTable ratings = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSRatingClassBase"), "ID", string.Format("[Expression-ObjectID] = '{0}' and User = '{1}' and IsAbandoned = 0", objectId, userFragmentId));
        // True when at least one non-abandoned rating by this user exists for the object.
        return ratings.Rows.Count > 0;
      }
    }

    public Valnonex.Contracts.ServiceManagement.DataContracts.RatingSummaryInfo Rate(SPSObject spsObject, int rate, string comments)
    {
      Guard.NullArgument(spsObject, "spsObject");
      // Zero and five are both accepted; -1 or 6 throws.
      if (rate < 0 || rate > 5)
      {
        throw new ArgumentException("Invalid rate value");
      }

      // Checked before Validate and before any fragment is added, so a repeated rating throws
      // without changing the object.
      if (this.IsRated(spsObject.ObjectID))
      {
        throw new InvalidOperationException("Object already rated");
      }

      this.Validate(spsObject);

      // Create rating class.
      DataRow row = spsObject.CreateFragment("SPSRatingClassBase");
      row["User"] = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;
      row["Rate"] = rate;
      row["CreatedDate"] = DateTime.UtcNow;
      row["Comments"] = comments;
      row["IsAbandoned"] = 0;
      // Added before the summary is computed so the average and count include it: with existing
      // rates 4 and 5 and a new 3, Count becomes 3 and Average 4.0.
      spsObject.AddFragment("SPSRatingClassBase", row);

      // Update summary class.
      string ratingSummaryClass = "SPSRatingSummaryClassBase";
      var summaryInfo = new Valnonex.Contracts.ServiceManagement.DataContracts.RatingSummaryInfo
      {
        Average = this.CalculateAverageRating(spsObject),
        Count = spsObject.GetFragmentCount("SPSRatingClassBase")
      };
      // The summary is written only when the object's dataset has the summary table; otherwise the
      // computed values are still returned but not stored.
      if (spsObject.ObjectDataSet.Tables.Contains(ratingSummaryClass))
      {
        // The first rating creates the summary fragment before its fields are set.
        if (spsObject.GetFragmentCount("SPSRatingSummaryClassBase") == 0)
        {
          spsObject.AddFragment(ratingSummaryClass, spsObject.CreateFragment(ratingSummaryClass));
        }

        spsObject[ratingSummaryClass]["Average"] = summaryInfo.Average;
        spsObject[ratingSummaryClass]["Count"] = summaryInfo.Count;
      }

      // One save stores both the new rating and the summary.
      spsObject.Update();
      return summaryInfo;
    }

    private void Validate(SPSObject spsObject)
    {
      // Type names are compared without regard to case.
      string objectType = SPSDataEngineSchemaReader.TypeGetNameFromID(spsObject.TypeID);

      var validStatesForIncidents =
        new List<ActivityState>
        {
          ActivityState.ActivityStateClassificationComplete,
          ActivityState.ActivityStateClosed
        };

      // To rate an incident its classification must be completed or it must be closed
      if (objectType.Equals("SPSActivityTypeIncident", StringComparison.OrdinalIgnoreCase)
        || objectType.Equals("SPSActivityTypeTicket", StringComparison.OrdinalIgnoreCase)
        || objectType.Equals("SPSActivityTypeServiceRequest", StringComparison.OrdinalIgnoreCase))
      {
        // Incidents, tickets and service requests can be rated only in the two states listed, and
        // never while incident rating is disabled globally; otherwise an InvalidOperationException
        // without a message is thrown.
        if (!validStatesForIncidents.Any(state => state == (ActivityState)spsObject["SPSCommonClassBase"]["State"])
          || GlobalConfigurationProvider.Instance.ServiceDeskConfiguration.DisableIncidentRating)
        {
          throw new InvalidOperationException();
        }
      }

        // KB articles are blocked only by the global flag; types not named here pass without
        // checks.
        if (objectType.Equals("SVMKBArticleType", StringComparison.OrdinalIgnoreCase)
            && GlobalConfigurationProvider.Instance.ServiceDeskConfiguration.DisableKBArticleRating)
        {
            throw new InvalidOperationException();
        }
    }

    private float CalculateAverageRating(SPSObject spsObject)
    {
      int total = 0;
      // Counts every rating fragment, including abandoned ones and the one just added.
      int count = spsObject.GetFragmentCount("SPSRatingClassBase");
      if (count == 0)
      {
        return 0;
      }

      for (int i = 0; i < count; i++)
      {
        // A Rate value that cannot be parsed adds the fallback 0 to the total but still counts
        // toward the divisor.
        total += ConvertHelper.ParseInt(spsObject["SPSRatingClassBase", i]["Rate"], 0);
      }

      // Float division keeps fractions: a total of 7 over 2 ratings gives 3.5, not 3.
      return (float)total / count;
    }
  }
}
