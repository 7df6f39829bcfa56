/*
 * Serves user and role searches as JSON over GET, and lets a manager enable or disable another
 * user's account by POST. The actions share one UserService taken from the service locator when
 * the controller is built. A status change answers with Status "error" and a resource message, or
 * "ok" once the user is saved.
 */
using System.Web.Mvc;

using Sysazo.Core.Model;
using Sysazo.Core.Search;
using Sysazo.Core.Services;
using Sysazo.Lemoon.Model;
using Sysazo.Lemoon.Properties;
using Sysazo.Core;

namespace Sysazo.Lemoon.Api {
	[HandleError]
	public class UserController : Controller {
		private UserService _userService;

		public UserController() {
			_userService = ServiceLocator.Get<UserService>();
		}

		#region Search users [GET]
		public JsonResult SearchUsers(UserQuery query) {
			// AllowGet is required because MVC rejects JSON results on GET requests by default.
			return Json(new JsonPagedList<User>(_userService.Search(query)), JsonRequestBehavior.AllowGet);
		}
		#endregion

		#region Search roles [GET]
		public JsonResult SearchRoles(RoleQuery query) {
			return Json(new JsonPagedList<Role>(_userService.Search(query)), JsonRequestBehavior.AllowGet);
		}
		#endregion

		#region Update user status [POST]

		[HttpPost]
		public JsonResult UpdateUserStatus(bool enabled, int userID) {
			JsonResponse o = new JsonResponse();

			Services.PolicyService policyService = ServiceLocator.Get<Services.PolicyService>();
			// Both Manage and ManageUsers are required; lacking either one returns the policy
			// error.
			if (!policyService.HasPolicy(Model.Policy.Manage) || !policyService.HasPolicy(Model.Policy.ManageUsers)) {
				return Json(new JsonResponse { Message = Resources.PolicyException, Status = "error" });
			}

			User user = _userService.Get(userID);

			if (user == null) {
				return Json(new JsonResponse { Message = Resources.UserCouldNotBeFound, Status = "error" });
			}

			// Compared with the signed-in user so an account cannot change its own approval.
			if (user.ID == SysazoContext.Current.User.ID) {
				// this is the logged in user
				return Json(new JsonResponse { Message = Resources.CannotEnableDisable, Status = "error" });
			}

			// The enabled flag is stored as IsApproved and persisted by Update.
			user.IsApproved = enabled;
			_userService.Update(user);

			return Json(new JsonResponse { Status = "ok" });
		}
		#endregion
	}
}
