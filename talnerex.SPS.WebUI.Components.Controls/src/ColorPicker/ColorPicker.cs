/*
 * Adds the color picker's client scripts and its initialization block to a page through two static
 * helpers that the caller invokes with the page.
 */
using System;
using System.Web.UI;
using talnerex.SPS.WebUI.Components.Logic;


namespace talnerex.SPS.WebUI.Components.Controls.ColorPicker
{
	/// <summary>
	/// Summary description for ColorPicker.
	/// </summary>
	public class ColorPicker
	{

		public static void RegisterScriptFiles(Page page)
		{
            ScriptHelper.RegisterScriptFile(page, "/SPS/Controls/ColorPicker/colorPicker.js", false);
            ScriptHelper.RegisterScriptFile(page, "/SPS/Controls/ColorPicker/colorPicker_ie.js", false);
		}

		/// <summary>
		/// Registers the script block used to initialize colorpicker.
		/// </summary>
		public static void RegisterInitScript(Page page, Type type)
		{
			// The block carries its own script tags and is keyed by type plus
			// "InitializingColorPicker", so a second call with the same type adds nothing more.
			page.ClientScript.RegisterClientScriptBlock(type, "InitializingColorPicker", "<script>iged_init('ctl02|ctl02_tw||ctl02_tb|',\"|BeforeAction|AfterAction|PressKeyDown||||preview.html|s.fontFamily='sans-serif';s.fontSize='8pt';s.color='black';|0|0|11|5|2\",'|||#C1D2EE|||#98B5E2|||#C1D2EE||','/SPS/_Common/Ig/Images/htmleditor/dropdown.gif|/SPS/_Common/Ig/Images/htmleditor/dropdown_over.gif|/SPS/_Common/Ig/Images/htmleditor/dropdown_down.gif|#316AC5|white','|#ECE9D8|#000090|solid|1px|sans-serif|8pt|black|/SPS/_Common/Ig/Images/htmleditor/x.gif|#0055E5|sans-serif|8pt|white');</script>");
		}
	}
}
