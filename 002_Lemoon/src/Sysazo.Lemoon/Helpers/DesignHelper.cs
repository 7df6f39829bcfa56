using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.CodeDom.Compiler;
using System.IO;
using System.Web.Compilation;
using System.Linq;
using System.Text;
using System.Globalization;
using System.Reflection;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Web;
using System.Web.Script.Serialization;

using Sysazo.Core;
using Sysazo.Lemoon.Model;
using Sysazo.Core.Model;
using Sysazo.Core.Helpers;
using Sysazo.Core.Services;


namespace Sysazo.Lemoon.Helpers
{
  public static class DesignHelper
  {
    public static List<DesignProperty> GetDesignProperties(Type designField)
    {
      var p =
        from prop in TypeDescriptor.GetProperties(designField).Cast<PropertyDescriptor>()
        from attribute in prop.Attributes.OfType<DesignPropertyAttribute>()
        orderby prop.Name
        select new { prop = prop, attribute = attribute };

      return p.Select(a => new DesignProperty { Name = a.prop.Name, Type = a.prop.PropertyType, Attribute = a.attribute }).ToList();
    }

    public static List<DesignField> GetDesignFields()
    {
      List<DesignField> outList = new List<DesignField>() {
        AddDesignField(typeof(Web.UI.WebControls.TextField)),
        AddDesignField(typeof(Web.UI.WebControls.BooleanField)),
        AddDesignField(typeof(Web.UI.WebControls.SelectManyField)),
        AddDesignField(typeof(Web.UI.WebControls.SelectField)),
        AddDesignField(typeof(Web.UI.WebControls.UrlField)),
        AddDesignField(typeof(Web.UI.WebControls.EmailField)),
        AddDesignField(typeof(Web.UI.WebControls.PasswordField)),
        AddDesignField(typeof(Web.UI.Admin.WebControls.ContentField)),
        AddDesignField(typeof(Web.UI.Admin.WebControls.ContentsField)),
        AddDesignField(typeof(Web.UI.Admin.WebControls.FolderField)),
        AddDesignField(typeof(Web.UI.Admin.WebControls.FoldersField)),
        AddDesignField(typeof(Web.UI.Admin.WebControls.FileField)),
        AddDesignField(typeof(Web.UI.Admin.WebControls.FilesField)),
        AddDesignField(typeof(Web.UI.WebControls.DateField)),
        AddDesignField(typeof(Web.UI.WebControls.DateTimeField)),
        AddDesignField(typeof(Web.UI.WebControls.DecimalField)),
        AddDesignField(typeof(Web.UI.WebControls.IntegerField)),
        AddDesignField(typeof(Web.UI.WebControls.RadioButtonsField)),
        AddDesignField(typeof(Web.UI.WebControls.LabelField)),
        AddDesignField(typeof(Web.UI.WebControls.CheckBoxesField)),
        AddDesignField(typeof(Web.UI.WebControls.TimeField)),
        AddDesignField(typeof(Web.UI.Admin.WebControls.RolesField)),
        AddDesignField(typeof(Web.UI.Admin.WebControls.UsersField)),
        AddDesignField(typeof(Web.UI.Admin.WebControls.EditorField)),
        AddDesignField(typeof(Web.UI.WebControls.TextareaField)),
        AddDesignField(typeof(Web.UI.WebControls.HtmlField)),
        AddDesignField(typeof(Web.UI.Admin.WebControls.UploadField)),
        AddDesignField(typeof(Web.UI.Admin.WebControls.UserField)),
        AddDesignField(typeof(Web.UI.Admin.WebControls.RoleField)),
        AddDesignField(typeof(Web.UI.WebControls.HiddenField)),
        AddDesignField(typeof(Web.UI.WebControls.WebControlField)),
        AddDesignField(typeof(Web.UI.WebControls.UserControlField))
      };

      return outList.OrderBy(x => x.Label).ToList();
    }

    private static DesignField AddDesignField(Type type)
    {
      var designField = new DesignField() { FieldType = type };
      designField.Label = Properties.Resources.ResourceManager.GetString("Field_" + designField.Name) ?? designField.Name;
      return designField;
    }

    public static string ToCode(this ContentType contentType)
    {
      if (contentType == null || contentType.IsAbstract) return null;

      var content = ServiceLocator.Get<Content>(contentType.ID);
      if (content != null)
      {
        var sb = new StringBuilder();
        foreach (var field in content.GetPersistedFields())
        {
          sb.AppendLine(field.ToCode());
        }

        var type = contentType.ID.ToLower().StartsWith("sysazo.lemoon.generated.form") ? "form" : "contenttype";

        string namespaceString = contentType.ID;
        namespaceString = namespaceString.Substring(0, namespaceString.LastIndexOf("."));

        var settings = new ContentTypeSetting()
        {
          Description = contentType.Description,
          DisplayName = contentType.DisplayName,
          LabelAlignment = "",
          Name = contentType.Name,
          Namespace = namespaceString,
          Type = type
        };

        return GetClassCode(sb, settings, true);
      }
      return null;
    }

    public static string ToCode(this PersistedField persistedField)
    {
      var sb = new StringBuilder();
      sb.Append("\r\n        [Persisted");

      if (persistedField.IsReadOnly) sb.Append("(IsReadOnly = true)");

      sb.Append("]");


      if (persistedField.DefaultValue != null)
      {
        if (persistedField.PropertyType == typeof(string) || persistedField.Template == "CheckBoxList" || persistedField.Template == "SelectMany")
        {
          sb.AppendFormat("\r\n        [DefaultValue(@\"{0}\")]", PersistanceHelper.ConvertToString(persistedField.DefaultValue).Replace("\"", "\"\""));
        }
        else if (persistedField.Template == "DateTime")
        {
          sb.AppendFormat("\r\n        [DefaultValue(typeof(DateTime), \"{0}\")]", ((DateTime)persistedField.DefaultValue).ToString("MM/dd/yyyy HH:mm:ss"));
        }
        else if (persistedField.Template == "Date")
        {
          sb.AppendFormat("\r\n        [DefaultValue(typeof(DateTime), \"{0}\")]", ((DateTime)persistedField.DefaultValue).ToString("MM/dd/yyyy"));
        }
        else if (persistedField.Template == "Time")
        {
          sb.AppendFormat("\r\n        [DefaultValue(typeof(DateTime), \"{0}\")]", ((DateTime)persistedField.DefaultValue).ToString("HH:mm:ss"));
        }
        else
        {
          sb.AppendFormat("\r\n        [DefaultValue({0})]", PersistanceHelper.ConvertToString(persistedField.DefaultValue).Replace("\"", "\\\""));
        }
      }


      if (persistedField.StringLength != null)
      {
        sb.AppendFormat("\r\n        [StringLength({0})]", persistedField.StringLength);
      }

      if (!string.IsNullOrEmpty(persistedField.Pattern))
      {
        sb.AppendFormat("\r\n        [RegularExpression(@\"{0}\")]", persistedField.Pattern.Replace("\"", "\"\""));
      }

      if (persistedField.MinValue != null || persistedField.MaxValue != null)
      {
        string min, max;

        if (persistedField.PropertyType == typeof(int) || persistedField.PropertyType == typeof(int?))
        {
          min = (persistedField.MinValue != null ? Convert.ToInt32(persistedField.MinValue) : int.MinValue).ToString();
          max = (persistedField.MaxValue != null ? Convert.ToInt32(persistedField.MaxValue) : int.MaxValue).ToString();
        }
        else
        {
          min = (persistedField.MinValue != null ? Convert.ToDouble(persistedField.MinValue) : double.MinValue).ToString("R", CultureInfo.InvariantCulture);
          max = (persistedField.MaxValue != null ? Convert.ToDouble(persistedField.MaxValue) : double.MaxValue).ToString("R", CultureInfo.InvariantCulture);
        }
        sb.AppendFormat("\r\n        [Range({0}, {1})]", min, max);
      }

      bool required = persistedField.IsRequired;
      if (required)
      {
        sb.Append("\r\n        [Required]");
      }

      if (persistedField.Attributes.OfType<DataTypeAttribute>().SingleOrDefault() != null)
      {
        var dataType = string.Empty;
        var dataTypeAttribute = persistedField.Attributes.OfType<DataTypeAttribute>().SingleOrDefault();

        if (dataTypeAttribute.DataType == DataType.Custom)
        {
          dataType = string.IsNullOrEmpty(dataTypeAttribute.CustomDataType) ? "" : "\"" + dataTypeAttribute.CustomDataType + "\"";
        }
        else
        {
          dataType = "DataType." + dataTypeAttribute.DataType.ToString();
        }

        if (!string.IsNullOrEmpty(dataType))
        {
          sb.AppendFormat("\r\n        [DataType({0})]", dataType);
        }
      }

      if (persistedField.ControlParameters.Count > 0)
      {
        sb.AppendFormat("\r\n        [UIHint(null, null");

        foreach (var p in persistedField.ControlParameters)
        {
          sb.AppendFormat(", \"{0}\", \"{1}\"", p.Key.Replace("\"", "\\\""), p.Value.ToString().Replace("\"", "\\\""));
        }

        sb.Append(")]");
      }

      var props = new List<string>();

      if (persistedField.DisplayName != null)
      {
        props.Add("Name = \"" + persistedField.DisplayName.Replace("\"", "\\\"") + "\"");
      }

      if (!string.IsNullOrEmpty(persistedField.Description))
      {
        props.Add("Description = \"" + persistedField.Description.Replace("\"", "\\\"") + "\"");
      }

      if (!persistedField.ShowForDisplay)
      {
        props.Add("ShowForDisplay = false");
      }

      if (!persistedField.ShowForEdit)
      {
        props.Add("ShowForEdit = false");
      }

      if (persistedField.Weight != null)
      {
        props.Add("Weight = " + persistedField.Weight);
      }

      if (!string.IsNullOrEmpty(persistedField.ExportTitle))
      {
        props.Add("ExportTitle = \"" + persistedField.ExportTitle.Replace("\"", "\\\"") + "\"");
      }

      if (!props.IsNullOrEmpty())
      {
        sb.AppendFormat("\r\n        [Render(" + props.Join(", ", x => x) + ")]");
      }

      if (!string.IsNullOrEmpty(persistedField.CustomCss) ||
          !string.IsNullOrEmpty(persistedField.LayoutCss) ||
          !string.IsNullOrEmpty(persistedField.Align) ||
          !string.IsNullOrEmpty(persistedField.Width) ||
          !string.IsNullOrEmpty(persistedField.Height)
        )
      {
        sb.Append("\r\n        [Layout(");
        sb.AppendFormat("Layout = \"{0}\"", persistedField.LayoutCss);

        if (!string.IsNullOrEmpty(persistedField.CustomCss))
        {
          sb.AppendFormat(", Custom = \"{0}\"", persistedField.CustomCss);
        }

        if (!string.IsNullOrEmpty(persistedField.Align))
        {
          sb.AppendFormat(", Align = \"{0}\"", persistedField.Align);
        }

        if (!string.IsNullOrEmpty(persistedField.Width))
        {
          sb.AppendFormat(", Width = \"{0}\"", persistedField.Width);
        }

        if (!string.IsNullOrEmpty(persistedField.Height))
        {
          sb.AppendFormat(", Height = \"{0}\"", persistedField.Height);
        }

        sb.Append(")]");
      }

      // property
      sb.AppendFormat("\r\n        public {0} {1} {{ get; set; }}",
                      GetPropertyType(persistedField.PropertyType),
                      persistedField.Name.ToIdentifier());

      return sb.ToString();
    }

    public static string GetClassCode(StringBuilder sb, ContentTypeSetting settings, bool isEnabled)
    {
      string type = settings.Type;
      string baseContentType;
      string generatorVersion;
      string isEnabledStr;
      switch (type)
      {
        case "form":
          baseContentType = "FormContent";
          isEnabledStr = string.Format("\"IsEnabled\", {0}, \"IsSearchable\", false, \"DisplayInMenu\", DisplayInMenu.Never", isEnabled ? "true" : "false");
          break;
        default:
          baseContentType = "Content";
          isEnabledStr = "\"IsEnabled\", true, \"IsSearchable\", true, \"DisplayInMenu\", DisplayInMenu.Always";
          break;
      }

      AssemblyName name = Assembly.Load("Sysazo.Lemoon").GetName();
      Version v = name.Version;
      generatorVersion = string.Format("{0}.{1}", v.Major, v.Minor);


      string code = @"using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Sysazo.Core.Model;
using Sysazo.Lemoon.Modules.FormModule;

namespace {namespacestring} {{

    [Serializable]
    [Render(Name = ""{displayName}"", Description = ""{description}"")]
    [GeneratedCode(""Sysazo.Lemoon"", ""{version}"")]
    [DefaultValues({defaultValues})]
    public class {className} : {baseClass} {{
";
      if (settings.Type == "form")
      {
        code += @"
        public {className}() {{
            LabelAlignment = ""{labelAlignment}"";
        }}
";
      }

      sb.Insert(0, code);
      sb.Append("    }}\r\n}}\r\n");

      string source = sb.ToString().NamedFormat(new
      {
        namespaceString = settings.Namespace,
        displayName = settings.DisplayName,
        description = settings.Description,
        className = settings.Name.ToIdentifier(),
        labelAlignment = settings.LabelAlignment,
        baseClass = baseContentType,
        version = generatorVersion,
        defaultValues = isEnabledStr
      });

      return source;
    }

    public static CompilerResults Save(StringBuilder sb, ContentTypeSetting settings)
    {
      return Save(sb, settings, SysazoContext.Current.ApplicationDirectory, true);
    }

    public static CompilerResults Save(StringBuilder sb, ContentTypeSetting settings, string applicationPath, bool compile)
    {
      string source = GetClassCode(sb, settings, true);
      string folder = Path.Combine(applicationPath, "App_Code/ContentTypes");
      if (!Directory.Exists(folder))
      {
        Directory.CreateDirectory(folder);
      }

      var referenceAssemblies = 
        new string[] { 
          "System.dll", 
          "System.ComponentModel.DataAnnotations.dll",
          "Sysazo.Core.dll", 
          "Sysazo.Lemoon.dll"
        };

      CompilerResults results = CompilationHelper.CompileSource(source, referenceAssemblies);
      if (results.Errors.HasErrors)
      {
        return results;
      }

      Stream fs = File.Open(Path.Combine(folder, settings.Namespace + "." + settings.Name + ".generated.cs"), FileMode.Create);
      StreamWriter sw = new StreamWriter(fs, Encoding.UTF8);
      sw.Write(source);
      sw.Close();
      fs.Close();

      return new CompilerResults(null);
    }

    public static CompilerResults CompileContentTypes(string applicationPath)
    {
      return CompileContentTypes(applicationPath, string.Empty, string.Empty);
    }

    public static CompilerResults CompileContentTypes(string applicationPath, string sourceCodeToAdd, string contentTypeID)
    {
      List<string> sources = new List<string>();
      var referenceAssemblies = 
        new string[] { 
          "System.dll", 
          "System.ComponentModel.DataAnnotations.dll",
          "Sysazo.Core.dll", 
          "Sysazo.Lemoon.dll"
        };

      string[] files = Directory.GetFiles(Path.Combine(applicationPath, "App_Code/ContentTypes"), "*.generated.cs");
      foreach (var file in files)
      {
        using (var reader = new StreamReader(file, Encoding.UTF8))
        {
          var source = reader.ReadToEnd();
          CompilerResults results = CompilationHelper.CompileSource(source, referenceAssemblies);
          if (!results.Errors.HasErrors)
          {
            sources.Add(source);
          }
        }
      }

      if (!string.IsNullOrEmpty(sourceCodeToAdd))
      {
        sources.Add(sourceCodeToAdd);
      }

      var contentTypeService = ServiceLocator.Get<ContentTypeService>();
      foreach (var contentType in contentTypeService.GetAll().Where(x => x.IsGenerated))
      {
        if (string.IsNullOrEmpty(contentTypeID) || contentTypeID != contentType.ID)
        {
          sources.Add(contentType.ToCode());
        }
      }

      CompilerResults forTypes = CompilationHelper.CompileSources(sources.ToArray(), referenceAssemblies, Path.Combine(applicationPath, "bin/Sysazo.Lemoon.Generated.dll"));
      return forTypes;
    }

    public static string GetFieldHtml(PersistedField persistedField, int index)
    {
      var webControlType = GetFormField(persistedField);
      var designField = new DesignField() { FieldType = webControlType.GetType() };
      var field = new FieldValue();
      field.html = designField.Attribute.Html;
      field.name = designField.Name;

      foreach (var p in GetDesignProperties(webControlType.GetType()))
      {
        field.properties.Add(
          new FieldProperty()
          {
            Name = p.Name,
            Type = p.Attribute.DesignType,
            Action = p.Attribute.Action == null ? "" : p.Attribute.Action
          });
      }

      return GetFieldHtml(field, designField, persistedField, index);
    }

    private static string[] _multiSelect = new string[] { "Select", "SelectMany", "Radio", "CheckBoxList", "CheckBoxes" };

    public static string GetFieldHtml(FieldValue field, DesignField designField, int index)
    {
      return GetFieldHtml(field, designField, null, index);
    }

    public static string GetFieldHtml(FieldValue field, DesignField designField, PersistedField persistedField, int index)
    {
      
      string name;
      string label;
      string tooltip = string.Empty;
      string description = string.Empty;
      string cssClass = string.Empty;
      string alignment = string.Empty;
      string layout = string.Empty;
      string required = string.Empty;
      string showForDisplay = "1";
      string showForEdit = "1";
      string layoutCss = string.Empty;
      string layoutItems = string.Empty;

      if (designField.Attribute.LayoutCss != null)
      {
        int i = 0;
        foreach (string css in designField.Attribute.LayoutCss)
        {
          if (!string.IsNullOrEmpty(css))
          {
            LocalizableString loc = new LocalizableString(css);
            loc.ResourceType = typeof(Properties.Resources);
            loc.Value = "Layout_" + css;
            layoutItems += css.ToLower() + ":" + loc.GetLocalizableValue();
            i++;
            if (i == 2)
            {
              layoutCss = css.ToLower();
            }
            if (designField.Attribute.LayoutCss.Length > i)
            {
              layoutItems += ",";
            }
          }
        }
      }

      if (persistedField != null)
      {
        name = persistedField.Name;
        label = persistedField.DisplayName;
        tooltip = persistedField.ExportTitle;
        description = persistedField.Description;
        cssClass = persistedField.CustomCss;
        alignment = persistedField.Align;
        layout = (string.IsNullOrEmpty(persistedField.LayoutCss)) ? layoutCss : persistedField.LayoutCss;
        required = persistedField.IsRequired ? "*" : string.Empty;
        showForDisplay = persistedField.ShowForDisplay ? "1" : "0";
        showForEdit = persistedField.ShowForEdit ? "1" : "0";
      }
      else
      {
        name = string.Format("{0}{1}", designField.FieldType.Name, index);
        label = field.name;
        layout = layoutCss;
      }

      field.layoutCss = layout;

string html = @"
<div class=""tools"">
    <a class=""remove"" href=""javascript:void(0);""><span class=""icon-12 red remove""></span></a>
    <a class=""duplicate"" href=""javascript:void(0);""><span class=""icon-12 green add""></span></a>
</div>

";

      if (designField.FieldType.Name != "HtmlField")
      {
        html += @"<label class=""fieldlabel"">" + HttpUtility.HtmlEncode(label) + @"</label>";
      }

      html +=
      @"<span class=""required"">" + required + @"</span><div class=""fieldcontainer"" id=""" + HttpUtility.HtmlEncode(name) + @"_update"">" + field.html + @"</div><p class=""description"">" + HttpUtility.HtmlEncode(description) + @"</p>

<input type=""hidden"" name=""fieldindex"" value=""" + index + @""" />

<input type=""hidden"" id=""field_" + index + @"_id"" name=""field_" + index + @"_id"" value=""" + HttpUtility.HtmlEncode(name) + @""" />
<input type=""hidden"" id=""field_" + index + @"_label"" name=""field_" + index + @"_label"" value=""" + HttpUtility.HtmlEncode(label) + @""" />
<input type=""hidden"" id=""field_" + index + @"_description"" name=""field_" + index + @"_description"" value=""" + HttpUtility.HtmlEncode(description) + @""" />
<input type=""hidden"" id=""field_" + index + @"_cssclass"" name=""field_" + index + @"_cssclass"" value=""" + HttpUtility.HtmlEncode(cssClass) + @""" />
<input type=""hidden"" id=""field_" + index + @"_type"" name=""field_" + index + @"_type"" value=""" + designField.FieldType.FullName.Replace(".", "_") + @""" />
<input type=""hidden"" id=""field_" + index + @"_alignment"" name=""field_" + index + @"_alignment"" value=""" + alignment + @""" />
<input type=""hidden"" id=""field_" + index + @"_layout"" name=""field_" + index + @"_layout"" value=""" + layout + @""" />
<input type=""hidden"" id=""field_" + index + @"_layoutItems"" name=""field_" + index + @"_layoutItems"" value=""" + layoutItems + @""" />
<input type=""hidden"" id=""field_" + index + @"_showfordisplay"" name=""field_" + index + @"_showfordisplay"" value=""" + showForDisplay + @""" />
<input type=""hidden"" id=""field_" + index + @"_showforedit"" name=""field_" + index + @"_showforedit"" value=""" + showForEdit + @""" />
<input type=""hidden"" id=""field_" + index + @"_exporttitle"" name=""field_" + index + @"_exporttitle"" value=""" + HttpUtility.HtmlEncode(tooltip) + @""" />
";

      string properties = string.Empty;
      string value = string.Empty;
      string json = string.Empty;

      if (field.properties.Count > 0)
      {
        for (int i = 0; i != field.properties.Count; i++)
        {
          value = string.Empty;

          if (persistedField != null)
          {
            switch (field.properties[i].Name)
            {
              case "Required": value = persistedField.IsRequired.GetHashCode().ToString(); break;
              case "ReadOnly": value = persistedField.IsReadOnly.GetHashCode().ToString(); break;
              case "Value":
                if (persistedField.DefaultValue != null)
                {
                  if (persistedField.Template == "HtmlText")
                  {
                    value = HttpUtility.HtmlEncode(persistedField.DefaultValue.ToString().Replace("<", "%3C").Replace(">", "%3E"));
                  }
                  else
                  {
                    value = HttpUtility.HtmlEncode(persistedField.DefaultValue.ToString());
                  }
                }

                if (_multiSelect.Contains(persistedField.Template) && persistedField.ControlParameters.Count > 0)
                {
                  List<SelectOption> items = new List<SelectOption>();
                  foreach (var item in persistedField.ControlParameters)
                  {
                    SelectOption so = new SelectOption();
                    so.Name = item.Key;
                    so.Value = item.Value.ToString();
                    so.Selected = persistedField.DefaultValue != null && item.Value.ToString() == persistedField.DefaultValue.ToString() ? "1" : "0";
                    items.Add(so);
                  }
                  value = HttpUtility.HtmlEncode(items.SerializeToJson());
                }
                break;
              case "MaxLength": value = persistedField.StringLength.ToString(); break;
              case "MinValue": value = persistedField.MinValue.ToString(); break;
              case "MaxValue": value = persistedField.MaxValue.ToString(); break;
              case "Height": value = HttpUtility.HtmlEncode(persistedField.Height); break;
              case "Width": value = HttpUtility.HtmlEncode(persistedField.Width); break;
              case "ValidationExpression": value = HttpUtility.HtmlEncode(persistedField.Pattern); break;
              default:
                if (persistedField.ControlParameters.ContainsKey(field.properties[i].Name))
                {
                  value = HttpUtility.HtmlEncode(persistedField.ControlParameters[field.properties[i].Name].ToString());
                }
                break;
            }
          }

          properties += "<input type=\"hidden\" id=\"field_" + index + "_" + field.properties[i].Name + "\" name=\"field_" + index + "_" + field.properties[i].Name + "\" value=\"" + value + "\" />\r\n          ";

          if (!string.IsNullOrEmpty(field.properties[i].Action))
          {
            properties += @"
<script type=""text/javascript"">
    function field_" + index + "_" + field.properties[i].Name + @"_UpdateField($sender, $control) {
        try {
          " + field.properties[i].Action + @"
        } catch(ex) {}
    }
    // Executes the UpdateField function.
    try {
        field_" + index + "_" + field.properties[i].Name + @"_UpdateField($('#field_" + index + "_" + field.properties[i].Name + "'), $('#" + name + @"_update .fieldcontrol'));
    } catch(ex) {}
</script>
";
          }

        }

        json = HttpUtility.HtmlEncode(new FieldValue { properties = field.properties, name = field.name, html = "", designerHtml = "" }.SerializeToJson());
      }

      properties +=
        @"
<input type=""hidden"" id=""field_" + index + @"_json"" name=""field_" + index + @"_json"" value=""" + json + @""" />";

      html += properties;

      return html;
    }

    public static PersistedField CreatePersistedField(NameValueCollection form, short index, short weight)
    {
      PersistedField persistedField = new PersistedField();
      persistedField.Name = form["field_" + index + "_id"];

      string type = form["field_" + index + "_type"].Replace("_", ".");

      Type t = Type.GetType(type);
      Type propertyType = TypeDescriptor.GetProperties(t).Cast<PropertyDescriptor>().SingleOrDefault(x => x.Name == "Value").PropertyType;
      if (t == null || propertyType == null) return null;

      persistedField.PropertyType = propertyType;

      DataTypeAttribute dataTypeAttribute = null;
      DesignFieldAttribute designFieldAttribute = (DesignFieldAttribute)t.GetCustomAttributes(typeof(DesignFieldAttribute), false).SingleOrDefault();

      if (designFieldAttribute.DataType == DataType.Custom)
      {
        if (!string.IsNullOrEmpty(designFieldAttribute.CustomDataType))
        {
          dataTypeAttribute = new DataTypeAttribute(designFieldAttribute.CustomDataType);
        }
      }
      else
      {
        dataTypeAttribute = new DataTypeAttribute(designFieldAttribute.DataType);
      }

      if (dataTypeAttribute != null)
      {
        persistedField.Attributes.Add(dataTypeAttribute);
      }

      RenderAttribute renderAttribute = new RenderAttribute();
      renderAttribute.Name = form["field_" + index + "_label"];
      renderAttribute.Description = form["field_" + index + "_description"];
      renderAttribute.ShowForDisplay = string.IsNullOrEmpty(form["field_" + index + "_showfordisplay"]) || form["field_" + index + "_showfordisplay"] == "1";
      renderAttribute.ShowForEdit = string.IsNullOrEmpty(form["field_" + index + "_showforedit"]) || form["field_" + index + "_showforedit"] == "1";
      renderAttribute.Weight = weight;
      renderAttribute.ExportTitle = form["field_" + index + "_exporttitle"];
      persistedField.Attributes.Add(renderAttribute);

      LayoutAttribute layoutAttribute = new LayoutAttribute();
      layoutAttribute.Align = string.IsNullOrEmpty(form["field_" + index + "_alignment"]) ? string.Empty : form["field_" + index + "_alignment"];
      layoutAttribute.Custom = form["field_" + index + "_cssclass"];
      layoutAttribute.Layout = form["field_" + index + "_layout"];

      PersistedAttribute persistedAttribute = new PersistedAttribute();

      Dictionary<string, string> controlParameters = new Dictionary<string, string>();
      string template = null;
      int minInt = int.MinValue, maxInt = int.MaxValue;
      double minDouble = double.MinValue, maxDouble = double.MaxValue;
      bool hasMinOrMax = false;
      bool hasMinOrMaxInt = false;

      if (type.EndsWith(".SelectField"))
      {
        template = "Select";
      }
      else if (type.EndsWith(".SelectManyField"))
      {
        template = "SelectMany";
      }
      else if (type.EndsWith(".RadioButtonsField"))
      {
        template = "Radio";
      }
      else if (type.EndsWith(".CheckBoxesField"))
      {
        template = "CheckBoxList";
      }

      var properties = GetDesignProperties(t);
      foreach (var p in properties)
      {
        switch (p.Name)
        {
          case "Required":
            if (form["field_" + index + "_" + p.Name] == "1")
            {
              var required = new RequiredAttribute();
              persistedField.Attributes.Add(required);
            }
            continue; ;
          case "ReadOnly": persistedAttribute.IsReadOnly = form["field_" + index + "_" + p.Name] == "1"; continue;
          case "Value":
            var value = form["field_" + index + "_" + p.Name];
            if (string.IsNullOrEmpty(value)) continue;

            if (!string.IsNullOrEmpty(template))
            {
              var sb = new List<string>();
              var serializer = new JavaScriptSerializer();
  
              List<SelectOption> items = serializer.Deserialize<List<SelectOption>>(HttpContext.Current.Server.UrlDecode(value));
              foreach (var item in items)
              {
                item.Name = item.Name;
                item.Value = item.Value;
                if (!controlParameters.ContainsKey(item.Name))
                {
                  controlParameters.Add(item.Name, item.Value);
                  if (item.Selected == "1") sb.Add(item.Value);
                }
              }

              value = string.Join(",", sb.ToArray());
            }

            var defaultValue = new DefaultValueAttribute(value);
            persistedField.Attributes.Add(defaultValue);
            continue;
          case "MaxLength":
            if (string.IsNullOrEmpty(form["field_" + index + "_" + p.Name])) continue;
            int n;
            int.TryParse(form["field_" + index + "_" + p.Name], out n);
            var stringLengthAttribute = new StringLengthAttribute(n);
            persistedField.Attributes.Add(stringLengthAttribute);
            continue;
          case "MinValue":
            if (string.IsNullOrEmpty(form["field_" + index + "_" + p.Name])) continue;
            if (propertyType == typeof(int) || propertyType == typeof(int?))
            {
              int.TryParse(form["field_" + index + "_" + p.Name], out minInt);
              hasMinOrMaxInt = true;
            }
            else if (propertyType == typeof(double) || propertyType == typeof(double?))
            {
              double.TryParse(form["field_" + index + "_" + p.Name], out minDouble);
              hasMinOrMax = true;
            }
            continue;
          case "MaxValue":
            if (string.IsNullOrEmpty(form["field_" + index + "_" + p.Name])) continue;
            if (propertyType == typeof(int) || propertyType == typeof(int?))
            {
              int.TryParse(form["field_" + index + "_" + p.Name], out maxInt);
              hasMinOrMaxInt = true;
            }
            else if (propertyType == typeof(double) || propertyType == typeof(double?))
            {
              double.TryParse(form["field_" + index + "_" + p.Name], out maxDouble);
              hasMinOrMax = true;
            }
            continue;
          case "ValidationExpression":
            if (string.IsNullOrEmpty(form["field_" + index + "_" + p.Name])) continue;
            var regularExpressionAttribute = new RegularExpressionAttribute(form["field_" + index + "_" + p.Name]);
            persistedField.Attributes.Add(regularExpressionAttribute);
            continue;
          case "Width":
            if (string.IsNullOrEmpty(form["field_" + index + "_" + p.Name])) continue;
            layoutAttribute.Width = form["field_" + index + "_" + p.Name];
            continue;
          case "Height":
            if (string.IsNullOrEmpty(form["field_" + index + "_" + p.Name])) continue;
            layoutAttribute.Height = form["field_" + index + "_" + p.Name];
            continue;
          default:
            if (!controlParameters.ContainsKey(p.Name))
            {
              controlParameters.Add(p.Name, form["field_" + index + "_" + p.Name]);
            }
            continue;
        }
      }

      persistedField.Attributes.Add(layoutAttribute);
      persistedField.Attributes.Add(persistedAttribute);

      if (hasMinOrMax || hasMinOrMaxInt)
      {
        if (propertyType == typeof(int) || propertyType == typeof(int?))
        {
          var rangeAttribute = new RangeAttribute(minInt, maxInt);
          persistedField.Attributes.Add(rangeAttribute);
        }
        else
        {
          var rangeAttribute = new RangeAttribute(minDouble, maxDouble);
          persistedField.Attributes.Add(rangeAttribute);
        }
      }

      if (!string.IsNullOrEmpty(template) || controlParameters.Count > 0)
      {
        UIHintAttribute uiHintAttribute = new UIHintAttribute(template);
        foreach (var p in controlParameters)
        {
          uiHintAttribute.ControlParameters.Add(p.Key, p.Value);
        }
        persistedField.Attributes.Add(uiHintAttribute);
      }

      return persistedField;
    }

    private static string GetPropertyType(string fieldTypeID)
    {
      Type t = Type.GetType(fieldTypeID);
      Type valueType = TypeDescriptor.GetProperties(t).Cast<PropertyDescriptor>().SingleOrDefault(x => x.Name == "Value").PropertyType;
      return GetPropertyType(valueType);
    }

    public static string GetPropertyType(Type type)
    {
      if (type == null) return "object";
      if (type == typeof(bool)) return "bool";
      if (type == typeof(bool?)) return "bool?";
      if (type == typeof(string)) return "string";
      if (type == typeof(ContentRef)) return "ContentRef";
      if (type == typeof(UserRef)) return "UserRef";
      if (type == typeof(RoleRef)) return "RoleRef";
      if (type == typeof(List<ContentRef>)) return "List<ContentRef>";
      if (type == typeof(List<string>)) return "List<string>";
      if (type == typeof(DateTime?)) return "DateTime?";
      if (type == typeof(DateTime)) return "DateTime";
      if (type == typeof(double)) return "double";
      if (type == typeof(double?)) return "double?";
      if (type == typeof(int)) return "int";
      if (type == typeof(int?)) return "int?";
      if (type == typeof(TimeSpan?)) return "TimeSpan?";
      if (type == typeof(TimeSpan)) return "TimeSpan";
      if (type == typeof(List<RoleRef>)) return "List<RoleRef>";
      if (type == typeof(List<UserRef>)) return "List<UserRef>";
      return "object";
    }

    public static Web.UI.WebControls.IFormField GetFormField(PersistedField persistedField)
    {
      Web.UI.WebControls.IFormField field = null;

      switch (persistedField.Template)
      {
        case "ReadOnly":
          field = new Web.UI.WebControls.LabelField();
          break;
        case "HtmlText":
          field = new Web.UI.WebControls.HtmlField();
          break;
        case "Integer":
          field = new Web.UI.WebControls.IntegerField();
          break;
        case "Decimal":
          field = new Web.UI.WebControls.DecimalField();
          break;
        case "Boolean":
          field = new Web.UI.WebControls.BooleanField();
          break;
        case "Password":
          field = new Web.UI.WebControls.PasswordField();
          break;
        case "Hidden":
          field = new Web.UI.WebControls.HiddenField();
          break;
        case "Text":
          field = new Web.UI.WebControls.TextField();
          break;
        case "MultilineText":
          field = new Web.UI.WebControls.TextareaField();
          break;
        case "Content":
          field = new Web.UI.Admin.WebControls.ContentField() { Pickers = ContentSection.Content | ContentSection.Folders | ContentSection.Search };
          break;
        case "FileContent":
          field = new Web.UI.Admin.WebControls.ContentField();
          break;
        case "Contents":
          field = new Web.UI.Admin.WebControls.ContentsField() { Pickers = ContentSection.Content | ContentSection.Folders | ContentSection.Search };
          break;
        case "Page":
          field = new Web.UI.Admin.WebControls.ContentField() { Pickers = ContentSection.Content | ContentSection.Folders };
          break;
        case "Pages":
          field = new Web.UI.Admin.WebControls.ContentsField() { Pickers = ContentSection.Content | ContentSection.Folders };
          break;
        case "Folder":
          field = new Web.UI.Admin.WebControls.FolderField();
          break;
        case "Folders":
          field = new Web.UI.Admin.WebControls.FoldersField();
          break;
        case "File":
          field = new Web.UI.Admin.WebControls.FileField();
          break;
        case "Files":
          field = new Web.UI.Admin.WebControls.FilesField();
          break;
        case "EmailAddress":
          field = new Web.UI.WebControls.EmailField();
          break;
        case "Date":
          field = new Web.UI.WebControls.DateField();
          break;
        case "DateTime":
          field = new Web.UI.WebControls.DateTimeField();
          break;
        case "Time":
        case "Duration":
          field = new Web.UI.WebControls.TimeField();
          break;
        case "Html":
          field = new Web.UI.Admin.WebControls.EditorField();
          break;
        case "Radio":
          field = new Web.UI.WebControls.RadioButtonsField();
          break;
        case "Select":
          field = new Web.UI.WebControls.SelectField();
          break;
        case "SelectMany":
          field = new Web.UI.WebControls.SelectManyField();
          break;
        case "CheckBoxes":
        case "CheckBoxList":
          field = new Web.UI.WebControls.CheckBoxesField();
          break;
        case "Url":
          field = new Web.UI.WebControls.UrlField();
          break;
        case "User":
          field = new Web.UI.Admin.WebControls.UserField();
          break;
        case "Users":
          field = new Web.UI.Admin.WebControls.UsersField();
          break;
        case "Role":
          field = new Web.UI.Admin.WebControls.RoleField();
          break;
        case "Roles":
          field = new Web.UI.Admin.WebControls.RolesField();
          break;
        case "Upload":
          field = new Web.UI.Admin.WebControls.UploadField();
          break;
        case "WebControl":
          field = new Web.UI.WebControls.WebControlField();
          break;
        case "UserControl":
          field = new Web.UI.WebControls.UserControlField();
          break;
        case "FormPicker":
          field = new Web.UI.Admin.WebControls.FormPickerField();
          break;
        default:
          try
          {
            field = (Web.UI.WebControls.IFormField)Activator.CreateInstance(BuildManager.GetType(persistedField.Template, true));
          }
          catch (Exception ex)
          {
            field = new Web.UI.WebControls.LabelField();
            field.ValidationError = ex.Message;
          }
          break;
      }

      return field;
    }

    private class SelectOption
    {
      public string Name { get; set; }
      public string Value { get; set; }
      public string Selected { get; set; }
    }
  }
}
