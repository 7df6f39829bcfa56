using System;
using System.Collections.Generic;
using System.Linq;
using Sysazo.Core.Helpers;
using Sysazo.Core.Model;
using Sysazo.Core.Repositories;

namespace Sysazo.Core.Services
{
    /// <summary>
    /// The content types: the stored ContentType extensions, one per content class (ID = the class's full name).
    /// </summary>
    public class ContentTypeService
    {
        private readonly ExtensionService _extensionService;
        private readonly IContentRepository _contentRepository;

        public ContentTypeService(ExtensionService extensionService, IContentRepository contentRepository)
        {
            _extensionService = extensionService;
            _contentRepository = contentRepository;
        }

        public ContentType Get(string id)
        {
            return _extensionService.Get<ContentType>(id);
        }

        public ContentType Get<T>() where T : Content
        {
            return Get(typeof(T).FullName);
        }

        /// <summary>
        /// The content types of the section(s).
        /// </summary>
        public List<ContentType> Get(ContentSection section)
        {
            return GetAll().Where(x => x.Section != null && (x.Section.Value & section) != 0).ToList();
        }

        public List<ContentType> GetAll()
        {
            return GetAllInternal().DeepClone();
        }

        /// <summary>
        /// The cached content types themselves, for reading only.
        /// </summary>
        internal List<ContentType> GetAllInternal()
        {
            return _extensionService.GetAllInternal().OfType<ContentType>().ToList();
        }

        /// <summary>
        /// The content types whose class derives directly from the type.
        /// </summary>
        public List<ContentType> GetChildren(Type type)
        {
            return GetAll().Where(x => x.Type != null && x.Type.BaseType == type).ToList();
        }

        public List<ContentType> GetDescendants(Type type)
        {
            return GetAll().Where(x => x.Type != null && x.Type != type && type.IsAssignableFrom(x.Type)).ToList();
        }

        public ContentType GetParent(Type type)
        {
            return type == null || type.BaseType == null ? null : Get(type.BaseType.FullName);
        }

        public void Update(ContentType contentType)
        {
            _extensionService.Update(contentType);
        }

        /// <summary>
        /// Removes the content type; refused while any content (the recycle bin's too) has it.
        /// </summary>
        public void Remove(string id)
        {
            if (_contentRepository.GetAll(new List<string> { id }, 0) != null)
            {
                throw new InvalidOperationException("The content type " + id + " is in use.");
            }
            _extensionService.Remove(id);
        }
    }
}
