/*
 * PersistedField describes one property of a persisted component and derives all of its display,
 * layout, validation and template metadata from its Attributes list on every read, without
 * caching. Each getter looks up at most one attribute of a given type and falls back to null,
 * true, the property name or an empty dictionary when that attribute is absent. Because the
 * lookups use SingleOrDefault, a list holding two attributes of the same type makes the matching
 * getters throw InvalidOperationException. Template combines explicit hints, read-only state and
 * the property's CLR type into a single template name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Linq;
using Sysazo.Core.Helpers;

namespace Sysazo.Core.Model
{
	[DebuggerDisplay("{Name} = {Value}")]
	public class PersistedField : PersistedValue
	{
		/// <summary>
		/// Starts with an empty list so every attribute-based getter returns its fallback instead
		/// of failing on a null list.
		/// </summary>
		public PersistedField()
		{
			Attributes = new List<Attribute>();
		}

		/// <summary>
		/// Copies the descriptor's attributes into a new List, so later edits to Attributes do not
		/// change the descriptor's own collection.
		/// </summary>
		public PersistedField(PropertyDescriptor property)
		{
			Name = property.Name;
			PropertyType = property.PropertyType;
			ComponentType = property.ComponentType;
			Attributes = property.Attributes.Cast<Attribute>().ToList();
		}

		public Type PropertyType { get; set; }

		public Type ComponentType { get; set; }

		public List<Attribute> Attributes { get; set; }

		public bool IsReadOnly
		{
			get
			{
				// A field counts as read-only only when a PersistedAttribute is present and sets
				// IsReadOnly; without one it is editable.
				var attribute = Attributes.OfType<PersistedAttribute>().SingleOrDefault();
				return attribute != null && attribute.IsReadOnly;
			}
		}

		public string DisplayName
		{
			get
			{
				// Falls back to Name both when no RenderAttribute exists and when its GetName
				// returns null.
				var attribute = Attributes.OfType<RenderAttribute>().SingleOrDefault();
				if (attribute == null) return Name;

				if (attribute.GetName() != null) return attribute.GetName();
				return Name;
			}
		}

		public string ExportTitle
		{
			get
			{
				var attribute = Attributes.OfType<RenderAttribute>().SingleOrDefault();
				if (attribute == null) return null;

				return attribute.ExportTitle;
			}
		}

		public string Description
		{
			get
			{
				var attribute = Attributes.OfType<RenderAttribute>().SingleOrDefault();
				if (attribute == null) return null;

				return attribute.GetDescription();
			}
		}

		public bool ShowForDisplay
		{
			get
			{
				// Defaults to true so fields without a RenderAttribute are shown; ShowForEdit
				// below follows the same rule.
				var attribute = Attributes.OfType<RenderAttribute>().SingleOrDefault();
				if (attribute == null) return true;

				return attribute.ShowForDisplay;
			}
		}

		public bool ShowForEdit
		{
			get
			{
				var attribute = Attributes.OfType<RenderAttribute>().SingleOrDefault();
				if (attribute == null) return true;

				return attribute.ShowForEdit;
			}
		}

		public short? Weight
		{
			get
			{
				// Null when no RenderAttribute is present, so callers cannot tell a missing weight
				// from one the attribute itself leaves null.
				return Attributes.OfType<RenderAttribute>().SingleOrDefault() != null
						? Attributes.OfType<RenderAttribute>().SingleOrDefault().GetWeight()
						: null;
			}
		}

		public string LayoutCss
		{
			get
			{
				var attribute = Attributes.OfType<LayoutAttribute>().SingleOrDefault();
				if (attribute == null) return null;

				return attribute.Layout;
			}
		}

		public string CustomCss
		{
			get
			{
				var attribute = Attributes.OfType<LayoutAttribute>().SingleOrDefault();
				if (attribute == null) return null;

				return attribute.Custom;
			}
		}

		public string Align
		{
			get
			{
				var attribute = Attributes.OfType<LayoutAttribute>().SingleOrDefault();
				if (attribute == null) return null;

				return attribute.Align;
			}
		}

		public string Width
		{
			get
			{
				var attribute = Attributes.OfType<LayoutAttribute>().SingleOrDefault();
				if (attribute == null) return null;

				return attribute.Width;
			}
		}

		public string Height
		{
			get
			{
				var attribute = Attributes.OfType<LayoutAttribute>().SingleOrDefault();
				if (attribute == null) return null;

				return attribute.Height;
			}
		}

		public object DefaultValue
		{
			get
			{
				// Returns null both when no DefaultValueAttribute exists and when its Value is
				// null.
				return Attributes.OfType<DefaultValueAttribute>().SingleOrDefault() != null
					? Attributes.OfType<DefaultValueAttribute>().SingleOrDefault().Value
					: null;
			}
		}

		public bool IsRequired
		{
			get { return Attributes.OfType<RequiredAttribute>().SingleOrDefault() != null; }
		}

		public int? StringLength
		{
			get
			{
				var attribute = Attributes.OfType<StringLengthAttribute>().SingleOrDefault();
				// Only the maximum length is exposed; any minimum length set on the attribute is
				// not read here.
				return attribute != null ? (int?)attribute.MaximumLength : null;
			}
		}

		public object MinValue
		{
			get
			{
				// Minimum and Maximum come back as the objects the RangeAttribute holds, so
				// callers must handle the types it was built with.
				var attribute = Attributes.OfType<RangeAttribute>().SingleOrDefault();
				return attribute != null ? attribute.Minimum : null;
			}
		}

		public object MaxValue
		{
			get
			{
				var attribute = Attributes.OfType<RangeAttribute>().SingleOrDefault();
				return attribute != null ? attribute.Maximum : null;
			}
		}

		public string Pattern
		{
			get
			{
				var attribute = Attributes.OfType<RegularExpressionAttribute>().SingleOrDefault();
				return attribute != null ? attribute.Pattern : null;
			}
		}

		public IDictionary<string, object> ControlParameters
		{
			get
			{
				var attribute = Attributes.OfType<UIHintAttribute>().SingleOrDefault();
				// A new empty dictionary is built on each call when no UIHintAttribute exists, so
				// entries added to it are not kept.
				return attribute == null
					? new Dictionary<string, object>()
					: attribute.ControlParameters;
			}
		}

		public string Template
		{
			get
			{
				// Checks run in a fixed order: UIHint, then DataType, then read-only, then the CLR
				// type, so a hint wins over the type; for example a read-only int gives
				// "ReadOnly", and an int marked DataType.Currency gives "Currency".
				string template = null;
				var uiHintAttribute = Attributes.OfType<UIHintAttribute>().SingleOrDefault();
				var dataTypAttribute = Attributes.OfType<DataTypeAttribute>().SingleOrDefault();

				if (uiHintAttribute != null && uiHintAttribute.UIHint != null)
				{
					template = uiHintAttribute.UIHint;
				}
				else if (dataTypAttribute != null)
				{
					// For DataType.Custom the enum name would be "Custom", so the attribute's
					// CustomDataType string is used as the template instead.
					if (dataTypAttribute.DataType == DataType.Custom)
					{
						template = dataTypAttribute.CustomDataType;
					}
					else
					{
						// The enum member's name becomes the template, e.g. DataType.EmailAddress
						// gives "EmailAddress".
						template = dataTypAttribute.DataType.ToString();
					}
				}
				else if (IsReadOnly)
				{
					template = "ReadOnly";
				}
				else if (PropertyType == typeof(bool) || PropertyType == typeof(bool?))
				{
					template = "Boolean";
				}
				else if (PropertyType == typeof(decimal) || PropertyType == typeof(decimal?) ||
						PropertyType == typeof(double) || PropertyType == typeof(double?) ||
						PropertyType == typeof(float) || PropertyType == typeof(float?))
				{
					template = "Decimal";
				}
				else if (PropertyType == typeof(byte) || PropertyType == typeof(byte?) ||
						PropertyType == typeof(short) || PropertyType == typeof(short?) ||
						PropertyType == typeof(int) || PropertyType == typeof(int?) ||
						PropertyType == typeof(long) || PropertyType == typeof(long?) ||
						PropertyType == typeof(sbyte) || PropertyType == typeof(sbyte?) ||
						PropertyType == typeof(ushort) || PropertyType == typeof(ushort?) ||
						PropertyType == typeof(uint) || PropertyType == typeof(uint?) ||
						PropertyType == typeof(ulong) || PropertyType == typeof(ulong?))
				{
					template = "Integer";
				}
				else if (PropertyType == typeof(DateTime) || PropertyType == typeof(DateTime?))
				{
					template = "DateTime";
				}
				else if (PropertyType == typeof(TimeSpan) || PropertyType == typeof(TimeSpan?))
				{
					template = "Duration";
				}
				else if (PropertyType == typeof(string))
				{
					template = "Text";
				}
				else if (PropertyType == typeof(ContentRef))
				{
					template = "Content";
				}
				else if (PropertyType == typeof(RoleRef))
				{
					template = "Role";
				}
				else if (PropertyType == typeof(SiteRef))
				{
					template = "Site";
				}
				else if (PropertyType == typeof(UserRef))
				{
					template = "User";
				}
				else if (typeof(System.Collections.IList).IsAssignableFrom(PropertyType))
				{
					var elementType = PersistanceHelper.GetElementType(PropertyType);

					if (elementType == typeof(ContentRef))
					{
						template = "Contents";
					}
					else if (elementType == typeof(RoleRef))
					{
						template = "Roles";
					}
					else if (elementType == typeof(SiteRef))
					{
						template = "Sites";
					}
					else if (elementType == typeof(UserRef))
					{
						template = "Users";
					}
					else if (elementType == typeof(string))
					{
						template = "SelectMany";
					}
				}

				// Null when no rule matches, e.g. for a Guid property with no hint attributes.
				return template;
			}
		}
	}
}
