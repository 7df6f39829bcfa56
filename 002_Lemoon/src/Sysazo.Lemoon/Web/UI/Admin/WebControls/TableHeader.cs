/*
 * Renders a thead with one th per ColumnNames entry. The first and last columns get "first" and
 * "last" appended to ThCssClass, and a title is taken from ColumnTooltip at the same index.
 * Nothing is output when ColumnNames is null or empty.
 */
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Sysazo.Lemoon.Web.UI.Admin.WebControls
{
    [ParseChildren(false)]
    public class TableHeader : WebControl
    {
        public List<string> ColumnNames { get; set; }
        public List<string> ColumnTooltip { get; set; }
        public string ThCssClass { get; set; }
      
        protected override void Render(HtmlTextWriter writer)
        {
            int i = 0;

            if(ColumnNames != null && ColumnNames.Count > 0)
            { 
                writer.RenderBeginTag(HtmlTextWriterTag.Thead);
                writer.RenderBeginTag(HtmlTextWriterTag.Tr);

                foreach(string item in ColumnNames)
                {
                    string clazz = ThCssClass;

                    // A single column gets only "first", because the else branch is skipped when
                    // index 0 is also the last.
                    if(i == 0)
                    {
                        clazz = string.IsNullOrEmpty(clazz) ? "first" : clazz + " first";
                    }
                    else if (i == ColumnNames.Count-1)
                    {
                        clazz = string.IsNullOrEmpty(clazz) ? "last" : clazz + " last";
                    }

                    if (!string.IsNullOrEmpty(clazz))
                    {
                        writer.AddAttribute("class", clazz);
                    }

                    // ColumnTooltip is indexed in step with ColumnNames, so when set it needs at
                    // least as many entries; null entries give no title.
                    if (ColumnTooltip != null && ColumnTooltip[i] != null)
                    {
                        writer.AddAttribute("title", ColumnTooltip[i]);
                    }

                    writer.RenderBeginTag(HtmlTextWriterTag.Th);

                    // Column names are written as-is.
                    writer.Write(item);

                    writer.RenderEndTag();

                    i++;
                }

            writer.RenderEndTag();
            writer.RenderEndTag();
           }
        }
    }
}
