<%@ Page Language="C#" MasterPageFile="~/admin/master/window.master" Inherits="Sysazo.Lemoon.Admin.TinyMCE.Plugins.LemoonImage.Default" %>
<%@ Import Namespace="System.Linq" %>
<%@ Import Namespace="Sysazo.Lemoon.Helpers" %>
<%@ Import Namespace="Sysazo.Lemoon.Properties" %>
<asp:Content ContentPlaceHolderID="head" runat="server">
    <script>
        // the crop box over the preview (LemoonCrop.Ratio: image pixels per preview pixel) gives the cropped size
        $(function () {
            var box = $('#cropbox');
            var size = function () {
                $('#width').val(Math.round(box.width() * LemoonCrop.Ratio));
                $('#height').val(Math.round(box.height() * LemoonCrop.Ratio));
            };
            box.css({ left: LemoonCrop.X / (LemoonCrop.Ratio || 1), top: LemoonCrop.Y / (LemoonCrop.Ratio || 1) });
            box.draggable({ containment: 'parent' }).resizable({ containment: 'parent', stop: size });
            $('#crop').change(function () { box.toggle(this.checked); if (this.checked) size(); });
        });

        // hands the image to the editor's image plugin: the cropped thumbnail when crop is checked
        function insertImage() {
            var value = function (id) { return $('#' + id).val() || null; };
            var src = value('src');
            if ($('#crop').is(':checked')) {
                var box = $('#cropbox'), r = LemoonCrop.Ratio, p = box.position();
                src = $('#thumblink').val().replace('XxY-0x0', Math.round(p.left * r) + 'x' + Math.round(p.top * r) + '-' + Math.round(box.width() * r) + 'x' + Math.round(box.height() * r));
            }
            var css = $.trim((value('class') || '') + ' ' + value('align'));
            parent.tinymce.activeEditor.windowManager.getParams().insert({ src: src, alt: value('alt') || '', 'class': css, width: value('width'), height: value('height') });
            return false;
        }
    </script>
</asp:Content>
<asp:Content ContentPlaceHolderID="topmenu" runat="server">
    <admin:Menu ID="sitemenu" runat="server" CssClass="site" />
    <div class="search">
        <input type="text" id="q" value="<%: Query %>" onkeydown="if (event.keyCode == 13) return LemoonPicker.Search('default.aspx?<%: ToQueryString(Params) %>', this.value);" />
        <a href="#" onclick="return LemoonPicker.Search('default.aspx?<%: ToQueryString(Params) %>', $('#q').val());"><%: Resources.Search %></a>
    </div>
</asp:Content>
<asp:Content ContentPlaceHolderID="content" runat="server">
    <% if (Tab == "props") { %>
    <% if (SelectedContent != null && !_hideCrop) { %>
    <div class="crop">
        <img src="<%: GetThumb(SelectedContent, 0, _cropThumbHeight) %>" alt="" />
        <div id="cropbox" style="display: none"></div>
    </div>
    <div class="field"><input type="checkbox" id="crop" /> <label for="crop">Crop</label></div>
    <input type="hidden" id="thumblink" value="<%: GetThumbLink(SelectedContent) %>" />
    <% } %>
    <div class="field"><label for="src">Address</label><input type="text" id="src" value="<%: Src %>" /></div>
    <div class="field"><label for="alt">Alternative text</label><input type="text" id="alt" value="<%: Alt %>" /></div>
    <div class="field"><label for="align">Align</label>
        <select id="align">
            <% foreach (var align in new[] { "align-none", "align-left", "align-right" }) { %>
            <option value="<%: align %>"<%= Align == align ? " selected=\"selected\"" : "" %>><%: align.Substring(6) %></option>
            <% } %>
        </select>
    </div>
    <div class="field"><label for="class">Class</label><input type="text" id="class" value="<%: Class %>" /></div>
    <div class="field"><label for="width">Width</label><input type="text" id="width" value="<%: Width %>" /></div>
    <div class="field"><label for="height">Height</label><input type="text" id="height" value="<%: Height %>" /></div>
    <div class="buttons">
        <a class="button" href="#" onclick="return insertImage();"><span><%: Resources.InsertFile %></span></a>
        <a class="link" href="#" onclick="parent.tinymce.activeEditor.windowManager.close(); return false;"><%: Resources.Cancel %></a>
    </div>
    <% } else if (Tab == "upload") { %>
    <admin:FolderField ID="destination" runat="server" Label="<%$ LemoonResources:Folder %>" />
    <admin:UploadField ID="file" runat="server" Label="<%$ LemoonResources:File %>" />
    <lemoon:TextField ID="description" runat="server" Label="Description" />
    <div class="buttons">
        <admin:Button ID="upload" runat="server" Text="<%$ LemoonResources:Upload %>" OnClick="Upload_Click" />
    </div>
    <% } else { %>
    <% if (Tab == "browse") { %>
    <div class="picker-tree"><admin:TreeView ID="tree" runat="server" /></div>
    <% } %>
    <div class="picker-list">
        <ul class="items <%: View %>">
            <% foreach (var item in Files) { %>
            <li><a href="default.aspx?<%: ToQueryString(Params.Where(x => x.Key != "tab" && x.Key != "src"), "tab", "props", "src", GetLink(item)) %>"><% if (View != "details") { %><img src="<%: GetThumb(item, 100) %>" alt="" /><% } %><span class="title"><%: ContentHelper.MenuTitle(item) %></span></a></li>
            <% } %>
        </ul>
        <% if (Files.Count == 0) { %><p class="noresults"><%: Resources.NoResults %></p><% } %>
    </div>
    <% if (Tab == "result") { %>
    <admin:PageNumbers ID="pagenumbers2" runat="server" /><admin:PageSizer ID="pagesizer2" runat="server" />
    <% } else { %>
    <admin:PageNumbers ID="pagenumbers" runat="server" /><admin:PageSizer ID="pagesizer" runat="server" />
    <% } %>
    <% } %>
</asp:Content>
