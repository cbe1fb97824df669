<%@ Control Language="C#" Inherits="talnerex.Portal.WebUI.Wizards.AddDependency.StartPage" CodeBehind="StartPage.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.SPS.WebUI.Components.Controls.BoundControls" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<%@ Register TagPrefix="c2" Namespace="talnerex.SPS.WebUI.Components.Controls.DropDownLists" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<c1:TextBoxLink id="NecessaryCIItem" runat="server" />
<c1:TextBoxLink id="BackupCI" runat="server" />
<c2:DropDownPickupList id="CITypeList" runat="server" />
<c2:DropDownPickupList id="DependencyType" runat="server" />
<c2:DropDownPickupList id="Availabality" runat="server" />
<c2:DropDownPickupList id="PartialAvailabality" runat="server" />
