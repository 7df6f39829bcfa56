/*
 * Implements content approval. Workflows are stored as jobs keyed by this plugin's type name, with
 * a name and reviewer roles in the payload. Content joins a workflow through an ID in its own or
 * an ancestor's metadata. It is subject to that workflow when the workflow exists and the user is
 * neither an admin nor in one of its roles. Such content is marked Pending on insert, and
 * publishing its draft throws. Accept and Reject record the outcome while moving the lock between
 * reviewer and author.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sysazo.Core;
using Sysazo.Core.Model;
using Sysazo.Core.Plugins;
using Sysazo.Lemoon.Properties;

namespace Sysazo.Lemoon.Modules.WorkflowModule
{
    public class Workflow
    {
        public int ID { get; internal set; }

        public string Name { get; set; }

        public List<RoleRef> Roles { get; set; }
    }

    /// <summary>
    /// Ends a blocked publish; Draft carries the held item and the message quotes its title.
    /// </summary>
    public class WorkflowException : Exception
    {
        public Content Draft;

        public WorkflowException()
        {
        }

        public WorkflowException(Content draft)
            : base(string.Format("'{0}' is in a workflow and was not published", draft.Title))
        {
            Draft = draft;
        }
    }

    [Serializable]
    [Author("Sysazo Software")]
    [Render(ResourceType = typeof(Resources), Description = "WorkflowPlugin_Description")]
    [DefaultValues("IsEnabled", false)]
    public class WorkflowPlugin : Plugin
    {
        /// <summary>
        /// Metadata keys on content: the workflow ID, a status that is one of the three values
        /// below, and the reviewer's rejection message.
        /// </summary>
        public const string WorkflowKey = "_lemoon_workflow_id";
        public const string WorkflowStatusKey = "_lemoon_workflow_status";
        public const string WorkflowMessageKey = "_lemoon_workflow_message";

        public const string Pending = "Pending";
        public const string Accepted = "Accepted";
        public const string Rejected = "Rejected";

        public List<Workflow> GetAll()
        {
            var jobs = JobService.GetByHandler(GetType().FullName);
            return jobs.ToList().ConvertAll(x => Convert(x));
        }

        public Workflow Get(int ID)
        {
            var job = JobService.Get(ID);
            return Convert(job);
        }

        /// <summary>
        /// The stored job's ID is copied back so the workflow can later be updated or removed.
        /// </summary>
        public void Insert(Workflow workflow)
        {
            var job = Convert(workflow);

            JobService.Insert(job);
            workflow.ID = job.ID;
        }

        public void Update(Workflow workflow)
        {
            var job = Convert(workflow);
            JobService.Update(job);
        }

        public void Remove(int ID)
        {
            JobService.Remove(ID);
        }

        /// <summary>
        /// For a draft, the current user takes the lock to save it as accepted, the lock returns to
        /// the original locker for publishing, and Discard then runs for that user. LockedByID must
        /// have a value, or Value throws InvalidOperationException.
        /// </summary>
        public void Accept(Content draft)
        {
            if (draft.IsDraft)
            {
                draft.MetaData.Remove(WorkflowMessageKey);
                draft.MetaData[WorkflowStatusKey] = Accepted;
                draft.IsPublished = true;

                int lockedByUserID = draft.LockedByID.Value;

                // Save as lifted app user
                ContentService.Lock(draft.ID, draft.LanguageID, SysazoContext.Current.User.ID);
                ContentService.SaveDraft(draft);

                // Publish as reset app user
                ContentService.Lock(draft.ID, draft.LanguageID, lockedByUserID);
                ContentService.Publish(draft, true);

                // Discard
                ContentService.Discard(draft.ID, draft.LanguageID, lockedByUserID);
            }
            else
            {
                // When saving a previously approved and published item...
                draft.IsPublished = true;
                // Live content is published in place with both status keys cleared.
                draft.MetaData.Remove(WorkflowMessageKey);
                draft.MetaData.Remove(WorkflowStatusKey);
                ContentService.Update(draft, false);
            }
        }

        /// <summary>
        /// A rejected draft stays a draft: the reviewer takes the lock to save status and message,
        /// then hands it back. Rejected live content is unpublished and locked to ModifiedByID.
        /// </summary>
        public void Reject(Content draft, string message)
        {
            if (draft.IsDraft)
            {
                var lockedByUserID = draft.LockedByID.Value;

                ContentService.Lock(draft.ID, draft.LanguageID, SysazoContext.Current.User.ID);

                draft.MetaData[WorkflowStatusKey] = Rejected;
                draft.MetaData[WorkflowMessageKey] = message;

                ContentService.Update(draft, false);
                ContentService.Lock(draft.ID, draft.LanguageID, lockedByUserID);
            }
            else
            {
                draft.MetaData[WorkflowStatusKey] = Rejected;
                draft.MetaData[WorkflowMessageKey] = message;
                draft.IsPublished = false;

                var lockedByUserID = draft.ModifiedByID;

                ContentService.Update(draft, false);
                ContentService.Lock(draft.ID, draft.LanguageID, lockedByUserID);
            }
        }

        /// <summary>
        /// A published insert under a workflow becomes Pending and unpublished. A non-transient
        /// draft under a workflow becomes Pending with its publish flag untouched. Content outside
        /// any workflow loses both status keys, and a transient draft under a workflow is left as
        /// is.
        /// </summary>
        public void OnContentInsert(Content inserted)
        {
            if (!inserted.IsDraft && IsInWorkflow(inserted))
            {
                inserted.MetaData[WorkflowStatusKey] = Pending;
                inserted.MetaData.Remove(WorkflowMessageKey);
                inserted.IsPublished = false;
            }
            else if (!inserted.IsTransient && IsInWorkflow(inserted))
            {
                inserted.MetaData[WorkflowStatusKey] = Pending;
                inserted.MetaData.Remove(WorkflowMessageKey);
            }
            else if (!IsInWorkflow(inserted))
            {
                inserted.MetaData.Remove(WorkflowMessageKey);
                inserted.MetaData.Remove(WorkflowStatusKey);
            }
        }

        public void OnContentPublish(Content original, Content draft)
        {
            if (draft.IsDraft && IsInWorkflow(draft))
            {
                draft.MetaData[WorkflowStatusKey] = Pending;
                draft.MetaData.Remove(WorkflowMessageKey);
                // The draft is saved as Pending before the throw, so the edit is stored even
                // though the publish call ends.
                ContentService.SaveDraft(draft);

                throw new WorkflowException(draft);
            }
        }

        /// <summary>
        /// Searches the draft and then draft.Ancestors in reverse order. Admins always review;
        /// other users need a role ID shared with the workflow, and a missing workflow counts as
        /// having no roles.
        /// </summary>
        internal bool IsReviewer(Content draft)
        {
            bool isReviewer = false;
            var workflowID = draft.MetaData.Get<int?>(WorkflowKey);
            if (workflowID == null)
            {
                foreach (var ancestor in draft.Ancestors.Reverse())
                {
                    workflowID = ancestor.MetaData.Get<int?>(WorkflowKey);
                    if (workflowID != null)
                    {
                        break;
                    }
                }
            }

            if (workflowID != null)
            {
                if (SysazoContext.Current.User.IsAdmin)
                {
                    isReviewer = true;
                }
                else
                {
                    var w = Get(workflowID.Value);
                    foreach (var wr in w != null ? w.Roles : new List<RoleRef>())
                    {
                        foreach (var r in SysazoContext.Current.User.Roles)
                        {
                            if (r.ID == wr.ID && wr.ID != null)
                                isReviewer = true;
                        }
                    }
                }
            }

            return isReviewer;
        }

        /// <summary>
        /// Null maps to null both ways; roles travel in the payload under Roles.
        /// </summary>
        private Job Convert(Workflow workflow)
        {
            if (workflow == null)
            {
                return null;
            }

            var job = new Job();
            job.Handler = GetType().FullName;
            job.ID = workflow.ID;
            job.Payload["Name"] = workflow.Name;
            job.Payload["Roles"] = workflow.Roles;

            return job;
        }

        private Workflow Convert(Job job)
        {
            if (job == null)
            {
                return null;
            }

            var workflow = new Workflow();
            workflow.ID = job.ID;
            workflow.Name = job.Payload.Get<string>("Name");
            workflow.Roles = job.Payload.Get<List<RoleRef>>("Roles");

            return workflow;
        }

        /// <summary>
        /// Checks the content's own key, then the parent's ancestors in reverse, then the parent
        /// itself, and takes the first workflow ID found. Returns true only when that workflow
        /// exists and the user is not an admin and shares no role with it; null role IDs never
        /// match.
        /// </summary>
        public bool IsInWorkflow(Content content)
        {
            var workflowID = content.MetaData.Get<int?>(WorkflowKey);

            if (workflowID == null && content.Parent != null)
            {
                var ancestors = content.Parent.Ancestors.Reverse().ToList();
                ancestors.Add(content.Parent);
                foreach (var ancestor in ancestors)
                {
                    workflowID = ancestor.MetaData.Get<int?>(WorkflowKey);
                    if (workflowID != null)
                    {
                        break;
                    }
                }
            }

            if (workflowID != null)
            {
                if (SysazoContext.Current.User.IsAdmin)
                {
                    return false;
                }
                else
                {
                    var w = Get(workflowID.Value);
                    if (w == null)
                        return false;
                    foreach (var wr in w.Roles)
                    {
                        foreach (var r in SysazoContext.Current.User.Roles)
                        {
                            if (r.ID == wr.ID && wr.ID != null)
                                return false;
                        }
                    }

                    return true;
                }
            }

            return false;
        }
    }
}
