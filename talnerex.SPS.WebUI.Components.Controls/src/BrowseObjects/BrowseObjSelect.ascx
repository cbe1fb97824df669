<%@ Control Language="C#" Inherits="talnerex.SPS.WebUI.Components.Controls.BrowseObjects.BrowseObjSelect" CodeBehind="BrowseObjSelect.ascx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.SPS.WebUI.Components.Controls.BoundControls" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<c1:FragmentGridStandardQuery id="_LookupGrid" runat="server" />
<div id="emptyCaption" runat="server"></div>
<div id="SelectedObjectsCtrl" runat="server"></div>
