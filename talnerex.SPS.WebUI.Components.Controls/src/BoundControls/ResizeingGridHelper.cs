/*
 * Emits client script that resizes a grid to fit its container panel. Register adds a shared
 * script file and two blocks keyed by the grid id, so each grid's blocks are registered once per
 * page. The first block calls RegisterResizeingGrid on DOMContentLoaded and again after every
 * partial postback. The second, run only under Internet Explorer, resizes the grid whenever a
 * dialog content container raises its resize events.
 */
using System;
using System.Web.UI;

using talnerex.SPS.WebUI.Components.Logic;

namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
	class ResizeingGridHelper
	{
		private readonly Page _page;
		private readonly Type _type;
		private readonly string _containerId;
		private readonly string _gridId;
		private readonly bool _percentageHeight;

		public ResizeingGridHelper(Page page, Type type, string containerId, string gridId, bool percentageHeight)
		{
			_page = page;
			_type = type;
			_containerId = containerId;
			_gridId = gridId;
			_percentageHeight = percentageHeight;
		}

		/// <summary>
		/// In both script blocks {0} is the container id, {1} the grid id and {2} the percentage
		/// flag as lowercase true or false.
		/// </summary>
		public virtual void Register()
		{
			ScriptHelper.RegisterScriptFile(_page, "/SPS/Controls/BoundControls/ResizeingGridHelper.js", false);

			_page.ClientScript.RegisterClientScriptBlock(_type, String.Format("panelGridContainerResize_{0}", _gridId), String.Format(@"
			if (typeof(window.addEventListener)!='undefined')
			{{
				function RegisterResizeingGrid_{0}()
				{{
					RegisterResizeingGrid('{0}');
					Sys.WebForms.PageRequestManager.getInstance().add_endRequest(function(){{RegisterResizeingGrid('{0}');}});
				}}
				
				window.addEventListener('DOMContentLoaded', RegisterResizeingGrid_{0}, false);
			}}", _containerId), true);

			// With a percentage height the grid follows the container, at least 85 pixels high, so
			// a 60 pixel container gives an 84 pixel grid; otherwise the grid is restored to the
			// height recorded in SPS.GridHeights on the first call. startResizeMainGrid hides the
			// container and collapses the grid before the dialog resizes.
			_page.ClientScript.RegisterClientScriptBlock(_type, String.Format("panelGridContainerIEResize_{0}", _gridId), String.Format(@"
			function startResizeMainGrid_{0}()
			{{
				var gridMain = document.getElementById('{1}_main');
				if (gridMain && gridMain.style.height.replace(""px"")!=""0"")
				{{
					$('#{0}').hide();
					gridMain.style.height = ""0px"";
				}}
			}}

			function resizeMainGrid_{0}(initialize)
			{{
				var SPS = window.SPS || {{}};
				SPS.GridHeights = SPS.GridHeights || {{}};

				var grid = $('#{1}_main');
				var gridHeight = grid.height();
				var percentageHeight = {2};
				if ((!percentageHeight) && (initialize)) {{
					SPS.GridHeights['{1}'] = gridHeight;
				}}
				var container = $('#{0}');
				var containerHeight = container.height();

				if (containerHeight != gridHeight) {{
					//check min grid height to avoid collapsing
					if (containerHeight < 85) {{
						containerHeight = 85;
					}}
					if (percentageHeight) {{
						grid.height(containerHeight - 1);
					}} else {{
						grid.height(SPS.GridHeights['{1}']);
					}}
				}}
				container.show();
			}}

			$(document).ready(
				function()
				{{
					if (GetUserAgent().MSIE == true)
					{{
						if (SPS!=null && typeof(SPS.DialogContentContainer)!='undefined')
						{{
							resizeMainGrid_{0}(true);
						}}
						else
						{{
							$('#{0}').show();
						}}

						if (SPS!=null && typeof(SPS.DialogContentContainer)!='undefined' && typeof(SPS.DialogContentContainer.ResizeHandler)!='undefined')	
						{{
							SPS.DialogContentContainer.ResizeHandler.addHandler(resizeMainGrid_{0});
						}}

						if (SPS!=null && typeof(SPS.DialogContentContainer)!='undefined' && typeof(SPS.DialogContentContainer.StartResizeHandler)!='undefined')	
						{{
							SPS.DialogContentContainer.StartResizeHandler.addHandler(startResizeMainGrid_{0});
						}}
					}}
				}} 
			);
			", _containerId, _gridId, _percentageHeight.ToString().ToLower()), true);
		}
	}
}
