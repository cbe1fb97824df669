/*
 * Declares a page class that derives from BaseWebForm and adds only an empty constructor, so all
 * of its behavior comes from the base form.
 */
using System.Web;
using System.Web.Configuration;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using talnerex.SPS.ApplicationController;
using talnerex.SPS.Config;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;
using talnerex.SPS.WebUI.Components.Controls.Error;
using talnerex.SPS.WebUI.Components.Forms;
using System.Data.SqlClient;

namespace talnerex.SPS.WebUI.Components.Controls.Error
{
	/// <summary>
	/// Summary description for ModalError.
	/// </summary>
	public class ModalError : BaseWebForm
	{
		public ModalError()
		{

		}
	}
}
