/*
 * Loads widget definitions, which are XML specification files under App_Data/Widgets, and turns
 * them into HTML, script, style, titles and JSON settings for the dashboard. Each extension method
 * calls Specification to read the widget's XML from disk, picks out a part of it, replaces the
 * __BASE_URL__ and __MODULE_ID__ tokens, and then passes the text through Localize. Localize swaps
 * __msg_name__ tokens for phrases found by GetPhrase. GetPhrase looks them up in one dictionary
 * built from App_Data/Widgets/Localization and kept in the ASP.NET cache. Most failures are logged
 * and turn into an empty string or null rather than an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.IO;
using System.Threading;
using System.Xml.Linq;
using System.Web;
using System.Web.Caching;
using System.Xml.XPath;
using Sysazo.Core;
using Sysazo.Core.Collections;
using Sysazo.Core.Model;
using Sysazo.Core.Services;
using Sysazo.Core.Helpers;
using Sysazo.Lemoon.Properties;
using log4net;

namespace Sysazo.Lemoon.Helpers
{
    /// <summary>
    /// Encapsulates the management of a widget.
    /// </summary>
    public static class WidgetHelper
    {
        #region Private members

        /// <summary>
        /// Logger shared by every method here; errors from loading files or reading specs are
        /// written to it instead of being rethrown.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Key under which the merged phrase dictionary is stored in HttpContext.Current.Cache.
        /// </summary>
        private const string CacheKey = "lemoon.widget.localization";

        private static Dictionary<string, string> Phrases 
        {
            get 
            {
                //Get from cache
                if (HttpContext.Current.Cache[CacheKey] != null)
                {
                    return (Dictionary<string, string>)HttpContext.Current.Cache[CacheKey];
                }

                XElement l;
                Dictionary<string, string> loc = new Dictionary<string, string>();
                string file;

                // Collects candidate files under the application's Localization folder; only names
                // whose extension ends in "xml" are parsed below.
                List<string> locFiles = PathHelper.GetFileNames(string.Format("{0}App_Data/Widgets/Localization", SysazoContext.Current.ApplicationDirectory), true);
                foreach (string path in locFiles)
                {
                    //Only look as XML files
                    if (Path.GetExtension(path).EndsWith("xml"))
                    {
                        // A malformed file is logged and skipped, so the other files still
                        // contribute phrases.
                        try
                        {
                            l = XElement.Load(path);

                            file = Path.GetFileNameWithoutExtension(path) + "_";
                            foreach (XElement phrase in l.Elements("msg"))
                            {
                                string key = (file + phrase.Attribute("name").Value).ToLower();
                                // On a duplicate key the first file read wins and later entries
                                // are ignored.
                                if (!loc.ContainsKey(key)) loc.Add(key, phrase.Value);
                            }
                        }
                        catch (Exception ex)
                        {
                            _log.Error("Failed to load the localization file: " + path + ".", ex);
                        }
                    }
                }

                locFiles.ForEach(x => x = x.Replace("~", SysazoContext.Current.ApplicationDirectory));

                //Create Cachedependency for localization files
                CacheDependency locFilesDependency = new CacheDependency(locFiles.ToArray());

                //Add to cache
                HttpContext.Current.Cache.Insert(CacheKey, loc, locFilesDependency, System.Web.Caching.Cache.NoAbsoluteExpiration, System.Web.Caching.Cache.NoSlidingExpiration);

                return loc;
            } 
        }

        #endregion

        /// <summary>
        /// Gets the available widgets as a list of Widget box.
        /// </summary>
        /// <returns>List of Widget entities.</returns>
        public static List<Widget> Get()
        {
            // Builds lightweight Widget entries that carry only a Name; the specification is read
            // later on demand through Specification.
            List<Widget> all = new List<Widget>();

            IList<string> fileNames = PathHelper.GetFileNames(string.Format("{0}App_Data/Widgets", SysazoContext.Current.ApplicationDirectory), true);
            foreach (string path in fileNames)
            {
                if (Path.GetExtension(path).EndsWith("xml"))
                {
                    // The name is the part after the last "/" and before the last ".", so
                    // ".../App_Data/Widgets/Weather.xml" gives "Weather", which Specification
                    // later joins back into the same path.
                    all.Add(new Widget() { Name = (path.RightAfterLast("/")).LeftBeforeLast(".") });
                }
            }

            return all;
        }

        /// <summary>
        /// Gets a specific widget definition from the provided widget name.
        /// </summary>
        /// <param name="name">Defining name of the widget.</param>
        /// <returns>Returns a widget entity.</returns>
        public static Widget Get(string name)
        {
            // Matching is exact and case-sensitive; returns null when no file gives that name.
            return Get().Where(w => w.Name == name).DefaultIfEmpty(null).First();
        }

        /// <summary>
        /// Loads a widget template file.
        /// </summary>
        /// <param name="path">Path of the file.</param>
        /// <returns>Returns an XElement.</returns>
        private static XElement Load(string path)
        {
            // Parse errors are logged and turned into a null result instead of an exception.
            try
            {
                XElement widget = XElement.Load(path);
                return widget;
            }
            catch (Exception ex)
            {
                _log.Error("Failed to load widget: " + path, ex);
                return null;
            }
        }

        /// <summary>
        /// Gets the XHTML markup of the widget spec.
        /// </summary>
        /// <param name="widget">The widget to extend.</param>
        /// <returns>XHTML markup.</returns>
        public static string Content(this Widget widget)
        {
            // Specification re-reads the XML file on every call; a null result means the file is
            // missing or broken, and an empty string is returned.
            XElement widgetSpec = widget.Specification();

            if (widgetSpec != null)
            {
                try
                {
                    // Takes the first Content element whose type attribute is "html"; if none
                    // exists, First throws and the catch below returns an empty string.
                    string content = widgetSpec.Elements("Content").Where(a => a.Attribute("type").Value == "html").First().Value;

                    //Strip out all script tags.
                    Regex regScriptContent = new Regex(@"(?s)<[ \n\r]*script[^>]*>.*?<[ \n\r]*/script[^>]*>");
                    // Script and style blocks are removed here because Script and Style return
                    // them separately; the (?s) flag lets a block span several lines.
                    content = regScriptContent.Replace(content, string.Empty);

                    //Strip out all style content.
                    Regex regStyleContent = new Regex(@"(?s)<[ \n\r]*style[^>]*>.*?<[ \n\r]*/style[^>]*>");
                    content = regStyleContent.Replace(content, string.Empty);

                    //Replace tokens
                    content = content.Replace("__BASE_URL__", SysazoContext.Current.ApplicationPath);

                    // __MODULE_ID__ is replaced with the widget's ID so CSS selectors and markup
                    // stay specific to each widget instance on the page.
                    content = content.Replace("__MODULE_ID__", widget.ID.ToString());
                    return Localize(widget, content);
                }
                catch (Exception ex)
                {
                    _log.Error("Failed to get content for widget.", ex);
                    return string.Empty;
                }
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the javascript from the spec.
        /// </summary>
        /// <param name="widget">The widget to extend.</param>
        /// <returns>Javascript markup.</returns>
        public static string Script(this Widget widget)
        {
            XElement widgetSpec = widget.Specification();

            if (widgetSpec != null)
            {
                try
                {
                    // Reads the same html Content as Content, but keeps only the script blocks
                    // that Content strips.
                    string content = widgetSpec.Elements("Content").Where(a => a.Attribute("type").Value == "html").First().Value;

                    //Get the script tags.
                    Regex regScriptContent = new Regex(@"(?s)<[ \n\r]*script[^>]*>.*?<[ \n\r]*/script[^>]*>");
                    string scriptContent = string.Empty;

                    foreach (Match match in regScriptContent.Matches(content))
                    {
                        // Matches are joined in document order with no separator, so several
                        // script blocks come back as one string.
                        scriptContent += match.Value;
                    }

                    //Replace tokens
                    scriptContent = scriptContent.Replace("__BASE_URL__", SysazoContext.Current.ApplicationPath);

                    scriptContent = scriptContent.Replace("__MODULE_ID__", widget.ID.ToString());
                    return Localize(widget, scriptContent);
                }
                catch (Exception ex)
                {
                    _log.Error("Failed to get script for widget.", ex);
                    return string.Empty;
                }
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the style markup from the spec.
        /// </summary>
        /// <param name="widget">The widget to extend.</param>
        /// <returns>Style markup.</returns>
        public static string Style(this Widget widget)
        {
            XElement widgetSpec = widget.Specification();

            if (widgetSpec != null)
            {
                try
                {
                    // Mirrors Script, but collects style blocks, which includes the style block of
                    // the not-supported spec.
                    string content = widgetSpec.Elements("Content").Where(a => a.Attribute("type").Value == "html").First().Value;

                    //Get the style tags.
                    Regex regStyleContent = new Regex(@"(?s)<[ \n\r]*style[^>]*>.*?<[ \n\r]*/style[^>]*>");
                    string styleContent = string.Empty;

                    foreach (Match match in regStyleContent.Matches(content))
                    {
                        styleContent += match.Value;
                    }

                    //Replace tokens
                    styleContent = styleContent.Replace("__BASE_URL__", SysazoContext.Current.ApplicationPath);

                    return Localize(widget, styleContent.Replace("__MODULE_ID__", widget.ID.ToString()));
                }
                catch (Exception ex)
                {
                    _log.Error("Failed to get style for widget.", ex);
                    return string.Empty;
                }
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the title of the spec.
        /// </summary>
        /// <param name="original">The widget.</param>
        /// <returns>Spec name.</returns>
        public static string Title(this Widget original)
        {
            XElement definition = original.Specification();

            if (definition != null)
            {
                try
                {
                    // The title comes from the title attribute of ModulePrefs and may itself hold
                    // __msg_ tokens.
                    return Localize(original, definition.Element("ModulePrefs").Attribute("title").Value);
                }
                catch (Exception ex)
                {
                    _log.Error("Failed to get title for widget.", ex);
                    return string.Empty;
                }
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Serializes the widget's UserPref definitions to JSON for the settings editor. When an id
        /// is given, the widget is loaded from DashboardService and its saved WidgetData values
        /// replace the spec defaults. Otherwise the widget is looked up by name with an empty
        /// dictionary, so only the spec defaults apply. Returns an empty string when no widget or
        /// spec is found.
        /// </summary>
        public static string GetUISettings(string name, int? id)
        {
            PersistableDictionary dict = new PersistableDictionary();

            Widget widget = null;
            if (id.HasValue)
            {
                widget = ServiceLocator.Get<DashboardService>().GetWidget(id.Value);
                dict = widget.WidgetData;
            }
            else
            {
                widget = Get(name);
            }

            if (widget != null && widget.Specification() != null)
            {
                // Each UserPref must have a name attribute, and required must be "true" or "false"
                // when present, since bool.Parse throws on any other text. A missing datatype
                // defaults to "string".
                var query = from s in widget.Specification().Elements("UserPref")
                            select new
                            {
                                DataType = s.Attribute("datatype") == null ? "string" : s.Attribute("datatype").Value,
                                Name = s.Attribute("name").Value,
                                DisplayName = s.Attribute("display_name") == null ? string.Empty : widget.Localize(s.Attribute("display_name").Value),
                                Required = s.Attribute("required") != null && bool.Parse(s.Attribute("required").Value),
                                Default = dict.ContainsKey(s.Attribute("name").Value)
                                    ? dict[s.Attribute("name").Value]
                                    : (s.Attribute("default_value") != null ? widget.Localize(s.Attribute("default_value").Value) : string.Empty),
                                // Creates the additional object instead of NULL which is still valid for editing
                                EnumValues = s.Attribute("datatype") != null && s.Attribute("datatype").Value == "enum" ? GetEnum(widget, s) : string.Empty,
                                UIHint = s.Attribute("uihint") == null ? string.Empty : s.Attribute("uihint").Value
                            };

                // ToList runs the query here, so any missing attribute surfaces as an exception
                // from this call.
                return SerializationHelper.SerializeToJson(query.ToList());
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the datatype of the UserPref named key, "string" if it has none, or null when
        /// the widget, its spec or the pref is missing.
        /// </summary>
        public static string GetPropertyType(this Widget original, string key)
        {
            if (original == null || original.Specification() == null) { return null; }
            var prop = original.Specification().Elements("UserPref").Where(s => s.Attribute("name").Value == key).DefaultIfEmpty(null).First();
            if (prop != null)
            {
                return prop.Attribute("datatype") != null ? prop.Attribute("datatype").Value : "string";
            }
            return null;
        }

        /// <summary>
        /// Each __msg_word__ token is replaced by its phrase; the key is the text between "__msg_"
        /// and the last "__". For example, "__msg_title__" looks up "title". Because Replace acts
        /// on every occurrence, repeated tokens are all handled on the first match.
        /// </summary>
        public static string Localize(this Widget original, string text)
        {
            var regMessages = new Regex("__msg_\\w+__");
            foreach (Match match in regMessages.Matches(text))
            {
                text = text.Replace(match.Value, GetPhrase(original.Name, match.Value.RightAfter("__msg_").LeftBeforeLast("__")));
            }
            return text;
        }

        /// <summary>
        /// Builds the lookup keys from the current thread culture. For "en-US" and widget "Weather"
        /// with key "hi", it tries "weather_en_us_hi", then "weather_en_all_hi", then
        /// "weather_all_all_hi". A culture with no region yields "ALL" in the first key, so that
        /// key equals the second.
        /// </summary>
        public static string GetPhrase(string widgetName, string key)
        {
            // This is a simple enough procedure. We are going to try and find a phrase using key, 
            // 1) Widget name, language name, system language, key
            // 2) Widget name, language name, ALL, key
            // 3) Widget name, ALL, ALL, key
            // So overrides are possible on three different levels. This enables custom phrase "plugins", with the xml for the phrase,
            // as well as allowing system level updates for the language/phrase

            var phrases = new string[]
            {
                string.Format(@"{0}_{1}_{2}_{3}", widgetName, Thread.CurrentThread.CurrentCulture.Name.Split('-')[0], Thread.CurrentThread.CurrentCulture.Name.Split('-').ElementAtOrDefault(1) ?? "ALL", key).ToLower(),
                string.Format(@"{0}_{1}_ALL_{2}", widgetName, Thread.CurrentThread.CurrentCulture.Name.Split('-')[0], key).ToLower(),
                string.Format(@"{0}_ALL_ALL_{1}", widgetName, key).ToLower()
            };

            // The first key found wins, so the most specific culture file overrides the general
            // ones.
            foreach (string phrase in phrases)
            {
                if (Phrases.ContainsKey(phrase))
                {
                    var p = Phrases[phrase];
                    return p;
                }
            }

            // If this fails, return the input
            return key;
        }

        /// <summary>
        /// Returns a deferred query of value and display pairs from EnumValue children; the display
        /// text falls back to the value, and both are localized. It runs only when enumerated, here
        /// during JSON serialization.
        /// </summary>
        public static object GetEnum(this Widget original, XElement enumPref)
        {
            return from prop in enumPref.Elements("EnumValue")
                   select new KeyValuePair<string, string>(
                       original.Localize(prop.Attribute("value").Value),
                       prop.Attribute("display_value") == null
                           ? original.Localize(prop.Attribute("value").Value) : original.Localize(prop.Attribute("display_value").Value)
                   );
        }

        /// <summary>
        /// Retrieves the widget spec.
        /// </summary>
        /// <param name="widget">The widget from which we need the spec.</param>
        public static XElement Specification(this Widget widget)
        {
            // An ID of -1 selects the built-in not-supported spec; otherwise the file
            // App_Data/Widgets/<Name>.xml is loaded on every call. Failures are logged and give
            // null, which the callers treat as "no widget".
            XElement spec = null;
            try
            {
                if (widget.ID == -1)
                {
                    // This is a NOTFOUND widget
                    spec = GetNoSupportWidget();
                }
                else
                {
                    spec = XElement.Load(SysazoContext.Current.ApplicationDirectory + "App_Data/Widgets/" + widget.Name + ".xml");
                }
            }
            catch (Exception ex)
            {
                _log.Error("Could not load widget specification for " + widget.Name + ": " + ex.Message);
            }

            return spec;
        }

        #region Not supported

        /// <summary>
        /// Builds a spec in memory with the same shape as the widget files, so Content, Style and
        /// Title handle it unchanged. The CSS braces are doubled because of string.Format. {0}
        /// takes the resource title and {1} the resource body, and __MODULE_ID__ is left for the
        /// callers to replace.
        /// </summary>
        private static XElement GetNoSupportWidget()
        {
            return XElement.Parse(string.Format(@"<?xml version=""1.0"" encoding=""utf-8"" ?>
<Module>
  <ModulePrefs title=""{0}"" />
  <Content type=""html"">
    <![CDATA[ 
      <style type=""text/css"">
        .w__MODULE_ID__ .widget-head {{ background: #1676bc !important; }}
        .w__MODULE_ID__ .widget-head h3 {{ text-transform:uppercase; }}
        .w__MODULE_ID__ .widget-head a {{ display: none; }}
        .w__MODULE_ID__ .widget-content ul {{ margin: 10px!important;  }}
        .w__MODULE_ID__ .widget-content ul li {{ list-style:disc inside!important;  }}
        .w__MODULE_ID__ .widget-content .buttons {{ padding-left:0; font-size: 120%; }}
        .w__MODULE_ID__ .widget-content .buttons div.last.separator {{ margin-left:0; }}
      </style> 
      <div style=""padding:10px;"">
        {1}
      </div>
    ]]>
  </Content>
</Module>",
            Resources.SupportWidgetTitle, Resources.SupportWidget));
        }

        #endregion
    }
}
