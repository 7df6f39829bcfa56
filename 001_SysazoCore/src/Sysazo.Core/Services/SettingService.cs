#region Imports

using System;
using System.Collections.Generic;
using System.Data.Common;
using Sysazo.Core.Helpers;
using Sysazo.Core.Model;
using Sysazo.Core.Repositories;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Reflection;
using log4net;

#endregion

namespace Sysazo.Core.Services {
	/// <summary>
	/// Extension with helper methods for site, global, and system settings.
	/// </summary>
    public class SettingService {
        private const string ValueKey = "Value";
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Constructors

        public SettingService(CacheService cacheService, ISettingRepository settingRepository) {
            _cacheService = cacheService;
            _settingRepository = settingRepository;
        }

		#endregion

		#region Properties

		private readonly CacheService _cacheService;
        private readonly ISettingRepository _settingRepository;
        
		#endregion

		#region Methods

		private T Get<T>(int? siteID, string name, bool systemSetting, T defaultValue) {
			T value = defaultValue;
			// The cache holds the JSON of the value, or the marker "_default" when the setting is
			// absent, so a missing setting is not queried again on every read.
			string cachedValue = _cacheService.OnSettingLoad<string>(siteID, name, systemSetting);
			if (cachedValue == null) {
				PersistedValue persistedValue = _settingRepository.Get(siteID, name, systemSetting);
				if (persistedValue != null) {
					// A cast, not a conversion: the stored value must already be of type T. Later
					// reads come from the cache and go through JSON instead.
					value = (T) persistedValue.Value;
					_cacheService.OnSettingLoaded(siteID, name, systemSetting, value.ConvertToJson());
				}
				else {
					// The marker is cached, not the default value, so each caller still gets its
					// own default.
					_cacheService.OnSettingLoaded(siteID, name, systemSetting, "_default");
				}
			}
			else if (cachedValue != "_default") {
				value = cachedValue.ConvertFromJson<T>();
			}
			return value;
		}

        /// <summary>
        /// Returns a dictionary containing the settings of specified type.
        /// </summary>
        /// <param name="siteID">ID of the site whose settings to return, or null for system settings.</param>
        /// <param name="systemSetting">True to return system settings.</param>
        /// <returns>A dictionary containing the settings of specified type.</returns>
        public Dictionary<string, PersistedValue> Get(int? siteID, bool systemSetting = false) {
            return _settingRepository.Get(siteID, systemSetting);
        }

		/// <summary>
		/// Returns the value of a setting for a site.
		/// </summary>
		/// <typeparam name="T">Type of the returned value.</typeparam>
		/// <param name="siteID">ID of the site whose setting to return.</param>
		/// <param name="name">Name of the setting to return.</param>
		/// <returns>The value of the setting for the site.</returns>
		public T GetSiteSetting<T>(int siteID, string name) {
			return GetSiteSetting<T>(siteID, name, default(T));
		}

		/// <summary>
		/// Returns the value of a setting for a site.
		/// </summary>
		/// <typeparam name="T">Type of the returned value.</typeparam>
		/// <param name="siteID">ID of the site whose setting to return.</param>
		/// <param name="name">Name of the setting to return.</param>
		/// <param name="defaultValue">The value to return if the setting does not exist.</param>
		/// <returns>The value of the setting for the site.</returns>
		public T GetSiteSetting<T>(int siteID, string name, T defaultValue) {
			return Get(siteID, name, false, defaultValue);
		}

		/// <summary>
		/// Returns the value of a global setting.
		/// </summary>
		/// <typeparam name="T">Type of the returned value.</typeparam>
		/// <param name="name">Name of the setting to return.</param>
		/// <returns>The value of the global setting.</returns>
		public T GetGlobalSetting<T>(string name) {
			return GetGlobalSetting<T>(name, default(T));
		}

		/// <summary>
		/// Returns the value of a global setting.
		/// </summary>
        /// <typeparam name="T">Type of the returned value.</typeparam>
		/// <param name="name">Name of the setting to return.</param>
		/// <param name="defaultValue">The value to return if the setting does not exist.</param>
		/// <returns>The value of the global setting.</returns>
		public T GetGlobalSetting<T>(string name, T defaultValue) {
			// Global settings are the site-less, non-system settings.
			return Get(null, name, false, defaultValue);
		}

		/// <summary>
		/// Returns the value of a system setting.
		/// </summary>
		/// <typeparam name="T">Type of the returned value.</typeparam>
		/// <param name="setting">System setting to return.</param>
		/// <returns>The value of the system setting.</returns>
		public T GetSystemSetting<T>(SystemSetting setting) {
			return GetSystemSetting(setting, default(T));
		}

		/// <summary>
		/// Returns the value of a system setting.
		/// </summary>
        /// <typeparam name="T">Type of the returned value.</typeparam>
		/// <param name="setting">System setting to return.</param>
		/// <param name="defaultValue">The value to return if the setting does not exist.</param>
		/// <returns>The value of the system setting.</returns>
		public T GetSystemSetting<T>(SystemSetting setting, T defaultValue) {
			// The enum member's name is the key, so renaming a member changes which setting is
			// read.
			return Get(null, setting.ToString(), true, defaultValue);
		}

	    private void Remove(int? siteID, string name) {
			// The store is changed before the cache entry is dropped, so the next read reloads the
			// new state.
			_settingRepository.Remove(siteID, name);
			_cacheService.OnSettingRemoved(siteID, name);
		}

		/// <summary>
		/// Removes a global setting.
		/// </summary>
		/// <param name="name">Name of the setting to remove.</param>
		public void RemoveGlobalSetting(string name){
			Remove(null, name);
		}

		/// <summary>
		/// Removes a site setting.
		/// </summary>
		/// <param name="siteID">ID of the site whose setting to remove.</param>
		/// <param name="name">Name of the setting to remove.</param>
		public void RemoveSiteSetting(int siteID, string name) {
		    Remove(siteID, name);
		}

		/// <summary>
		/// Sets the value of a site setting.
		/// </summary>
        /// <typeparam name="T">Type of the set value.</typeparam>
		/// <param name="siteID">ID of the site whose setting to set.</param>
		/// <param name="name">Name of the setting to set.</param>
		/// <param name="value">Value to set.</param>
		public void SetSiteSetting<T>(int siteID, string name, T value) {
			Set(siteID, name, false, value);
		}

        /// <summary>
        /// Sets the value of a global setting.
        /// </summary>
        /// <typeparam name="T">Type of the set value.</typeparam>
        /// <param name="name">Name of the setting to set.</param>
        /// <param name="value">Value to set.</param>
        public void SetGlobalSetting<T>(string name, T value) {
			Set(null, name, false, value);
		}

		/// <summary>
		/// Sets the value of a global setting.
		/// </summary>
		/// <param name="name">Name of the setting to set.</param>
		/// <param name="value">Value to set.</param>
		/// <param name="type">Type of the setting to set.</param>
		public void SetGlobalSetting(string name, object value, Type type) {
			Set(null, name, false, value);
		}

		/// <summary>
		/// Sets the value of a site setting.
		/// </summary>
		/// <param name="siteID">ID of the site whose setting to set.</param>
		/// <param name="name">Name of the setting to set.</param>
		/// <param name="value">Value to set.</param>
		/// <param name="type">Type of the setting to set.</param>
		public void SetSiteSetting(int siteID, string name, object value, Type type) {
			Set(siteID, name, false, value);
		}

		/// <summary>
		/// Sets the value of a system setting.
		/// </summary>
        /// <typeparam name="T">Type of the set value.</typeparam>
		/// <param name="setting">System setting to set.</param>
		/// <param name="value">Value to set.</param>
		public void SetSystemSetting<T>(SystemSetting setting, T value) {
			Set(null, setting.ToString(), true, value);
		}

        internal void Set<T>(int? siteID, string name, bool systemSetting, T value) {
			// Reads the existing value to choose between insert and update.
			PersistedValue persistedValue = _settingRepository.Get(siteID, name, systemSetting);
			if (persistedValue == null) {
				persistedValue = new PersistedValue();
                // Every setting is stored with the name "Setting"; the setting's own name is
                // passed as a separate key.
                persistedValue.Name = "Setting";
				persistedValue.Value = value;
				_settingRepository.Insert(siteID, name, systemSetting, persistedValue);
			}
			else {
				persistedValue.Name = "Setting";
				persistedValue.Value = value;
				_settingRepository.Update(siteID, name, systemSetting, persistedValue);
			}
			// The cache entry is invalidated rather than refreshed; the next Get reloads it from
			// the repository.
			_cacheService.OnSettingUpdated(siteID, name, systemSetting);
		}

		#endregion
	}
}
