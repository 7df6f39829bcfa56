/*
 * Extension methods read Lemoon per-user settings from a User's MetaData under fixed keys: a
 * developer-mode flag and a default start page reference.
 */
using Sysazo.Core.Model;

namespace Sysazo.Lemoon.Helpers {
    public static class UserHelper {
        internal const string DeveloperModeKey = "_lemoon_developermode";

        public static bool IsDeveloperMode(this User user) {
            return user.MetaData.Get<bool>(DeveloperModeKey);
        }

        internal const string DefaultStartPageKey = "_lemoon_defaultstartpage";

        public static ContentRef DefaultStartPage(this User user) {
            return user.MetaData.Get<ContentRef>(DefaultStartPageKey);
        }
    }
}
