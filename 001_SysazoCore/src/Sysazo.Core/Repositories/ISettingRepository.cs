/*
 * Declares setting storage keyed by a nullable site ID and a name, and split by a system-setting
 * flag. Values are PersistedValue objects, read one at a time or as a dictionary keyed by name.
 */
using System.Collections.Generic;
using Sysazo.Core.Model;

namespace Sysazo.Core.Repositories
{
    public interface ISettingRepository
    {
        PersistedValue Get(int? siteID, string name, bool systemSetting);

        Dictionary<string, PersistedValue> Get(int? siteID, bool systemSetting);

        void Insert(int? siteID, string name, bool systemSetting, PersistedValue value);

        /// <summary>
        /// Unlike the other members, Remove takes no system-setting flag.
        /// </summary>
        void Remove(int? siteID, string name);

        void Update(int? siteID, string name, bool systemSetting, PersistedValue value);
    }
}
