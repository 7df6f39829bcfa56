/*
 * Shows the admin edit page for one daemon, chosen by the eid query value, and saves its settings.
 * OnLoad builds three kinds of form: the daemon's own editable fields plus a password box, any
 * extra "Settings" fields, and, for handler daemons, a paged job queue tab. For the queue,
 * EnableButton reads the status filter into _filter, then Search uses it to fetch the jobs.
 * Save_Click writes the posted values back and updates the daemon. RaisePostBackEvent handles the
 * reset and delete links built by the Get*Link helpers, then returns to the queue tab.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using Sysazo.Core.Collections;
using Sysazo.Core.Daemons;
using Sysazo.Core.Helpers;
using Sysazo.Core.Model;
using Sysazo.Core.Search;
using Sysazo.Core.Services;
using Sysazo.Lemoon.Helpers;
using Sysazo.Lemoon.Model;
using Sysazo.Lemoon.Properties;
using Sysazo.Lemoon.Web.UI.Admin;
using Sysazo.Lemoon.Web.UI.Admin.WebControls;
using Sysazo.Lemoon.Web.UI.WebControls;

namespace Sysazo.Lemoon.Admin.Manage._Daemon
{
    public partial class Edit : PageBase, IPostBackEventHandler
    {
        /// <summary>
        /// Loaded again from the eid query value on every request in OnLoad; every other method
        /// relies on it being set there first.
        /// </summary>
        private Core.Daemons.Daemon _daemon;
        /// <summary>
        /// Null means no status filter; only EnableButton sets it, and Search reads it afterwards.
        /// </summary>
        private JobStatus? _filter;

        /// <summary>
        /// The current page of queue jobs; only Search fills it, so it stays null for daemons that
        /// are not handlers.
        /// </summary>
        protected PagedList<Job> Jobs { get; set; }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // The pager links are built from the current query string with tab set to queue, so
            // moving between pages keeps the queue tab open.
            pagenumbers.QueryString = CollectionHelper.Rebuild(Request.QueryString, "tab", "queue");
            pagesizer.QueryString = CollectionHelper.Rebuild(Request.QueryString, "tab", "queue");

            CheckPolicy(Policy.ManageDaemons, true);

            _daemon = DaemonService.Get(Request.QueryString["eid"]);

            // An unknown or missing eid ends the request with an exception rather than a page
            // message.
            if (_daemon == null)
                throw new ArgumentException(
                    String.Format("The daemon \"{0}\" could not be found.", Request.QueryString["eid"]));

            MainMenu.Selected = "manage";
            Heading = _daemon.DisplayName;
            BreadCrumb.Items.Add(new MenuItem
            {
                Text = Resources.Manage,
                HRef = "~/admin/manage/default.aspx"
            });
            BreadCrumb.Items.Add(new MenuItem
            {
                Text = Resources.Daemons,
                HRef = "~/admin/manage/daemon/default.aspx"
            });
            BreadCrumb.Items.Add(new MenuItem { Text = Resources.Edit });

            TabStrip.Items.Add(new MenuItem
            {
                Text = Resources.Properties,
                OnClick = "LemoonFieldset.ShowTab('properties', this);setButtonState(true);"
            });

            name.Value = String.Format("{0} ({1})", _daemon.DisplayName, _daemon.ID);
            description.Value = _daemon.Description;

            // Set only on the first request; on a postback the checkbox keeps the submitted value,
            // so Save_Click saves the user's choice instead of the stored one.
            if (!Page.IsPostBack)
                enabled.Value = _daemon.IsEnabled;

            //
            // get persisted fields of the daemon
            //
            List<PersistedField> fields =
                PersistanceHelper.GetPersistedFields(_daemon).Where(x => x.ShowForEdit).ToList();

            //
            // get all fields that are nondynamic (are part of the Daemon object itself)
            // continue with creating all form controls
            //
            List<PersistedField> nondynamic =
                fields.Where(x => x.ComponentType == typeof (Core.Daemons.Daemon) && x.IsReadOnly == false).
                    ToList();
            // nondynamic holds the writable fields declared on Daemon itself; their controls go
            // into labelControls.
            List<Control> controls = FormHelper.CreateFormControls(nondynamic, false).Cast<Control>().ToList();
            // The index is one less than the number of those fields: with four fields the password
            // box goes in at index 3, just before the fourth control when one control is made per
            // field.
            controls.Insert(nondynamic.Count - 1, new TextField
            {
                ID = "RunAsPassword",
                Label = Core.Properties.Resources.Daemon_Password_Name,
                Description = Core.Properties.Resources.Daemon_Password_Description,
                TextMode = System.Web.UI.WebControls.TextBoxMode.Password
            });
            controls.ForEach(x => labelControls.Controls.Add(x));


            //
            // get all fields that are dynamic (are not part of the Daemon object itself)
            //
            List<PersistedField> isdynamic =
                fields.Where(x => (x.ComponentType == typeof (Core.Daemons.Daemon)) == false).ToList();

            // The Settings tab and its panel appear only when the daemon has persisted fields
            // declared outside Daemon.
            if (CollectionHelper.IsNullOrEmpty(isdynamic) == false)
            {
                settings.Visible = true;
                TabStrip.Items.Add(new MenuItem
                {
                    Text = Resources.Settings,
                    OnClick = "LemoonFieldset.ShowTab('settings', this);setButtonState(true);"
                });

                controls = FormHelper.CreateFormControls(isdynamic, false).Cast<Control>().ToList();
                controls.ForEach(x => editControls.Controls.Add(x));
            }

            // Only handler daemons have a job queue, so the queue tab, filter links and job search
            // exist only in this branch.
            if (_daemon.IsHandler)
            {
                queue.Visible = true;

                TabStrip.Items.Add(new MenuItem
                {
                    Text = Resources.Queue,
                    OnClick = "LemoonFieldset.ShowTab('" + queue.ClientID + "', this); setButtonState(false);",
                    IsSelected = IsTabSelected("queue")
                });

                // With tab=queue the queue opens first, the properties tab is disabled and a
                // startup script hides the save buttons.
                if (IsTabSelected("queue"))
                {
                    properties.Enabled = false;
                    Page.ClientScript.RegisterStartupScript(GetType(), "hidebuttons", "setButtonState(false);", true);
                }
                else
                {
                    // Otherwise the queue is still rendered but hidden by style, so ShowTab can
                    // reveal it in the browser without a new request.
                    queue.Attributes["style"] = "display:none;";
                }

                all.HRef = String.Format("?eid={0}&tab=queue", _daemon.ID);
                pending.HRef = String.Format("?eid={0}&filter=pending&tab=queue", _daemon.ID);
                working.HRef = String.Format("?eid={0}&filter=working&tab=queue", _daemon.ID);
                finished.HRef = String.Format("?eid={0}&filter=finished&tab=queue", _daemon.ID);

                // EnableButton must run before Search, because it sets the _filter value that
                // Search puts into the query.
                EnableButton();
                Search();
            }
        }

        /// <summary>
        /// Returns true only on an exact, case-sensitive match of the tab query value; a missing
        /// value gives false.
        /// </summary>
        private bool IsTabSelected(string tabname)
        {
            if (!String.IsNullOrEmpty(Request.QueryString["tab"]) && (Request.QueryString["tab"] == tabname))
                return true;

            return false;
        }

        private void EnableButton()
        {
            if (!String.IsNullOrEmpty(Request.QueryString["filter"]))
            {
                try
                {
                    // Parsing ignores case, so filter=PENDING and filter=pending both work; a
                    // value that does not parse is swallowed and _filter stays null, which lists
                    // all jobs unfiltered.
                    _filter =
                        (JobStatus)
                        Enum.Parse(typeof (JobStatus), Request.QueryString["filter"], true);
                }
                catch (Exception)
                {
                }
            }

            if (_filter.HasValue)
            {
                // A known filter takes the selected class off the All link and puts it on the
                // matching link; a status with no case here leaves no link marked.
                all.Attributes.Remove("class");

                switch (_filter.Value)
                {
                    case JobStatus.Pending:
                        pending.Attributes.Add("class", "selected");
                        break;

                    case JobStatus.Working:
                        working.Attributes.Add("class", "selected");
                        break;

                    case JobStatus.Finished:
                        finished.Attributes.Add("class", "selected");
                        break;
                }
            }
        }

        private void Search()
        {
            // Paging comes from the two pager controls, and the query is limited to this daemon's
            // jobs; a null Status adds no status filter.
            var q = new JobQuery
                        {
                            PageIndex = pagenumbers.PageIndex,
                            PageSize = pagesizer.PageSize,
                            Handler = _daemon.ID,
                            Status = _filter
                        };

            var service = ServiceLocator.Get<JobService>();

            Jobs = service.Search(q);
            pagenumbers.List = Jobs;
            // The page-size selector is hidden when the search finds no jobs at all.
            pagesizer.Visible = Jobs.TotalItemCount > 0;
        }

        /// <summary>
        /// Runs only when page validation passes; otherwise it shows the validation message and
        /// saves nothing.
        /// </summary>
        protected void Save_Click(object sender, EventArgs e)
        {
            if (IsValid)
            {
                //
                // find persisted fields and set the value from edit controls
                //
                IFormField field = null;
                List<PersistedValue> values = PersistanceHelper.GetPersistedValues(_daemon);
                foreach (PersistedValue value in values)
                {
                    field = editControls.FindControl(value.Name) as IFormField;
                    // Each persisted value is matched by name to a control in editControls; values
                    // with no control, or with a read-only LabelField, keep their current value.
                    if ((field != null) && (field is LabelField == false))
                        value.Value = field.Value;
                }
                PersistanceHelper.SetPersistedValues(_daemon, values);

                //
                // check daemon.IsEnabled
                //
                _daemon.IsEnabled = enabled.Value;

                //
                // save it
                //
                try
                {
                    // The password is passed to DaemonService.Update apart from the persisted
                    // values.
                    var passwd = (TextField) editControls.FindControl("RunAsPassword");
                    DaemonService.Update(_daemon, passwd.Value);
                }
                catch (Exception ex)
                {
                    // Any update failure is shown on the page and the method returns before the
                    // redirect, so the form stays open with the posted input.
                    SetMessage(String.Format("An error occurred when updating the daemon. Exception: {0}", ex.Message),
                               "alert", 0);
                    return;
                }

                // On success the browser goes to the cancel link's address.
                Response.Redirect(cancel.HRef);
            }
            else
            {
                SetMessage(Resources.ValidationError, "alert", 5000);
            }
        }

        /// <summary>
        /// Handles the postback arguments "reset-&lt;id&gt;", "delete-&lt;id&gt;" and
        /// "delete-jobs", then always redirects back to the queue tab.
        /// </summary>
        public void RaisePostBackEvent(string eventArgument)
        {
            Job job = null;
            int id = 0;

            var service = ServiceLocator.Get<JobService>();

            // For "delete-jobs" the text after the dash is not a number, so TryParse fails and job
            // stays null, which lets the bulk branch below run.
            if (Int32.TryParse(StringHelper.RightAfter(eventArgument, "-"), out id))
                job = service.Get(id);

            if (job != null)
            {
                // An id that matches no job does nothing here and simply leads to the redirect.
                if (eventArgument.StartsWith("delete-"))
                {
                    ServiceLocator.Get<JobService>().Remove(id);
                }
                else if (eventArgument.StartsWith("reset-"))
                {
                    ServiceLocator.Get<JobService>().SetPending(job);
                }
            }
                //
                // remove marked jobs
                //
            else if (eventArgument.Equals("delete-jobs", StringComparison.OrdinalIgnoreCase))
            {
                // Removes every checked jobitem value that parses as an integer and skips the
                // rest; with nothing checked nothing is removed.
                if (Request.Form["jobitem"] != null)
                {
                    foreach (string key in Request.Form.GetValues("jobitem"))
                    {
                        if (Int32.TryParse(key, out id))
                            service.Remove(id);
                    }
                }
            }

            // The redirect reloads the queue, so the result of the action shows and a browser
            // refresh does not post the same action again.
            Response.Redirect("~/admin/manage/daemon/edit.aspx?eid=" + _daemon.ID + "&tab=queue");
        }

        /// <summary>
        /// Builds a client link that posts back to this page with "reset-&lt;id&gt;", which
        /// RaisePostBackEvent handles.
        /// </summary>
        protected string GetResetLink(Job item)
        {
            return Page.ClientScript.GetPostBackClientHyperlink(this, "reset-" + item.ID.ToString());
        }

        protected string GetRemoveLink(Job item)
        {
            return Page.ClientScript.GetPostBackClientHyperlink(this, "delete-" + item.ID.ToString());
        }

        /// <summary>
        /// Sends the "delete-jobs" argument, which acts on whichever jobitem boxes are checked in
        /// the form.
        /// </summary>
        protected string GetRemoveSelectedLink()
        {
            return Page.ClientScript.GetPostBackClientHyperlink(this, "delete-jobs");
        }
    }
}
