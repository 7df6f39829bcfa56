using System;
using System.Web.Script.Serialization;

namespace Sysazo.Core.Model
{
    /// <summary>
    /// A registered extension (content type, daemon, plugin, menu item, ...), stored in the Extension table.
    /// ID is the full name of the extension's class; names, description and icon come from its
    /// [Render] and [Icon] attributes.
    /// </summary>
    [Serializable]
    public abstract class Extension : IDeepCloneable
    {
        private string _id;

        public string ID
        {
            get { return _id ?? GetType().FullName; }
            set { _id = value; }
        }

        /// <summary>
        /// The class name of the extension.
        /// </summary>
        public string Name
        {
            get { return ID.Substring(ID.LastIndexOf('.') + 1); }
        }

        public string DisplayName
        {
            get
            {
                var render = GetAttribute<RenderAttribute>();
                return render != null && render.GetName() != null ? render.GetName() : Name;
            }
        }

        public string Description
        {
            get
            {
                var render = GetAttribute<RenderAttribute>();
                return render != null ? render.GetDescription() : null;
            }
        }

        public string Icon
        {
            get
            {
                var icon = GetAttribute<IconAttribute>();
                return icon != null ? icon.Icon : null;
            }
        }

        public bool IsEnabled { get; set; }

        /// <summary>
        /// True for content types designed in the admin (their code is generated).
        /// </summary>
        public bool IsGenerated { get; set; }

        /// <summary>
        /// The generated code of a designed content type.
        /// </summary>
        [ScriptIgnore]
        public string Code { get; set; }

        public ContentSection? Section { get; set; }

        public int? Weight { get; set; }

        /// <summary>
        /// True when the class of the extension is loaded.
        /// </summary>
        public virtual bool IsLoaded
        {
            get { return true; }
        }

        private T GetAttribute<T>() where T : Attribute
        {
            var type = GetType().FullName == ID ? GetType() : BootStrapper.GetExtensionType(ID);
            return type == null ? null : (T)Attribute.GetCustomAttribute(type, typeof(T));
        }

        public virtual object DeepClone()
        {
            return MemberwiseClone();
        }
    }
}
