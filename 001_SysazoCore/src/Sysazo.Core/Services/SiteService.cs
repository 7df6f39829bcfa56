/*
 * Manages sites and their host-name bindings, where each site record is a site ID paired with one
 * language and is identified by its LanguageID. Sites and bindings are read cache-first: a null
 * from the cache service triggers a repository load, and the result is handed back to the cache.
 * Public reads pass their results through Filter, which drops any record whose LanguageID the
 * permission service does not grant Read for; the Internal variants skip that check. Writes check
 * a site-level permission with no specific entity, change the repositories and then notify the
 * cache service, with binding replacement and language removal wrapped in a TransactionScope.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Reflection;
using log4net;
using System.Transactions;

using Sysazo.Core.Repositories;
using Sysazo.Core.Model;
using Sysazo.Core.Security;
using Sysazo.Core.Helpers;
using Sysazo.Core.Validation;

namespace Sysazo.Core.Services
{
    public class SiteService
    {
        private readonly CacheService _cacheService;
        private readonly PermissionService _permissionService;
        private readonly ISiteRepository _siteRepository;
        private readonly IBindingRepository _bindingRepository;

        /// <summary>
        /// Written to only by GetByHostNameInternal, for debug output of host-name matches.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// LanguageID that GetShared looks up.
        /// </summary>
        public static readonly int SharedID = -1;

        public SiteService(CacheService cacheService, PermissionService permissionService, ISiteRepository siteRepository, IBindingRepository bindingRepository)
        {
            _cacheService = cacheService;
            _permissionService = permissionService;
            _siteRepository = siteRepository;
            _bindingRepository = bindingRepository;
        }

        #region Site

        /// <summary>
        /// Creates a new language for the given site.
        /// </summary>
        public Site AddLanguage(int id, string languageCode)
        {
            // The Create check is made against the Site entity type with no ID, so it is not tied
            // to the site being extended.
            if (!_permissionService.HasPermission(EntityType.Site, null, AccessMask.Create))
            {
                throw new PermissionException(EntityType.Site, null, AccessMask.Create);
            }

            // Only the site ID and language code are set here; the site is looked up by
            // site.LanguageID afterwards, so the result depends on the repository call setting it.
            Site site = new Site()
            {
                ID = id,
                LanguageCode = languageCode
            };

            _siteRepository.AddLanguage(site);

            // The cache is notified before the Get below, which reads the site list through the
            // cache.
            _cacheService.OnSiteInserted();

            // Goes through Filter, so this returns null if the caller lacks Read on the new
            // language.
            return Get(site.LanguageID);
        }

        /// <summary>
        /// Permission constraint: Site granted for Read, else an empty list.
        /// </summary>
        public List<Site> GetAll()
        {
            return Filter(GetAllInternal());
        }

        internal List<Site> GetAllInternal()
        {
            List<Site> sites = _cacheService.OnSitesLoad();

            if (sites == null)
            {
                sites = _siteRepository
                    .GetAll()
                    .OrderBy(s => s.ID)
                    .ThenBy(s => s.Weight == null ? s.LanguageID + short.MaxValue : s.Weight.Value)
                    .ToList();

                _cacheService.OnSitesLoaded(sites);
            }

            return sites;
        }

        /// <summary>
        /// Permission constraint: Site granted for Read, else null.
        /// </summary>
        public Site Get(int languageID)
        {
            return Filter(GetInternal(languageID));
        }

        /// <summary>
        /// Returns the record for one language with no permission check, or null if none has that
        /// LanguageID.
        /// </summary>
        public Site GetInternal(int languageID)
        {
            return GetAllInternal().FirstOrDefault(s => s.LanguageID == languageID);
        }

        /// <summary>
        /// Permission constraint: Site granted for Read, else an empty list.
        /// </summary>
        public List<Site> GetLanguages(int siteID)
        {
            return Filter(GetLanguagesInternal(siteID));
        }

        public List<Site> GetLanguagesInternal(int siteID)
        {
            // Keeps the order set in GetAllInternal: by weight, then by the LanguageID offset.
            return GetAllInternal().Where(s => s.ID == siteID).ToList();
        }

        #endregion

        #region Bindings

        public List<Binding> GetAllBindings()
        {
            List<Binding> bindings = _cacheService.OnBindingsLoad();

            if (bindings == null)
            {
                // Unlike sites, bindings are not sorted, so "first" in the lookups below means
                // repository order.
                bindings = _bindingRepository.GetAll();

                _cacheService.OnBindingsLoaded(bindings);
            }

            return bindings;
        }

        public void SetBindings(int siteID, int? languageID, List<Binding> bindings)
        {
            if (!_permissionService.HasPermission(EntityType.Site, null, AccessMask.Administer))
            {
                throw new PermissionException(EntityType.Site, null, AccessMask.Create);
            }

            SetBindingsInternal(siteID, languageID, bindings);
        }

        // Sets the bindings without the Administer check: RemoveLanguage moves them under its own Delete check.
        private void SetBindingsInternal(int siteID, int? languageID, List<Binding> bindings)
        {
            // A null list removes every binding of this site and language without inserting any.
            if (bindings == null)
            {
                bindings = new List<Binding>();
            }

            // Each binding is stamped with the target site and language, replacing whatever the
            // caller set. Validation runs before the transaction opens, so if it throws, no old
            // binding has been removed.
            bindings.ForEach(x =>
            {
                x.SiteID = siteID;
                x.LanguageID = languageID;

                ValidationRunner.Validate(x);
            });

            // A null languageID matches only site-level bindings, because int? equality treats
            // null as equal only to null.
            List<Binding> oldBindings = GetBindings(siteID, languageID);

            using (TransactionScope ts = new TransactionScope())
            {
                oldBindings.ForEach(x => _bindingRepository.Remove(x.ID));
                bindings.ForEach(x => _bindingRepository.Insert(x));

                ts.Complete();
            }

            // The cache is notified only after the transaction has completed.
            _cacheService.OnBindingsSet();
        }

        public List<Binding> GetBindings(int siteID, int? languageID = null)
        {
            return GetAllBindings().Where(b => b.SiteID == siteID && b.LanguageID == languageID).ToList();
        }

        public Binding GetBestBinding(Site site)
        {
            Binding result = null;

            // Takes every binding of the site, whatever its language.
            List<Binding> bindings = GetAllBindings().Where(b => b.SiteID == site.ID).ToList();

            if (!CollectionHelper.IsNullOrEmpty(bindings))
            {
                //Try to retrieve a binding from the current Host Name first
                string host = HttpContext.Current != null && HttpContext.Current.Request != null ? HttpContext.Current.Request.Url.Host : null;
                // The query is deferred, so it is enumerated again by each lookup below.
                var languageBindings = bindings.Where(x => x.LanguageID == site.LanguageID);
                {
                    // Outside an HTTP request the host is null, so both host-matching steps are
                    // skipped.
                    if (host != null)
                    {
                        result = languageBindings.FirstOrDefault(x => x.HostName.Equals(host, StringComparison.OrdinalIgnoreCase));
                    }

                    //If none, pick the first one of the current language...
                    result = result ?? languageBindings.FirstOrDefault();

                    //If none, find a language independent binding from the current Host Name
                    if (result == null && host != null)
                    {
                        // This searches all bindings of the site, including those of other
                        // languages, not only bindings with a null LanguageID.
                        result = bindings.FirstOrDefault(x => x.HostName.Equals(host, StringComparison.OrdinalIgnoreCase));
                    }
                }

                //If none, retrieve the global binding
                result = result ?? bindings.FirstOrDefault();
            }

            return result;
        }

        /// <summary>
        /// Permission constraint: the site's permission must be granted for Read, else null .
        /// </summary>
        public Site GetByHostName(string hostname)
        {
            bool temp;
            // The site-binding flag is not needed by this public overload.
            return Filter(GetByHostNameInternal(hostname, out temp));
        }

        public Site GetByHostNameInternal(string hostname, out bool siteBinding)
        {
            Site result = null;

            // retrieve binding by host name
            Binding binding = GetAllBindings().FirstOrDefault(x => x.HostName.Equals(hostname, StringComparison.OrdinalIgnoreCase));
            if (binding != null)
            {
                result = binding.Site;
                // True when the matched binding belongs to no specific language.
                siteBinding = !binding.LanguageID.HasValue;
            }
            else
            {
                // An unknown host falls back to the default site, which is null if no record is
                // marked default.
                result = GetDefaultInternal();
                siteBinding = true;
            }

            // Checking IsDebugEnabled first avoids formatting the message when debug logging is
            // off.
            if (result != null && _log.IsDebugEnabled)
            {
                _log.DebugFormat("{0} matches {1} [{2}]", hostname, result.SystemName, result.LanguageCode);
            }

            return result;
        }

        /// <summary>
        /// Permission constraint: the site's permission must be granted for Read, else null .
        /// </summary>
        public Site GetDefault()
        {
            // Filters before searching, so if several records are marked default, the first one
            // the caller may read is returned.
            return GetAll().FirstOrDefault(s => s.IsDefault);
        }

        public Site GetDefaultInternal()
        {
            return GetAllInternal().FirstOrDefault(s => s.IsDefault);
        }

        /// <summary>
        /// Gets site + language with ID SharedID (the "shared" pseudo-site).
        /// </summary>
        public Site GetShared()
        {
            // Goes through GetInternal, so no Read check is applied.
            return GetInternal(SiteService.SharedID);
        }

        /// <summary>
        /// Permission constraint: Create for the Site to add.
        /// </summary>
        public void Insert(Site site)
        {
            if (!_permissionService.HasPermission(EntityType.Site, null, AccessMask.Create))
            {
                throw new PermissionException(EntityType.Site, null, AccessMask.Create);
            }

            // Validation runs before any repository write.
            ValidationRunner.Validate(site);

            _siteRepository.Insert(site);

            _cacheService.OnSiteInserted();
        }

        /// <summary>
        /// Removes the specific language from the site. If it was the last one, delete the site as well.
        /// </summary>
        public void RemoveLanguage(int languageID)
        {
            if (!_permissionService.HasPermission(EntityType.Site, null, AccessMask.Delete))
            {
                throw new PermissionException(EntityType.Site, null, AccessMask.Delete);
            }

            // Uses the unfiltered lookup, so an unknown LanguageID returns silently without
            // removing anything.
            Site removed = GetInternal(languageID);

            if (removed == null)
            {
                return;
            }

            if (_siteRepository.HasContent(languageID))
            {
                throw new InvalidOperationException("The site must be empty.");
            }

            using (TransactionScope ts = new TransactionScope())
            {
                // remove bindings of language
                GetBindings(removed.ID, removed.LanguageID).ForEach(x => _bindingRepository.Remove(x.ID));

                // remove site+language
                _siteRepository.RemoveLanguage(languageID);

                Site defaultSite;
                // Reads from the repository rather than the cache, so the count reflects the
                // removal just made in this transaction.
                List<Site> sites = _siteRepository.GetAll().Where(x => x.ID == removed.ID).ToList();

                // move language binding to site binding, if only one left after language removal
                if (sites.Count == 1)
                {
                    defaultSite = sites[0];

                    List<Binding> oldBindings = GetBindings(defaultSite.ID, defaultSite.LanguageID);
                    // The nested TransactionScope in SetBindingsInternal uses the default Required
                    // option, so it joins this transaction.
                    SetBindingsInternal(defaultSite.ID, defaultSite.LanguageID, null);

                    List<Binding> bindings = GetBindings(defaultSite.ID, null);
                    bindings.AddRange(oldBindings);
                    // SetBindingsInternal re-stamps every binding in the merged list with a null
                    // LanguageID and validates it.
                    SetBindingsInternal(defaultSite.ID, null, bindings);
                }
                else if (sites.Count == 0) // aka. the actual site itself has been removed...
                {
                    // When no language is left, the site-level bindings are removed before the
                    // site record itself.
                    GetBindings(removed.ID, null).ForEach(x => _bindingRepository.Remove(x.ID));

                    // remove site
                    _siteRepository.Remove(removed.ID);
                }

                ts.Complete();
            }

            // The cache is notified only after the commit.
            _cacheService.OnLanguageRemoved(languageID);
        }

        public void SetDefault(int id)
        {
            if (!_permissionService.HasPermission(EntityType.Site, null, AccessMask.Administer))
            {
                throw new PermissionException(EntityType.Site, null, AccessMask.Create);
            }

            // The cache is notified after the repository change.
            _siteRepository.SetDefault(id);

            _cacheService.OnSiteUpdated();

        }

        /// <summary>
        /// Permission constraint: Administration for the Site to update.
        /// </summary>
        public void Update(Site site)
        {
            if (!_permissionService.HasPermission(EntityType.Site, null, AccessMask.Administer))
            {
                throw new PermissionException(EntityType.Site, null, AccessMask.Create);
            }

            // Validation runs before the update is written.
            ValidationRunner.Validate(site);

            _siteRepository.Update(site);

            _cacheService.OnSiteUpdated();
        }

        #endregion

        internal List<Site> Filter(List<Site> sites)
        {
            // Always returns a new list, possibly empty, holding only the sites TryFilter passes.
            return sites.Where(x => Filter(x) != null).ToList();
        }

        internal Site Filter(Site site)
        {
            if (TryFilter(site) != FilterReason.None)
            {
                return null;
            }

            return site;
        }

        /// <summary>
        /// Permission is checked per LanguageID, so one language of a site can be readable while
        /// another is not.
        /// </summary>
        internal FilterReason TryFilter(Site site)
        {
            if (site == null)
            {
                return FilterReason.NotFound;
            }
            else if (!_permissionService.HasPermission(EntityType.Site, site.LanguageID, AccessMask.Read))
            {
                return FilterReason.Unauthorized;
            }
            else
            {
                return FilterReason.None;
            }
        }
    }
}
