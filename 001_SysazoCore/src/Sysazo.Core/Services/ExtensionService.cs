/*
 * Keeps the registered extensions in a cache-backed list and gives callers deep copies of them.
 * Changes are written to the repository before the cache is told. GetAllInternal is the
 * read-through point: it asks the cache first and loads from the repository on a miss. Register
 * walks the candidate types and stores a row for each type whose full name has no row yet. It
 * fills that row from [DefaultValue] properties and a class-level [DefaultValues], and then
 * signals the cache that registration ran.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using log4net;
using Sysazo.Core.Helpers;
using Sysazo.Core.Model;
using Sysazo.Core.Repositories;
using Sysazo.Core.Search;

namespace Sysazo.Core.Services
{
    /// <summary>
    /// The registered extensions (content types, plugins, daemons, menu items) and their persisted settings.
    /// Callers get copies: change one and pass it to Update.
    /// </summary>
    public class ExtensionService
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly CacheService _cacheService;
        private readonly IExtensionRepository _extensionRepository;

        public ExtensionService(CacheService cacheService, IExtensionRepository extensionRepository)
        {
            _cacheService = cacheService;
            _extensionRepository = extensionRepository;
        }

        public IEnumerable<Extension> GetExtensions()
        {
            return GetAllInternal().DeepClone();
        }

        public T Get<T>() where T : Extension
        {
            return Get<T>(typeof(T).FullName);
        }

        public T Get<T>(string id) where T : Extension
        {
            // An extension with a matching ID but a different type gives null through the as-cast.
            // The clone keeps callers from changing the cached instance.
            var extension = GetAllInternal().FirstOrDefault(x => x.ID == id) as T;
            return extension == null ? null : (T)extension.DeepClone();
        }

        public void Update(Extension extension)
        {
            _extensionRepository.Update(extension);
            // The cache gets its own clone, so later changes to the caller's object do not reach
            // the cached copy.
            _cacheService.OnExtensionUpdated((Extension)extension.DeepClone());
        }

        public void Remove(string id)
        {
            _extensionRepository.Remove(id);
            _cacheService.OnExtensionRemoved(id);
        }

        /// <summary>
        /// The cached extensions themselves, for reading only.
        /// </summary>
        internal List<Extension> GetAllInternal()
        {
            var extensions = _cacheService.OnExtensionsLoad();
            if (extensions == null)
            {
                extensions = _extensionRepository.GetAll();
                _cacheService.OnExtensionsLoaded(extensions);
            }
            return extensions;
        }

        /// <summary>
        /// Stores the extension classes that have no row yet, with the values of their [DefaultValues]:
        /// a content class as a ContentType, any other as an instance of itself.
        /// </summary>
        internal void Register(IEnumerable<Type> types)
        {
            // This reads the repository directly rather than the cache. A type named "A.B" is
            // skipped when a row with ID "A.B" already exists.
            var ids = new HashSet<string>(_extensionRepository.GetAll().Select(x => x.ID));

            foreach (var type in types.Where(x => !ids.Contains(x.FullName)))
            {
                Extension extension;
                // Content classes are stored as a ContentType. Its Section is Files for a
                // Document, Folders for a Folder, and Content for anything else, with Document
                // tested first.
                if (typeof(Content).IsAssignableFrom(type))
                {
                    extension = new ContentType
                    {
                        ID = type.FullName,
                        IsGenerated = type.IsDefined(typeof(GeneratedCodeAttribute), false),
                        Section = typeof(Document).IsAssignableFrom(type) ? ContentSection.Files : typeof(Folder).IsAssignableFrom(type) ? ContentSection.Folders : ContentSection.Content
                    };
                }
                else
                {
                    // Non-public parameterless constructors are allowed, but a type without any
                    // parameterless constructor makes Activator throw.
                    extension = (Extension)Activator.CreateInstance(type, true);

                    // a setting's [DefaultValue] is its value until it is set
                    foreach (var property in type.GetProperties().Where(x => x.CanWrite && x.IsDefined(typeof(DefaultValueAttribute), true)))
                    {
                        var attribute = (DefaultValueAttribute)Attribute.GetCustomAttribute(property, typeof(DefaultValueAttribute));
                        property.SetValue(extension, ConvertDefault(attribute.Value, property.PropertyType), null);
                    }
                }

                // The class-level values are applied after the [DefaultValue] ones, so they win
                // for the same property. For a content class the keys are looked up on
                // ContentType, not on the class itself, and names with no matching property are
                // ignored.
                var defaults = (DefaultValuesAttribute)Attribute.GetCustomAttribute(type, typeof(DefaultValuesAttribute));
                if (defaults != null)
                {
                    foreach (var value in defaults.Values)
                    {
                        var property = extension.GetType().GetProperty(value.Key);
                        if (property != null)
                        {
                            property.SetValue(extension, ConvertDefault(value.Value, property.PropertyType), null);
                        }
                    }
                }

                _log.InfoFormat("Registering extension {0}", extension.ID);
                _extensionRepository.Insert(extension);
            }

            // The cache is notified even when no new type was stored.
            _cacheService.OnExtensionsRegistered();
        }

        // [DefaultValues] gives an order as "Created DESC" and lists as arrays.
        private static object ConvertDefault(object value, Type type)
        {
            // A string for a SortItem property is parsed, so "Created DESC" becomes Column
            // "Created" and Direction "DESC".
            if (value is string && type == typeof(SortItem)) return new SortItem((string)value);
            // Null and values already of the property's type are used as they are; anything else
            // is converted through its string form.
            if (value == null || type.IsInstanceOfType(value)) return value;
            return PersistanceHelper.ConvertFromString(PersistanceHelper.ConvertToString(value), type);
        }
    }
}
