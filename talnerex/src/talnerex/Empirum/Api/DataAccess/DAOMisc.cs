using System;
using System.Data.Common;
using System.Collections.Generic;
using Valnonex.Resources;
using talnerex.SPS.Contracts.Connectors.Empirum;

namespace talnerex.Empirum.Api.DataAccess
{
    /// <summary>
    /// This is the base for software, client, group and key-phrase lookups; subclasses supply the
    /// database-specific SQL.
    /// </summary>
    public abstract class DAOMisc : DAOObject
    {
        /// <summary>
        /// List all software in the database
        /// </summary>
        /// <remarks>Exceptions: EmpirumInvalidDataException, Exception</remarks>
        /// <param name="softwareNameWildcard">wildcard for Software Name (can be null for any)</param>
        /// <param name="packageNameWildcard">wildcard for Package Name (can be null for any)</param>
        /// <param name="discontinued">filter on Discontinued property (can be null for any)</param>
        /// <returns>List of Software</returns>
        public abstract List<Software> ListSoftware(string softwareNameWildcard, string packageNameWildcard, bool? discontinued);


        /// <summary>
        /// Indicates whether a software (with specified ID) exists in the database
        /// </summary>
        /// <param name="softwareID">ID of the software</param>
        /// <returns>true if exists, false otherwise</returns>
        public abstract bool IsSoftwareExists(string softwareID);

        /// <summary>
        /// Get Empirum client ID
        /// </summary>
        /// <remarks>Exceptions: EmpirumDataException, InvalidOperationException, OracleException</remarks>
        /// <param name="clientName">Empirum client name</param>
        /// <param name="domain">domain</param>
        /// <param name="isUser">true if client is a user, false if computer</param>
        /// <param name="clientID">output parameter, ID of the client</param>
        /// <returns>true if successful, false if client not found (without domain specified)</returns>
        public abstract bool GetClientID(string clientName, string domain, bool isUser, out int clientID);

        /// <summary>
        /// Get group of specific Empirum client
        /// </summary>
        /// <remarks>Exceptions: EmpirumInvalidDataException, InvalidOperationException</remarks>
        /// <param name="clientName">Empirum client name</param>
        /// <param name="domain">domain</param>
        /// <param name="isUser">true if client is a user, false if computer</param>
        /// <returns>Empirum group</returns>
        public abstract ConfigGroup GetClientGroup(string clientName, string domain, bool isUser);


        /// <summary>
        /// Get child group with specified name of a parent group
        /// </summary>
        /// <remarks>Exceptions: InvalidOperationException EmpirumInvalidDataException</remarks>
        /// <param name="parent">parent group ID (Guid.Empty means root)</param>
        /// <param name="name">name of child group</param>
        /// <returns>ID and name of the child group</returns>
        public abstract ConfigGroup GetConfigGroup(Guid parent, string name);

        /// <summary>
        /// Get key phrase (activation phrase) of Empirum client
        /// </summary>
        /// <remarks>Exceptions: OracleException</remarks>
        /// <param name="computerID">ID of computer</param>
        /// <returns>key phrase in string (null if not found)</returns>
        public abstract string GetKeyPhrase(int computerID);

        /// <summary>
        /// Fill data from database to Software (specific to database)
        /// </summary>
        /// <param name="soft">Software instance to fill</param>
        /// <param name="reader">Reader from which to get data</param>
        public abstract void FillSoftware(Software soft, DbDataReader reader);

        /// <summary>
        /// Returns statement for getting software data (with all columns)
        /// </summary>
        /// <returns>SQL statment</returns>
        public string GetSoftwareStatement()
        {
            // Category is a constant 0 column so that FillSoftware can read it like the others.
            // FillSoftware reads by column name, so these aliases must stay in step with it.
            return @"SELECT SoftwareID, PackageName, SoftwareName, Description, AllowUninstallation, Discontinue, 0 AS Category
FROM Software";
        }
    }
}
