using System;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Valnonex.Contracts.Platform.Data
{
    /// <summary>
    /// Serive to return user Info by userId
    /// </summary>
    [ServiceContract]
    public interface IUserInfoService
    {
        /// <summary>
        /// Gets the user info
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        [WebGet(UriTemplate = "GetUserInfo", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ServiceUserInfo GetUserInfo();

        /// <summary>
        /// Checks whether a given user (or its primary groups) has the given privilege
        /// </summary>
        /// <param name="secClassFragmentID">Id of privilege that should be checked</param>
        /// <returns></returns>
        [OperationContract]
        [WebGet(UriTemplate = "IsUserInRole?secClassFragmentID={secClassFragmentID}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        bool IsUserInRole(Guid secClassFragmentID);
    }
}
