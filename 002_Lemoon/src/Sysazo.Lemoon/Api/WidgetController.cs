/*
 * POST-only JSON endpoints that a dashboard page calls to load, add, remove, configure and arrange
 * widgets. Stored widgets go through one DashboardService per controller instance, and
 * WidgetHelper supplies each widget's content, title and UI settings. A missing widget is reported
 * as a JsonResponse with status "error" instead of an HTTP error code. Actions that change data
 * answer "ok".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

using Sysazo.Core;
using Sysazo.Core.Collections;
using Sysazo.Core.Helpers;
using Sysazo.Core.Model;
using Sysazo.Core.Search;
using Sysazo.Core.Services;
using Sysazo.Lemoon.Helpers;
using Sysazo.Lemoon.Model;
using Sysazo.Lemoon.Services;

namespace Sysazo.Lemoon.Api
{
	[HandleError]
	public class WidgetController : Controller
	{
		DashboardService _dashboardService = ServiceLocator.Get<DashboardService>();

		[AcceptVerbs(HttpVerbs.Post)]
		public JsonResult GetByName(string name)
		{
			// Looks a widget up by name through WidgetHelper rather than DashboardService, so the
			// reply has no id or settings.
			var widget = WidgetHelper.Get(name);
			if (widget != null)
			{
				var result = new
				{
					content = WidgetHelper.Content(widget),
					title = WidgetHelper.Title(widget),
					name = widget.Name
				};
				return Json(result);
			}
			return Json(new JsonResponse { Status = "error", Message = "Widget not found." });
		}

		[AcceptVerbs(HttpVerbs.Post)]
		public JsonResult Get(int id)
		{
			var widget = _dashboardService.GetWidget(id);
			if (widget != null)
			{
				var result = new
				{
					id = widget.ID,
					content = WidgetHelper.Content(widget),
					title = WidgetHelper.Title(widget),
					name = widget.Name,
					settings = WidgetHelper.GetUISettings(widget.Name, widget.ID)
				};
				return Json(result);
			}
			return Json(new JsonResponse { Status = "error", Message = string.Format("Widget with id {0} could not be found.", id) });
		}
		
		[AcceptVerbs(HttpVerbs.Post)]
		public JsonResult Insert(string name, bool shared)
		{
			List<Dashboard> dashboards;
			// A shared widget goes on the first dashboard that has no user (null). Otherwise it
			// goes on the current user's first dashboard. If there is none, one is inserted first
			// so the widget has a dashboard ID to attach to.
			if (shared)
				dashboards = _dashboardService.GetDashboardsByUser(null);
			else
				dashboards = _dashboardService.GetDashboardsByUser(SysazoContext.Current.User.ID);

			Dashboard dashboard;

			if (dashboards.Count > 0)
				dashboard = dashboards[0];
			else
			{
				// Create new dashboard
				dashboard = new Dashboard
				{
					Columns = 3,
					Name = shared ? "Shared" : "Default",
					UserID = shared ? (int?)null : SysazoContext.Current.User.ID,
					Weight = (short)1
				};
				_dashboardService.InsertDashboard(dashboard);
			}

			var widget = new Widget
			{
				Name = name,
				Column = 0,
				Row = 0
			};

			_dashboardService.InsertWidget(dashboard.ID, widget);

			// Built after InsertWidget so the reply carries the ID that call gave the widget.
			// Settings are requested with a null id, unlike Get.
			var result = new
			{
				id = widget.ID,
				content = WidgetHelper.Content(widget),
				title = WidgetHelper.Title(widget),
				name = widget.Name,
				settings = WidgetHelper.GetUISettings(widget.Name, null)
			};

			return Json(result);
		}

		[AcceptVerbs(HttpVerbs.Post)]
		public JsonResult Remove(int id)
		{
			_dashboardService.RemoveWidget(id);
			return Json(new JsonResponse { Status = "ok" });
		}

		[AcceptVerbs(HttpVerbs.Post)]
		public JsonResult SaveSettings(int id)
		{
			var widget = _dashboardService.GetWidget(id);
			if (widget != null)
			{
				var data = new PersistableDictionary();
				// Every query-string key except "id" is a candidate setting. Keys whose property
				// type is none of the handled cases hit the default branch and are dropped,
				// because the whole WidgetData is replaced below.
				var fields = Request.QueryString.AllKeys.Where(f => f != "id");

				foreach (var field in fields)
				{
					switch (WidgetHelper.GetPropertyType(widget, field))
					{
						case "bool":
							var tmpBool = true;
							// bool.TryParse sets tmpBool to false when parsing fails, so "true"
							// stores true, and "yes" or an empty value stores false.
							bool.TryParse(Request.QueryString[field], out tmpBool);
							data.Add(field, tmpBool);
							break;
						case "enum":
							data.Add(field, Request.QueryString[field]);
							break;
						case "string":
							data.Add(field, Request.QueryString[field]);
							break;
						case "int":
							var tmpInt = 0;
							// A non-numeric value such as "abc" stores 0.
							int.TryParse(Request.QueryString[field], out tmpInt);
							data.Add(field, tmpInt);
							break;
						case "hidden":
							data.Add(field, Request.QueryString[field]);
							break;
						case "password":
							// An empty password field keeps the previously stored value, if there
							// is one, instead of blanking it.
							if (string.IsNullOrEmpty(Request.QueryString[field]) && widget.WidgetData.ContainsKey(field))
								data.Add(field, widget.WidgetData[field]);
							else
								data.Add(field, Request.QueryString[field]);
							break;
						default:
							continue;
					}
				}

				widget.WidgetData = data;
				_dashboardService.UpdateWidget(widget);
			}

			return Json(new JsonResponse { Status = "ok" });
		}

		[AcceptVerbs(HttpVerbs.Post)]
		public JsonResult SaveLayout(string layout)
		{
			// layout is a ";"-separated list of "id:column:row" entries. For example,
			// "12:0:1;15:2:0" puts widget 12 at column 0, row 1 and widget 15 at column 2, row 0.
			// Entries without exactly three integer parts, or with an unknown id, are skipped
			// silently.
			foreach (string element in layout.Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
			{
				if (element.Split(':').Count() == 3)
				{
					int id;
					if (int.TryParse(element.Split(':')[0], out id))
					{
						int column;
						if (int.TryParse(element.Split(':')[1], out column))
						{
							int row;
							if (int.TryParse(element.Split(':')[2], out row))
							{
								var widget = _dashboardService.GetWidget(id);
								if (widget == null)
									continue;
								widget.Column = (short)column;
								widget.Row = (short)row;
								_dashboardService.UpdateWidget(widget);
							}
						}
					}
				}
			}
			return Json(new JsonResponse { Status = "ok" });
		}
	}
}
