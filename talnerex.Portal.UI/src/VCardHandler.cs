/*
 * Answers a request for one address-book entry with a vCard download. It reads the entry type and
 * id from the request, loads the matching row through a fragment request and maps its columns onto
 * a vCard. It then writes the bytes from VCardHelper under a file name from GetFileName. A missing
 * or non-numeric Type, an empty EntryID or no matching row ends the request with nothing written.
 */
using System;
using System.Data;
using System.Web;
using Valnonex.Contracts.Platform.Data.AddressBook;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility;

namespace talnerex.Portal.UI
{
    public class VCardHandler : IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {
            string typeStr = context.Request.Params["Type"];
            int typeInt;
            // Type must parse as an integer; it is then cast to ContactType, which selects the
            // class name and extra columns to load.
            if (!int.TryParse(typeStr, out typeInt))
                return;

            string entryId = context.Request.Params["EntryID"];
            if (string.IsNullOrEmpty(entryId))
                return;

            ContactType type = (ContactType) typeInt;

            string additionalColumns = SearchManager.GetAdditionalColumnsByEntryType(type);

            FragmentRequestBase request = new FragmentRequestBase(SearchManager.GetClassName(type), ColumnSelectOption.ListDetailedView, additionalColumns);
            // Single quotes in the id are doubled so the value stays within the quoted literal.
            request.Where = $"ID = '{entryId.Replace("'", "''")}'";
            request.SuppressSecurityColumns = true;
            request.SuppressTypeIDHelperColumn = true;
            request.Load();

            // Only the first row is used.
            if (request.DataSet.Tables[0].Rows.Count == 0)
                return;

            DataRow card = request.DataSet.Tables[0].Rows[0];
            // ParseString turns null or missing values into empty strings; FullName is not set, so
            // the file name comes from LastName or FirstName.
            vCard vCard = new vCard()
            {
                FirstName = ConvertHelper.ParseString(card["FirstNameExt"], string.Empty),
                LastName = ConvertHelper.ParseString(card["LastNameExt"], string.Empty),
                Organization = ConvertHelper.ParseString(card["CompanyExt"], string.Empty),
                JobTitle = ConvertHelper.ParseString(card["PositionExt"], string.Empty),
                StreetAddress = ConvertHelper.ParseString(card["Street"], string.Empty),
                City = ConvertHelper.ParseString(card["City"], string.Empty),
                CountryName = ConvertHelper.ParseString(card["Country"], string.Empty),
                Zip = ConvertHelper.ParseString(card["ZIP"], string.Empty),
                BusinessPhone = ConvertHelper.ParseString(card["PhoneNumber"], string.Empty),
                MobilePhone = ConvertHelper.ParseString(card["CellPhoneNumber"], string.Empty),
                HomePhone = ConvertHelper.ParseString(card["HomeNumber"], string.Empty),
                Email = ConvertHelper.ParseString(card["EMailExt"], string.Empty),
                HomePage = ConvertHelper.ParseString(card["Website"], string.Empty)
            };
            
            string fileName = VCardHelper.GetFileName(vCard);

            // Clears anything already buffered before the vCard headers and body are written.
            context.Response.Clear();
            context.Response.ContentType = "text/vcard";
            context.Response.AppendHeader("content-disposition", "inline; filename=" + fileName);

            // The Picture column is passed as the photo path and is used only when it is
            // non-empty.
            byte[] vCardContent = VCardHelper.GetVCard(vCard, ConvertHelper.ParseString(card["Picture"], string.Empty));
            context.Response.OutputStream.Write(vCardContent, 0, vCardContent.Length);

            // Ends the response so nothing further is appended after the card bytes.
            context.Response.End();
        }

        /// <summary>
        /// Returning false means ASP.NET does not reuse this handler instance for another request.
        /// </summary>
        public bool IsReusable
        {
            get { return false; }
        }
    }
}
