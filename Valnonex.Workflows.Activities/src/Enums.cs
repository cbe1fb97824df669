/*
 * Option enums for activity properties; YesNo maps Yes to 1 and No to 0.
 */
namespace Valnonex.Workflows.Activities
{
	using System.ComponentModel;
	using Valnonex.Workflows.Activities.Common;

	public enum ConvertDirection
	{
		FromHtmlToPlainText,
		FromPlainTextToHtml
	}
	public enum YesNo
	{
		[Description("Yes")]
		Yes = 1,

		[Description("No")]
		No = 0
	}
}	
