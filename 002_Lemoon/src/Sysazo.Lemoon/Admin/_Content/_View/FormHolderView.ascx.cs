/*
 * Shows a form holder's settings (body, chosen form, e-mail sender, recipient and subject,
 * redirect target, validation group) and lists the submitted results stored as its direct
 * children. OnInit resolves the form's content type and reads the search phrase and language mode
 * from the query string. It then builds the table header from the form's persisted fields and
 * calls LoadChildren, which binds one page of results to the repeater; items_ItemDataBound builds
 * each row. The Excel export and the bulk removal rerun the same child query without paging, so
 * they act on every result matching the current phrase and language filter.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Sysazo.Core.Collections;
using Sysazo.Core.Helpers;
using Sysazo.Core.Model;
using Sysazo.Core.Search;
using Sysazo.Core.Security;
using Sysazo.Core.Services;
using Sysazo.Lemoon.Helpers;
using Sysazo.Lemoon.Modules.FormModule;
using Sysazo.Lemoon.Web.UI.Admin;
using Sysazo.Lemoon.Web.UI.Admin.WebControls;
using Sysazo.Lemoon.Web.UI.WebControls;
using Sysazo.Lemoon.Properties;
using Content = Sysazo.Core.Model.Content;

namespace Sysazo.Lemoon.Admin._Content._View
{
    public class FormHolderView : ViewContentBase
    {
        /// <summary>
        /// Shown as the selected form and used as the export file name; it stays "Unknown" when the
        /// holder has no form ID or its content type is not found.
        /// </summary>
        private string _displayName = "Unknown";
        private string _query;
        /// <summary>
        /// Always overwritten in OnInit from the "t" query parameter before any query reads it.
        /// </summary>
        private LanguageMode _languageMode = LanguageMode.AllTranslations;
        /// <summary>
        /// Null when no form is chosen or its type is not found; LoadChildren then lists nothing,
        /// and ExportToExcel writes only the opening, header row and closing.
        /// </summary>
        private ContentType _formContentType;

        protected global::Sysazo.Lemoon.Web.UI.WebControls.LabelField body;
        protected global::Sysazo.Lemoon.Web.UI.WebControls.LabelField selectedForm;
        protected global::Sysazo.Lemoon.Web.UI.WebControls.LabelField sender;
        protected global::Sysazo.Lemoon.Web.UI.WebControls.LabelField recipient;
        protected global::Sysazo.Lemoon.Web.UI.WebControls.LabelField subject;
        protected global::Sysazo.Lemoon.Web.UI.WebControls.LabelField redirectTo;
        protected global::Sysazo.Lemoon.Web.UI.WebControls.LabelField validationGroup;
        protected global::System.Web.UI.HtmlControls.HtmlAnchor currentLanguage;
        protected global::System.Web.UI.HtmlControls.HtmlAnchor allLanguages;
        protected global::System.Web.UI.WebControls.TextBox phrase;
        protected global::System.Web.UI.HtmlControls.HtmlTableRow thead;
        protected global::System.Web.UI.HtmlControls.HtmlTableCell tfoot;
        protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.BulkButton export;
        protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.BulkButton removeAll;
        protected global::System.Web.UI.WebControls.Repeater items;
        protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.PageNumbers pagenumbers;
        protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.PageSizer pagesizer;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            // Each cast to FormHolder in this method throws if the current content is of another
            // type.
            if (!string.IsNullOrEmpty(((FormHolder)Content).FormContentID))
            {
                _formContentType = ContentTypeService.Get(((FormHolder)Content).FormContentID);

                if (_formContentType != null)
                {
                    // Falls back to the type's Name when DisplayName is empty, e.g. DisplayName ""
                    // and Name "ContactForm" shows "ContactForm".
                    _displayName = string.IsNullOrEmpty(_formContentType.DisplayName) ? _formContentType.Name : _formContentType.DisplayName;
                }
            }

            body.Value = ((FormHolder)Content).Body;
            selectedForm.Value = _displayName;
            sender.Value = ((FormHolder)Content).EmailSender;
            recipient.Value = ((FormHolder)Content).EmailReceiver;
            subject.Value = ((FormHolder)Content).EmailSubject;
            validationGroup.Value = ((FormHolder)Content).ValidationGroup;

            if (((FormHolder)Content).Redirect != null && ((FormHolder)Content).Redirect.Value != null)
            {
                var value = ((FormHolder)Content).Redirect.Value;
                // The title is HTML-encoded because it is placed into the anchor's markup as text.
                redirectTo.Value = string.Format("<a href=\"{0}\">{1}</a>", ContentHelper.AdminUrl(value), Server.HtmlEncode(value.Title));
            }

            // The phrase is kept in _query so listing, export and bulk removal all apply the same
            // text filter.
            _query = Request.QueryString["q"];
            if (!string.IsNullOrEmpty(_query))
            {
                this.phrase.Text = _query;
            }

            if (!Site.IsMultiLanguage)
            {
                this.allLanguages.Visible = false;
                this.currentLanguage.Visible = false;
            }

            // Only t=a selects all translations; any other value, or none, selects
            // LanguageMode.Always and highlights the current-language link.
            string type = Request.QueryString["t"];
            switch (type)
            {
                case "a":
                    this.allLanguages.Attributes.Add("class", "selected");
                    _languageMode = LanguageMode.AllTranslations;
                    break;
                default:
                    this.currentLanguage.Attributes.Add("class", "selected");
                    _languageMode = LanguageMode.Always;
                    break;
            }

            string url = string.Format("{0}?id={1}", base.ResolveUrl("~/admin/content/default.aspx"), Content.ID);
            // Both links keep the current phrase and differ only in t: empty for the current
            // language, "a" for all translations.
            currentLanguage.HRef = url + StringHelper.NamedFormat("&q={phrase}&t={language}", new { phrase = Server.UrlEncode(_query), language = "" });
            allLanguages.HRef = url + StringHelper.NamedFormat("&q={phrase}&t={language}", new { phrase = Server.UrlEncode(_query), language = "a" });
            // Pressing Enter (key code 13) in the phrase box navigates to this view with q set to
            // the box's text instead of posting back; returning false cancels the key's default
            // action. The URL carries no t, so the language mode falls back to the current
            // language. Doubled braces are format escapes for literal braces.
            phrase.Attributes["onkeydown"] = string.Format("if (event.keyCode == 13) {{ window.location.href = '{0}?id={1}&q=' + encodeURIComponent($('#{2}').val()); return false; }}",
                base.ResolveUrl("~/admin/content/default.aspx"), Content.ID, phrase.ClientID);

            export.Text = Resources.ExportToExcel;
            removeAll.Text = Resources.RemoveFormResults;
            removeAll.OnClientClick = string.Format("return window.confirm('{0}');", Resources.ConfirmRemoveFormResults);
            // Visibility depends on delete permission on the holder itself; removeAll_Click still
            // checks each result separately.
            removeAll.Visible = PermissionService.HasPermission(EntityType.Content, Content.ID, AccessMask.Delete);

            // A failed lookup is swallowed and handled like a missing form: no header columns are
            // built, no results are loaded, and export and removal are disabled.
            Content formContent = null;
            try
            {
                formContent = ServiceLocator.Get<Content>(((FormHolder)Content).FormContentID);
            }
            catch (Exception) { }

            if (formContent != null)
            {
                // Counts the field columns shown in the list; the loop below stops at four.
                int col = 0;
                HtmlTableCell th;

                th = new HtmlTableCell("th");
                th.InnerHtml = Resources.CreatedDate;
                thead.Controls.Add(th);

                foreach (PersistedField field in PersistanceHelper.GetPersistedFields(formContent))
                {
                    // Fields using the HtmlText, Label or ReadOnly templates get no column; the
                    // row builder and both export loops apply the same filter, which keeps cells
                    // under their headings.
                    if (field.Template != "HtmlText"
                        && field.Template != "Label"
                        && field.Template != "ReadOnly")
                    {
                        th = new HtmlTableCell("th");

                        string displayName;
                        if (!string.IsNullOrEmpty(field.ExportTitle))
                        {
                            // The heading uses ExportTitle first, then DisplayName, then Name.
                            displayName = field.ExportTitle;
                        }
                        else
                        {
                            displayName = string.IsNullOrEmpty(field.DisplayName) ? field.Name : field.DisplayName;
                        }
                        th.InnerHtml = displayName;
                        thead.Controls.Add(th);
                        col++;
                    }

                    // Checked after every field, so a form with six eligible fields shows only the
                    // first four here, while the export includes all six.
                    if (col == 4)
                        break;

                }

                th = new HtmlTableCell("th");
                th.Attributes["class"] = "actions";

                th.InnerHtml = Resources.Actions;
                thead.Controls.Add(th);

                // The footer spans the field columns plus the created-date and actions columns,
                // e.g. four field columns give a colspan of 6.
                tfoot.Attributes["colspan"] = (col + 2).ToString();

                // Results are bound only after the header exists, and only when the form content
                // was found.
                LoadChildren();
            }
            else
            {
                export.Enabled = false;
                removeAll.Enabled = false;
            }
        }

        protected void items_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            // Header, footer and separator items have no data item and are skipped.
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                var formContent = (Content)e.Item.DataItem;

                HtmlTableCell td;
                // The repeater template must contain a control with the ID "tableRow"; cells are
                // appended to it in header order.
                HtmlTableRow row = (HtmlTableRow)e.Item.FindControl("tableRow");

                // The same template filter and four-column cap as the header apply. Cells line up
                // only while each result's persisted fields come in the same order as the form's.
                short col = 0;

                td = new HtmlTableCell("td");

                HtmlAnchor link = new HtmlAnchor();
                // The first cell links to the result's own admin page and shows its creation date.
                link.HRef = "~/admin/content/default.aspx?id=" + formContent.ID;
                link.InnerHtml = DateHelper.ToText(formContent.Created);

                td.Controls.Add(link);
                row.Controls.Add(td);

                foreach (var field in PersistanceHelper.GetPersistedFields(formContent))
                {
                    if (field.Template != "HtmlText"
                        && field.Template != "Label"
                        && field.Template != "ReadOnly")
                    {
                        td = new HtmlTableCell("td");

                        string value = string.Empty;

                        // List templates join their selected strings, so ["Red","Blue"] becomes
                        // "Red, Blue", and a value of another type leaves the cell empty. Select,
                        // Radio and every other template use ToString, and null gives an empty
                        // cell.
                        switch (field.Template)
                        {
                            case "CheckBoxList":
                            case "SelectMany":
                                if (field.Value is List<string>)
                                {
                                    value = string.Join(", ", (field.Value as List<string>).ToArray());
                                }
                                break;
                            case "Select":
                            case "Radio":
                                if (field.Value != null)
                                {
                                    value = field.Value.ToString();
                                }

                                break;
                            default :
                                value = field.Value != null ? field.Value.ToString() : string.Empty;
                                break;
                        }

                        // InnerText puts the submitted value into the cell as text rather than as
                        // markup.
                        td.InnerText = value;
                        row.Controls.Add(td);
                        col++;
                    }

                    if (col == 4)
                        break;
                }

                td = new HtmlTableCell("td");
                td.Attributes["class"] = "actions";

                // The trash link appears only for results the user may delete. Its onclick asks
                // for confirmation, then calls deleteContent with the result's ID and admin URL.
                if (PermissionService.HasPermission(EntityType.Content, formContent.ID, AccessMask.Delete))
                {
                    td.InnerHtml = string.Format("<a id=\"delete\" runat=\"server\" href=\"javascript:void(0);\" onclick=\"{0}\" title=\"{1}\"><span class=\"icon-12 recycle-bin\"></span></a>",
                        StringHelper.NamedFormat("if (!window.confirm('{phrase}')) {{ return false; }} else {{ deleteContent({id}, '{returnUrl}') }}", new { phrase = Resources.ConfirmTrashContent, id = formContent.ID, returnUrl = ContentHelper.AdminUrl(formContent) }),
                        Resources.Trash);
                }

                row.Controls.Add(td);
            }
        }

        private void LoadChildren()
        {
            // Without a form type nothing is bound, so the table keeps only its header.
            if (_formContentType == null)
                return;

            // Selects direct children only (depth exactly 1) of the form's type, newest first,
            // filtered by the phrase and language mode.
            ContentQuery query = new ContentQuery();

            query.ContentTypes.Add(_formContentType.ID);
            query.ParentID = Content.ID;
            query.MinDepth = 1; query.MaxDepth = 1;
            query.SearchNonSearchable = null;
            query.SearchUnPublished = null;
            query.OrderBy.Add(new SortItem("Created", "DESC"));
            query.Text = _query;
            // Paging comes from the page controls, so only one page of results is bound.
            query.PageIndex = pagenumbers.PageIndex;
            query.PageSize = pagesizer.PageSize;
            query.LanguageMode = _languageMode;

            PagedList<Content> children = ContentService.Search(query);

            pagenumbers.List = children;

            // The page sizer is hidden when there are no results at all, not merely on an empty
            // page.
            pagesizer.Visible = children.TotalItemCount > 0;

            items.DataSource = children;
            items.DataBind();

            // With no results, export and removal are disabled because they would act on nothing.
            if (children.TotalItemCount == 0)
            {
                export.Enabled = false;
                removeAll.Enabled = false;
            }
        }

        /// <summary>
        /// Replaces the page output with an XML Spreadsheet (SpreadsheetML) document written in
        /// order: opening, column and header rows, one Row per matching result, and closing.
        /// Response.End then stops further page processing.
        /// </summary>
        private void ExportToExcel()
        {
            Response.Clear();
            Response.Charset = "";
            Response.ContentType = "application/vnd.ms-excel";
            Response.Charset = "";
            // The download name is the form's display name with spaces replaced, e.g. "Contact
            // form" becomes "Contact_form.xml".
            Response.AppendHeader("Content-Disposition", string.Format("attachment;filename=\"{0}.xml\"", _displayName.Replace(" ", "_")));

            Response.Write(XlsBegin());

            Content formContent = ServiceLocator.Get<Content>(((FormHolder)Content).FormContentID);
            Response.Write(XlsHeader(PersistanceHelper.GetPersistedFields(formContent)));

            // Unlike LoadChildren, the query sets no page index or size, so every matching result
            // is exported, and each row carries all eligible fields rather than four.
            if (_formContentType != null)
            {
                ContentQuery query = new ContentQuery();

                query.ContentTypes.Add(_formContentType.ID);
                query.ParentID = Content.ID;
                query.MinDepth = 1; query.MaxDepth = 1;
                query.SearchNonSearchable = null;
                query.SearchUnPublished = null;
                query.OrderBy.Add(new SortItem("Created", "DESC"));
                query.Text = _query;
                query.LanguageMode = _languageMode;

                StringBuilder sb = new StringBuilder();

                foreach (Content formHolder in ContentService.Search(query))
                {
                    sb = new StringBuilder();
                    sb.Append("\r\n    <Row>");
                    // The first cell is the creation date converted to local time in the general
                    // short date/time format "g".
                    sb.AppendFormat("\r\n        <Cell><Data ss:Type=\"String\">{0}</Data></Cell>", DateHelper.ToLocal(formHolder.Created).ToString("g"));
                    foreach (PersistedField field in PersistanceHelper.GetPersistedFields(formHolder))
                    {
                        if (field.Template != "HtmlText"
                            && field.Template != "Label"
                            && field.Template != "ReadOnly")
                        {
                            string value = string.Empty;

                            switch (field.Template)
                            {
                                case "CheckBoxList":
                                case "SelectMany":
                                    if (field.Value is List<string>)
                                    {
                                        value = string.Join(", ", (field.Value as List<string>).ToArray());
                                    }
                                    break;
                                case "Select":
                                case "Radio":
                                    if (field.Value != null)
                                    {
                                        value = field.Value.ToString();
                                    }

                                    break;
                                default :
                                    value = field.Value != null ? field.Value.ToString() : string.Empty;
                                    break;
                            }

                            // Encoding keeps characters such as < and & from breaking the
                            // spreadsheet XML.
                            sb.AppendFormat("\r\n        <Cell><Data ss:Type=\"String\">{0}</Data></Cell>", Server.HtmlEncode(value));
                        }
                    }
                    sb.Append("\r\n    </Row>");
                    // Each row is written as soon as it is built, so the whole export is never
                    // held in one string.
                    Response.Write(sb.ToString());
                }
            }

            Response.Write(XlsEnd());

            Response.End();
        }

        /// <summary>
        /// Returns the fixed opening of the workbook: the XML declaration, a Default style and a
        /// bold "Header" style used by XlsHeader, and an open worksheet and table that XlsEnd
        /// closes.
        /// </summary>
        private string XlsBegin()
        {
            string header =
@"<?xml version=""1.0""?>
<?mso-application progid=""Excel.Sheet""?>
<Workbook xmlns=""urn:schemas-microsoft-com:office:spreadsheet""
 xmlns:o=""urn:schemas-microsoft-com:office:office""
 xmlns:x=""urn:schemas-microsoft-com:office:excel""
 xmlns:ss=""urn:schemas-microsoft-com:office:spreadsheet""
 xmlns:html=""http://www.w3.org/TR/REC-html40"">
 <DocumentProperties xmlns=""urn:schemas-microsoft-com:office:office"">
  <Author></Author>
  <Company></Company>
  <Version></Version>
 </DocumentProperties>
  <Styles>
  <!-- default -->
  <Style ss:ID=""Default"" ss:Name=""Normal"">
   <Alignment ss:Vertical=""Bottom""/>
   <Borders/>
   <Font x:Family=""Swiss""/>
   <Interior/>
   <NumberFormat ss:Format=""0""/>
   <Protection/>
  </Style>  
  <!-- header -->
  <Style ss:ID=""Header"">
   <Font ss:Bold=""1""/>
  </Style>  
  </Styles>
  <Worksheet ss:Name=""Lemoon"">
  <Table>
";
            return header;
        }

        /// <summary>
        /// Writes one 100-wide column for the created date plus one per eligible field, then a bold
        /// header row. Titles use the same ExportTitle, DisplayName, Name fallback as the list
        /// header, without its four-column cap.
        /// </summary>
        private string XlsHeader(List<PersistedField> persistedFields)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("\r\n        <Column ss:Width=\"100\"/>");
            foreach (PersistedField field in persistedFields)
            {
                if (field.Template != "HtmlText"
                    && field.Template != "Label"
                    && field.Template != "ReadOnly")
                {
                    sb.Append("\r\n        <Column ss:Width=\"100\"/>");
                }
            }
            sb.Append("\r\n    <Row ss:StyleID=\"Header\">");
            sb.AppendFormat("\r\n        <Cell><Data ss:Type=\"String\">{0}</Data></Cell>", Resources.CreatedDate);
            foreach (PersistedField field in persistedFields)
            {
                if (field.Template != "HtmlText"
                    && field.Template != "Label"
                    && field.Template != "ReadOnly")
                {
                    string title;
                    if (!string.IsNullOrEmpty(field.ExportTitle))
                    {
                        title = field.ExportTitle;
                    }
                    else
                    {
                        title = string.IsNullOrEmpty(field.DisplayName) ? field.Name : field.DisplayName;
                    }

                    sb.AppendFormat("\r\n        <Cell><Data ss:Type=\"String\">{0}</Data></Cell>", Server.HtmlEncode(title));
                }
            }
            sb.Append("\r\n    </Row>");

            return sb.ToString();
        }

        /// <summary>
        /// Closes the Table, Worksheet and Workbook elements opened by XlsBegin.
        /// </summary>
        private string XlsEnd()
        {
            string footer =
@"
    </Table>
  </Worksheet>
</Workbook>
";
            return footer;
        }

        protected void export_Click(object sender, EventArgs e)
        {
            ExportToExcel();
        }

        /// <summary>
        /// Uses the listing's filter without ordering or paging, so matching results on every page
        /// are affected, not just the visible ones. Only FormContent items the user may delete are
        /// removed, and others are skipped without notice. The redirect then reloads the holder's
        /// admin page with the updated list.
        /// </summary>
        protected void removeAll_Click(object sender, EventArgs e)
        {
            ContentQuery query = new ContentQuery();

            query.ContentTypes.Add(_formContentType.ID);
            query.ParentID = Content.ID;
            query.MinDepth = 1; query.MaxDepth = 1;
            query.SearchNonSearchable = null;
            query.SearchUnPublished = null;
            query.Text = _query;
            query.LanguageMode = _languageMode;

            foreach (Content formHolder in ContentService.Search(query))
            {
                if (formHolder is FormContent)
                {
                    if (PermissionService.HasPermission(EntityType.Content, formHolder.ID, AccessMask.Delete))
                    {
                        ContentService.Delete(formHolder.ID);
                    }
                }
            }

            Response.Redirect(ContentHelper.AdminUrl(Content));
        }
    }
}
