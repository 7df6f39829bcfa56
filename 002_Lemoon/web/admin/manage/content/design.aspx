<%@ Page Language="C#" MasterPageFile="~/admin/master/main.master" Inherits="Sysazo.Lemoon.Admin.Manage._Content.Design" %>
<asp:Content ContentPlaceHolderID="head" runat="server">
    <script src="<%= ResolveUrl("~/admin/js/lemoon.designer.js") %>"></script>
</asp:Content>
<asp:Content ContentPlaceHolderID="content" runat="server">
    <div id="designer">
        <fieldset class="settings">
            <input type="hidden" id="setting_name" name="setting_name" value="<%= Server.HtmlEncode(_name) %>" />
            <input type="hidden" id="setting_namespace" name="setting_namespace" value="<%= Server.HtmlEncode(_namespace) %>" />
            <div class="field"><label for="setting_displayname">Name</label><input type="text" id="setting_displayname" name="setting_displayname" value="<%= Server.HtmlEncode(_displayName) %>" /></div>
            <div class="field"><label for="setting_description">Description</label><input type="text" id="setting_description" name="setting_description" value="<%= Server.HtmlEncode(_description) %>" /></div>
            <div id="labelPlacement" runat="server" class="field">
                <label for="setting_alignment">Label placement</label>
                <select id="setting_alignment" name="setting_alignment">
                    <option value="top"<%= _alignment == "left" ? "" : " selected=\"selected\"" %>>Top</option>
                    <option value="left"<%= _alignment == "left" ? " selected=\"selected\"" : "" %>>Left</option>
                </select>
            </div>
        </fieldset>
        <ul id="palette">
            <asp:Repeater ID="controls" runat="server" OnItemDataBound="controls_ItemDataBound">
                <ItemTemplate><asp:Literal ID="item" runat="server" /></ItemTemplate>
            </asp:Repeater>
        </ul>
        <ul id="stage" class="<%= _stageClass %>">
            <asp:Repeater ID="fields" runat="server" OnItemDataBound="fields_ItemDataBound">
                <ItemTemplate><asp:Literal ID="l" runat="server" /></ItemTemplate>
            </asp:Repeater>
        </ul>
        <fieldset id="fieldproperties" style="display:none">
            <div class="field"><label for="prop_label">Label</label><input type="text" id="prop_label" data-key="label" /></div>
            <div class="field"><label for="prop_id">ID</label><input type="text" id="prop_id" data-key="id" /></div>
            <div class="field"><label for="prop_description">Description</label><input type="text" id="prop_description" data-key="description" /></div>
            <div id="exportTitle" runat="server" class="field"><label for="prop_exporttitle">Export title</label><input type="text" id="prop_exporttitle" data-key="exporttitle" /></div>
            <div id="alignment" runat="server" class="field">
                <label for="prop_alignment">Label placement</label>
                <select id="prop_alignment" data-key="alignment"><option value=""></option><option value="top">Top</option><option value="left">Left</option></select>
            </div>
            <div id="layoutCss" runat="server" class="field"><label for="prop_layout">Layout</label><select id="prop_layout" data-key="layout"></select></div>
            <div id="cssName" runat="server" class="field"><label for="prop_cssclass">CSS class</label><input type="text" id="prop_cssclass" data-key="cssclass" /></div>
            <div id="showForDisplay" runat="server" class="field"><label for="prop_showfordisplay">Show for display</label><input type="checkbox" id="prop_showfordisplay" data-key="showfordisplay" /></div>
            <div id="showForEdit" runat="server" class="field"><label for="prop_showforedit">Show for edit</label><input type="checkbox" id="prop_showforedit" data-key="showforedit" /></div>
            <div id="designproperties"></div>
        </fieldset>
        <div class="clear"></div>
        <div class="buttons">
            <admin:HtmlButton ID="save" runat="server" Text="<%$ LemoonResources:Save %>" OnClientClick="LemoonDesigner.Save(); return false;" />
            <admin:Anchor ID="cancel" runat="server" Text="<%$ LemoonResources:Cancel %>" HRef="~/admin/manage/content/default.aspx" />
        </div>
    </div>
    <admin:Popup ID="popup" runat="server" CssClass="popup htmleditor" style="display:none">
        <admin:TinyMCE ID="html" runat="server" />
        <div class="buttons">
            <a href="javascript:void(0);" onclick="LemoonDesigner.SaveHtml(); return false;"><asp:Localize ID="Localize1" runat="server" Text="<%$ LemoonResources:Save %>" /></a>
            <a id="cancelPopup" runat="server" href="javascript:void(0);"><asp:Localize ID="Localize2" runat="server" Text="<%$ LemoonResources:Cancel %>" /></a>
        </div>
        <p class="description"><asp:Localize ID="Localize3" runat="server" Text="<%$ LemoonResources:EditHtmlText %>" /></p>
    </admin:Popup>
</asp:Content>
