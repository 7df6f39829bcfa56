/*
 * Renders a read-only HTML view of a content item's persisted fields. OnLoad stores the item, puts
 * the markup from GetView into a literal, and shows a back link to the parent when the page's
 * Content is not set to always display in menu. GetView walks the persisted fields, skips those
 * not marked for display, and writes each as a labelled div whose body depends on the field's
 * template name. Option lists show localized text with the raw value; user, role and content
 * references show icons and links. Content references with no loaded item but a language ID link
 * to that site instead. Unlisted templates fall back to the HTML-encoded value.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Sysazo.Core.Helpers;
using Sysazo.Core.Model;
using Sysazo.Lemoon.Helpers;
using Sysazo.Lemoon.Properties;
using Sysazo.Lemoon.Web.UI.Admin;
using Content = Sysazo.Core.Model.Content;

namespace Sysazo.Lemoon.Admin._Content._View
{
	public class Default : ViewContentBase
	{
		/// <summary>
		/// Item being displayed; GetView reads its fields, so it must be set before GetView runs.
		/// </summary>
		private Content _content;

		protected Literal fields;
		protected Web.UI.Admin.WebControls.Anchor back;

		public override void OnLoad(Sysazo.Core.Model.Content content)
		{
			_content = content;
			fields.Text = GetView();

			if (!Content.DisplayInMenu.HasFlag(DisplayInMenu.ShowAlways))
			{
				back.HRef = Content.Parent.AdminUrl();
				back.Text = String.Concat("<span class=\"icon-12 grey arrow-left\"></span>", String.Format(Resources.BackToParent, HttpUtility.HtmlEncode(Content.Parent.MenuTitle())));
				back.Visible = true;
			}
		}

		private string GetView()
		{
			// The StringWriter collects the markup; HtmlTextWriter tracks open tags so each
			// RenderEndTag closes the most recent one.
			var strWriter = new StringWriter();
			var writer = new HtmlTextWriter(strWriter);

			foreach (var field in this._content.GetPersistedFields())
			{
				// Declared inside the loop so a match from an earlier field cannot carry over into
				// the Radio/Select check below.
				Web.UI.WebControls.ListItem<string> option = null;

				if (field.ShowForDisplay)
				{
					// AddAttribute applies to the next RenderBeginTag, so the class must be added
					// just before its div.
					writer.AddAttribute(HtmlTextWriterAttribute.Class, "field");
					writer.RenderBeginTag(HtmlTextWriterTag.Div);
					writer.RenderBeginTag(HtmlTextWriterTag.Label);
					writer.Write(HttpUtility.HtmlEncode(field.DisplayName));
					writer.RenderEndTag();
					writer.AddAttribute(HtmlTextWriterAttribute.Class, "text");
					writer.RenderBeginTag(HtmlTextWriterTag.Div);

					switch (field.Template)
					{
						case "SelectMany":
						case "CheckBoxList":
						case "CheckBoxes":
							if (field.Value != null)
							{
								// Value is expected to be a list of option values, each matched
								// against the localized options.
								var options = field.GetLocalizedOptions<String>();

								foreach (var item in (field.Value as List<String>))
								{
									// SingleOrDefault throws if two options share a value; for
									// value "r" with option text "Red" the output is "Red (r)".
									option = options.SingleOrDefault(x => x.Value == item);

									if (option != null)
									{
										writer.Write(String.Format("{0} ({1})<br />", HttpUtility.HtmlEncode(option.Text), HttpUtility.HtmlEncode(item)));
									}
									else
									{
										// A stored value with no matching option is shown encoded
										// on its own.
										writer.Write(String.Concat(HttpUtility.HtmlEncode(item), "<br />"));
									}
								}
							}

							break;

						case "User":
							// Both the reference and the object it resolves to must be non-null
							// before the name is shown.
							if ((field.Value != null) && (((UserRef)field.Value).Value != null))
							{
								writer.Write(String.Format("<span class=\"icon-12 user\"></span>{0}", HttpUtility.HtmlEncode(((UserRef)field.Value).Value.DisplayName)));
							}

							break;

						case "Role":
							if ((field.Value != null) && (((RoleRef)field.Value).Value != null))
							{
								writer.Write(String.Format("<span class=\"icon-12 role\"></span>{0}", HttpUtility.HtmlEncode(((RoleRef)field.Value).Value.Name)));
							}

							break;

						case "Users":
							if (field.Value != null)
							{
								foreach (var user in field.Value as List<UserRef>)
								{
									if (user.Value != null)
									{
										writer.Write(String.Format("<span class=\"icon-12 user\"></span>{0}<br />", HttpUtility.HtmlEncode(user.Value.DisplayName)));
									}
								}
							}

							break;

						case "Roles":
							if (field.Value != null)
							{
								foreach (var role in field.Value as List<RoleRef>)
								{
									if (role.Value != null)
									{
										writer.Write(String.Format("<span class=\"icon-12 user\"></span>{0}<br />", HttpUtility.HtmlEncode(role.Value.Name)));
									}
								}
							}

							break;

						case "Content":
						case "Page":
						case "Folder":
						case "File":
						case "PageFile":
						case "FileContent":
							if (field.Value != null)
							{
								if (((ContentRef)field.Value).Value != null)
								{
									var item = ((ContentRef)field.Value).Value;

									// Documents get a thumbnail linking to their public URL in a
									// new window, followed by a clearing div, before the common
									// link.
									if (item is Document)
									{
										writer.Write(HtmlFragment.Thumbnail(item as Document, item.Url(true, true, true, null), "_blank", null, item.MenuTitle(), false, false, false, false, null));
										writer.Write(String.Format("<div class=\"clear\"></div>"));
									}

									// The link points to the admin URL while its tooltip shows the
									// public URL.
									writer.Write(String.Format("<span class=\"icon-12 {0}\"></span><a href=\"{1}\" title=\"{2}\">{3}</a>",
									HttpUtility.HtmlEncode(item.ContentType.Icon),
									HttpUtility.HtmlEncode(item.AdminUrl()),
									HttpUtility.HtmlEncode(item.Url()),
									HttpUtility.HtmlEncode(item.MenuTitle())));
								}
								else if (((ContentRef)field.Value) != null && ((ContentRef)field.Value).LanguageID.HasValue)
								{
									var item = this.SiteService.Get(((ContentRef)field.Value).LanguageID.Value);

									if (item != null)
									{
										writer.Write(String.Format("<span class=\"icon-12 site\"></span><a href=\"{0}\" title=\"{1}\">{2}</a><br/>",
											HttpUtility.HtmlEncode(item.AdminUrl()),
											HttpUtility.HtmlEncode(item.Url()),
											HttpUtility.HtmlEncode(item.Title)));
									}
								}
							}

							break;

						case "Contents":
						case "Pages":
						case "Folders":
						case "Files":
							if (field.Value != null)
							{
								// Each list entry follows the same rule as single references: a
								// resolved item first, otherwise a site by language ID.
								foreach (var item in (List<ContentRef>)field.Value)
								{
									if (item != null && item.Value != null)
									{
										var content = item.Value;
										writer.Write(String.Format("<span class=\"icon-12 {0}\"></span><a href=\"{1}\" title=\"{2}\">{3}</a><br/>",
										HttpUtility.HtmlEncode(content.ContentType.Icon),
										HttpUtility.HtmlEncode(content.AdminUrl()),
										HttpUtility.HtmlEncode(content.Url()),
										HttpUtility.HtmlEncode(content.MenuTitle())));
									}
									else if (item != null && item.LanguageID.HasValue)
									{
										var site = this.SiteService.Get((int)item.LanguageID);

										if (site != null)
										{
											writer.Write(String.Format("<span class=\"icon-12 site\"></span><a href=\"{0}\" title=\"{1}\">{2}</a><br/>",
												HttpUtility.HtmlEncode(site.AdminUrl()),
												HttpUtility.HtmlEncode(site.Url()),
												HttpUtility.HtmlEncode(site.Title)));
										}
									}
								}
							}

							break;

						case "Html":
						case "HtmlText":
							// HTML templates are written as stored, not encoded, so the markup
							// renders inside the preview div.
							writer.Write(String.Format("<div class=\"preview\">{0}</div>", field.Value));

							break;

						case "Radio":
						case "Select":
							if (field.Value != null)
							{
								// With a null value, option stays null and the else branch writes
								// the value directly.
								option = field.GetLocalizedOptions<String>().SingleOrDefault(x => x.Value == field.Value.ToString());
							}

							if (option != null)
							{
								writer.Write(String.Format("{0} ({1})", HttpUtility.HtmlEncode(option.Text), HttpUtility.HtmlEncode(field.Value)));
							}
							else
							{
								writer.Write(HttpUtility.HtmlEncode(field.Value));
							}

							break;

						case "FormPicker":
							// The value is read as a content type name; DisplayName is shown when
							// present, otherwise Name.
							var formPickerContentType = ContentTypeService.Get(field.Value as string);

							if (formPickerContentType != null)
							{
								writer.Write(HttpUtility.HtmlEncode(String.IsNullOrEmpty(formPickerContentType.DisplayName) ? formPickerContentType.Name : formPickerContentType.DisplayName));
							}

							break;

						default:
							// Any template not listed above shows its value HTML-encoded.
							writer.Write(HttpUtility.HtmlEncode(field.Value));
							break;
					}

					writer.RenderEndTag(); // Div (.text)
					writer.RenderEndTag(); // Div (.field)
				}
			}

			return strWriter.ToString();
		}
	}
}
