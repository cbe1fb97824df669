/*
 * Code-behind for the user profile page. Page_Load fills the option lists: languages, currencies,
 * mail signatures, page sizes and half-hour working times. OnLoadComplete then selects the loaded
 * profile's values, builds the details table, creates the user's upload folder if it is missing,
 * and emits a script mapping control IDs to client IDs. Changes come back as JSON through the Ajax
 * Save method, which updates the profile fetched with Guid.Empty, saves it and starts an
 * asynchronous alerting refresh; the reset button removes the profile and refreshes alerting the
 * same way.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;

using Ajax;
using Valnonex.BizLogic.Common.UserProfile;
using Valnonex.Contracts.Platform.Globalization;
using Valnonex.Web.UI.Controls;
using Valnonex.Web.UI.Controls.Utility;
using talnerex.SPS.Alerting.BizLogic;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility;
using talnerex.SPS.Utility.GlobalConfiguration;
using talnerex.SPS.WebUI.Components.Controls.ComboBoxes;
using talnerex.SPS.WebUI.Components.Forms;

namespace talnerex.SPS.WebUI.Components.Controls.Menues.FileMenu
{
	public partial class UserProfile : BaseWebForm
	{
		/// <summary>
		/// Prefix removed from photo URLs on save and passed to the client as imagesRoot.
		/// </summary>
		private const string ImagesRoot = "/SPS/Images/"; 
		/// <summary>
		/// Spacing of the working-time choices; 30 minutes gives 48 entries, from 00:00 to 23:30.
		/// </summary>
		private readonly TimeSpan WorkingHoursStep = TimeSpan.FromMinutes(30);

		[AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
		public void Save(string data)
		{
			var upData = JavaScriptSerializerFactory.GetJsonSerializer().GetJsonData<UserProfileInfo>(data);
			var up = UserProfileManager.Instance.GetUserProfile(Guid.Empty);
			up.LanguageID = upData.LanguageID;
			up.Currency = upData.Currency;
			up.MailLanguageID = upData.MailLanguageID;
			// An empty Guid, which is the value of the default first signature entry, clears the
			// signature.
			up.SignatureID = upData.MailSignature != Guid.Empty ? (Guid?)upData.MailSignature : null;
			up.GridPageSize = upData.GridPageSize;
			up.WorkingDayStart = upData.WorkingDayStart;
			up.WorkingDayEnd = upData.WorkingDayEnd;
			// A photo value that still contains the photo handler URL means the photo was not
			// changed, so PhotoUrl is left alone. Otherwise the images root prefix is removed, for
			// example /SPS/Images/Users/x/me.png is stored as Users/x/me.png.
			if (!upData.UserPhoto.Contains(UserProfileManager.UserPhotoHandlerUrl))
			{
				var photoUrl = upData.UserPhoto;
				if (photoUrl.StartsWith(ImagesRoot))
				{
					photoUrl = photoUrl.Substring(ImagesRoot.Length);
				}
				up.PhotoUrl = photoUrl;
			}

			up.Save();
			AlertingInvalidateCurrentUser();
		}

		private IEnumerable<LanguageInfo> SupportedLanguages
		{
			get { return GlobalConfigurationProvider.Instance.GlobalConfiguration.CultureConfiguration.ConsoleSupportLanguages; }
		}

		private IEnumerable<LanguageInfo> SupportedMailLanguages
		{
			get { return GlobalConfigurationProvider.Instance.GlobalConfiguration.CultureConfiguration.MailSupportedLanguages; }
		}

		private void InitControls()
		{
			// Each item's value is the encoded ID_language_culture string that FillControls
			// selects by, and each flag image is switched to its 24x24 variant.
			Language.ImagedComboBoxItems = SupportedLanguages.Select(language => new ImagedComboBoxItem(AdjustFlagImage(language.FlagImagePath), language.Name, EncodeLanguage(language)));
			var currencies =
				GlobalConfigurationProvider.Instance.GlobalConfiguration.ActiveCurrencies.Select(
					currency => new ListItem(currency.CurrencyName, currency.CurrencyCode));
			Currency.Items.Clear();
			Currency.Items.AddRange(currencies.ToArray());

			MailLanguage.ImagedComboBoxItems = SupportedMailLanguages.Select(language => new ImagedComboBoxItem(AdjustFlagImage(language.FlagImagePath), language.Name, EncodeLanguage(language)));
			
			BindMailSignature();

			// The list stays ascending, which FillControls relies on to find where to insert a
			// size that is not in the list.
			var pageSizeValues = new[] {10, 25, 50, 75, 100}.OrderBy(value => value);
			ResultsPerPage.Items.Clear();
			foreach (int pageSizeValue in pageSizeValues)
			{
				ResultsPerPage.Items.Add(pageSizeValue.ToString());
			}

			WorkingDayStart.Items.Clear();
			WorkingDayEnd.Items.Clear();
			// Values are TimeSpan strings such as 08:30:00 shown as 08:30; the loop stops before
			// 24 hours.
			for (var workingHourValue = TimeSpan.Zero; workingHourValue.TotalHours < 24; workingHourValue += WorkingHoursStep)
			{
				WorkingDayStart.Items.Add(new ListItem(workingHourValue.ToString("hh\\:mm"), workingHourValue.ToString()));
				WorkingDayEnd.Items.Add(new ListItem(workingHourValue.ToString("hh\\:mm"), workingHourValue.ToString()));
			}

			btnReset.Text = GetPageString("ResetButton.Text");
		}

		private static string AdjustFlagImage(string path)
		{
			// Example: flags/16x16/de.png becomes flags/24x24/de.png; a null or empty path is
			// returned unchanged.
			return !string.IsNullOrEmpty(path) ? path.Replace("16x16", "24x24") : path;
		}

		private void BindMailSignature()
		{
			var mailSignatureClassId = SPSDataEngineSchemaReader.ClassGetIDFromName(this.MailSignature.DataMember);
			// This user ID fills the {0} placeholder of both restriction expressions.
			Guid loggedUserid = Security.SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;

			//restricections expresions which logged user is a part of
			var restrictedUsersExpresion =
				"EXISTS( Subquery([SchemaRelation-SVMEmailSignatureClassBase2SPSUserClassBase] as sub, sub.ID, " +
				"sub.RestrictedUsers=base.ID AND EXISTS(Subquery([SPSUserClassBase] as user, user.ID, user.ID=sub.AllowedEmailSignatures AND user.ID='{0}'))))";

			var restrictedRolesExpresion =
				"EXISTS( Subquery([SchemaRelation-SVMEmailSignatureClassBase2SPSScRoleClassBase] as sub, sub.ID, " +
					"sub.RestrictedRoles=base.ID AND EXISTS(Subquery([SPSScRoleClassBase] as rol, rol.ID, " +
						"rol.ID=sub.AllowedEmailSignatures AND EXISTS(Subquery([SchemaRelation-SPSSecurityClassRole2SPSUserClassBase] as sub1, sub1.ID, " +
							"sub1.Members=rol.T(SPSSecurityClassRole).ID AND sub1.MemberOf='{0}'))))))";

			// A signature is listed when UsedInSendMail is 1, its state value equals 3010, and it
			// is either unrestricted or restricted to this user directly or through one of the
			// user's roles.
			string wherePart = string.Format("UsedInSendMail = 1 AND T(SPSCommonClassBase).State.Value = 3010 AND (Restricted=0 OR {0} OR {1})",
							string.Format(restrictedUsersExpresion, loggedUserid),
							string.Format(restrictedRolesExpresion, loggedUserid));
				
			MailSignature.DataSource = ObjectBroker.GetQueryFragmentList(
				mailSignatureClassId,
				wherePart,
				null).FragmentListDataSet;
			MailSignature.DataBind();
			// The default entry is inserted after DataBind, so binding does not remove it; Save
			// turns its Guid.Empty value into no signature.
			MailSignature.Items.Insert(0, new ListItem(GetPageString("MailSignature.Default"), Guid.Empty.ToString()));
		}

		private string EncodeLanguage(LanguageInfo language)
		{
			// Example: language name de and culture name de-DE give <ID>_de_de-DE.
			return string.Format("{0}_{1}_{2}", language.ID, language.Language.Name, language.Culture.Name);
		}

		private void FillControls()
		{
			var userProfile = UserProfileManager.Instance.LoadUserProfile(Guid.Empty);
			Language.SelectedValue = EncodeLanguage(userProfile.ConsoleLanguage);
			Currency.SelectedValue = userProfile.Currency;
			MailLanguage.SelectedValue = EncodeLanguage(userProfile.MailLanguage);
			if (userProfile.SignatureID.HasValue)
			{
				MailSignature.SelectedValue = userProfile.SignatureID.ToString();
			}
			// Selects the entry equal to the saved page size, and when none matches inserts the
			// size after every smaller entry. Example: a saved size of 30 against 10, 25, 50, 75,
			// 100 counts two smaller values and is inserted at index 2, before 50.
			var currentPageSize = userProfile.GridPageSize;
			var insertionPointSet = false;
			int insertionPoint = 0;
			foreach (ListItem pageSize in ResultsPerPage.Items)
			{
				// Every entry is deselected first, so at most one item ends up selected.
				pageSize.Selected = false;
				if (!insertionPointSet)
				{
					var pageSizeValue = int.Parse(pageSize.Value);
					if (pageSizeValue == currentPageSize)
					{
						pageSize.Selected = true;
						insertionPointSet = true;
					}
					else if (pageSizeValue < currentPageSize)
					{
						insertionPoint++;
					}
				}
			}
			if (!insertionPointSet)
			{
				ResultsPerPage.Items.Insert(insertionPoint, new ListItem(currentPageSize.ToString()) { Selected = true });
			}

			WorkingDayStart.SelectedValue = userProfile.WorkingDayStart;
			WorkingDayEnd.SelectedValue = userProfile.WorkingDayEnd;

			// The photo always points at the handler URL, which is also how Save recognizes an
			// unchanged photo.
			UserPhoto.ImageUrl = UserProfileManager.UserPhotoHandlerUrl;

			var sb = new StringBuilder();
			sb.Append(@"<table>");
			sb.AppendFormat("<caption>{0}</caption>", userProfile.Username.HtmlEncode());
			sb.Append(@"<colgroup><col></colgroup>");
			sb.AppendFormat("<tr><td>{0}:</td><td>{1}</td></tr>", GetPageString("DetailsTable.PositionHeader"), userProfile.Position.HtmlEncode());
			sb.AppendFormat("<tr><td>{0}:</td><td>{1}</td></tr>", GetPageString("DetailsTable.EMailHeader"), userProfile.MailAddress.HtmlEncode());
			sb.Append("</table>");
			DetailsTable.InnerHtml = sb.ToString();

			// The upload folder under the images root is created if it is missing, and its
			// relative path reaches the client through a hidden field.
			var userUploadPath = UserProfileManager.GetUserImageFolder(userProfile.UserID);
			var userUploadDir = new DirectoryInfo(Server.MapPath(ImagesRoot + userUploadPath));
			if (!userUploadDir.Exists) userUploadDir.Create();
			UserPhotoUploadFolder.Value = userUploadPath;

			// The client gets a map from each control's server ID to its client ID, such as
			// 'Currency': '<client id>'.
			var dataControls = new Control[] { Language,  Currency,  MailLanguage, MailSignature,  ResultsPerPage, WorkingDayStart, WorkingDayEnd, UserPhoto};
			var script = new StringBuilder();
			script.AppendLine("var dataControls = {");
			script.AppendLine(string.Join(", ", dataControls.Select(ctrl => string.Format("'{0}': '{1}'", ctrl.ID, ctrl.ClientID))));
			script.AppendLine("};");
			script.AppendFormat("var imagesRoot = '{0}';", ImagesRoot);script.AppendLine();
			script.AppendFormat("var defaultPhotoUrl = '{0}';", userProfile.DefaultPhotoUrl);script.AppendLine();
			script.AppendFormat("var resetUserProfileConfirmation = '{0}';", GetPageString("Reset.Confirm").JavaScriptStringEncode(false));script.AppendLine();
			ClientScript.RegisterStartupScript(GetType(), "VariablesInitialization", script.ToString(), true);
		}

		/// <summary>
		/// Shape of the JSON that Save receives from the client.
		/// </summary>
		[DataContract]
		protected class UserProfileInfo
		{
			[DataMember]
			public Guid LanguageID { get; set; }

			[DataMember]
			public string Currency { get; set; }

			[DataMember]
			public Guid MailLanguageID { get; set; }

			[DataMember]
			public int MailContentType { get; set; }

			[DataMember]
			public Guid MailSignature { get; set; }

			[DataMember]
			public int GridPageSize { get; set; }

			[DataMember]
			public string WorkingDayStart { get; set; }

			[DataMember]
			public string WorkingDayEnd { get; set; }

			[DataMember]
			public string UserPhoto { get; set; }
		}

		protected override void OnInit(EventArgs e)
		{
			// Makes this page's AjaxMethod members, such as Save, callable from the client.
			Ajax.Utility.RegisterTypeForAjax(typeof(UserProfile));
			base.OnInit(e);
		}

		protected void Page_Load(object sender, EventArgs e)
		{
			try
			{
				// Errors while filling the lists are shown as a startup alert instead of failing
				// the page.
				InitControls();
			}
			catch (Exception ex)
			{
				RegisterStartupAlert(ex);
			}
		}

		/// <summary>
		/// Runs after Page_Load, so the profile values selected here replace the selections from
		/// any posted data.
		/// </summary>
		protected override void OnLoadComplete(EventArgs e)
		{
			base.OnLoadComplete(e);
			FillControls();
			RegisterGlobalVariable("IncorrectWorkingHoursError", GetPageString("IncorrectWorkingHoursError.Message"));
		}

		protected void btnReset_Click(object sender, EventArgs e)
		{
			UserProfileManager.Instance.RemoveAll(Guid.Empty);
			AlertingInvalidateCurrentUser();
		}

		private static void AlertingInvalidateCurrentUser()
		{
			// InvalidateUser runs asynchronously through BeginInvoke with no callback, so the
			// request does not wait for it.
			new Action<Guid>(Alert.InvalidateUser).BeginInvoke(SPS.Security.SpsIdentity.Current.UserObjectID, null, null);
		}
	}
}
