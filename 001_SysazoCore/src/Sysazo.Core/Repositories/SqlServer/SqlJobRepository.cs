/*
 * Persists jobs in dbo.Job and pages through them with filters. Search builds one batch of SQL
 * holding a ROW_NUMBER page query, a COUNT query, or both, and fills in the TOP limit, the
 * ordering and the WHERE clause once the filters are known. It writes the total back into
 * query.Count, so a later call with the same query skips the count. Insert and Update store the
 * Payload dictionary as XML text, and Fill turns that text back into a dictionary when rows are
 * read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Reflection;

using log4net;
using Sysazo.Core.Collections;
using Sysazo.Core.Helpers;
using Sysazo.Core.Model;
using Sysazo.Core.Search;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace Sysazo.Core.Repositories.SqlServer
{
  public class SqlJobRepository : IJobRepository
  {
    private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    private enum JobColumn
    {
      ID,
      Created,
      Started,
      Finished,
      Handler,
      Payload,
      Message,
      Errors
    }

    /// <summary>
    /// Lists the columns in JobColumn order; Search repeats the same list by hand, so the two must
    /// change together.
    /// </summary>
    private const string JobColumns = "Job.ID, Job.Created, Job.Started, Job.Finished, Job.Handler, Job.Payload, Job.Message, Job.Errors";

    public Job Get(int id)
    {
      List<Job> jobs = new List<Job>();

      Database db = DatabaseFactory.CreateDatabase();
      DbCommand command = db.GetSqlStringCommand(String.Format(@"
SELECT {0}
FROM dbo.Job
WHERE Job.ID = @ID", JobColumns));
      db.AddInParameter(command, "ID", DbType.Int32, id);

      using (IDataReader reader = db.ExecuteReader(command))
      {
        Fill(reader, jobs);
      }

      return (jobs.Count != 0 ? jobs[0] : null);
    }

    public PagedList<Job> Search(JobQuery query)
    {
      List<Job> npipJobs = new List<Job>();
      
      // With PageIndex 2 and PageSize 10, startRow is 20 and endRow 30, so the TOP 30 rows ordered
      // by Created are numbered and rows 21 to 30 are returned.
      int startRow = query.PageIndex * query.PageSize;
      int endRow = startRow + query.PageSize;

      Database db = DatabaseFactory.CreateDatabase();
      
      // The text starts as a single space so that, in count-only mode, the COUNT statement can
      // simply be appended.
      DbCommand command = db.GetSqlStringCommand(" ");
      if (!query.CountOnly)
      {
        command.CommandText = @"WITH Result AS (
SELECT{top} Job.ID, Job.Created, Job.Started, Job.Finished, Job.Handler, Job.Payload, Job.Message, Job.Errors, ROW_NUMBER() OVER (ORDER BY {orderby}) RowNumber
FROM dbo.Job{where}
)
SELECT Job.ID, Job.Created, Job.Started, Job.Finished, Job.Handler, Job.Payload, Job.Message, Job.Errors
FROM Result AS Job
WHERE RowNumber > @StartRow;

";
        db.AddInParameter(command, "StartRow", DbType.Int32, startRow);
      }
      // The count statement runs when only the count is wanted or when no total is known yet; a
      // query that already carries Count gets only the page.
      if (query.CountOnly || !query.Count.HasValue)
      {
        command.CommandText += @"SELECT COUNT(*) TotalRowCount
FROM dbo.Job{where}";
      }

      List<string> predicates = new List<string>();

      // With PageSize 0, endRow is 0, so no TOP is added and RowNumber > 0 keeps every matching
      // row.
      string top = endRow > 0 ? " TOP " + endRow : String.Empty;
      
      string orderby = "Job.Created";
      if (query.Handler != null)
      {
        predicates.Add("Handler = @Handler");
        db.AddInParameter(command, "Handler", DbType.String, query.Handler);
      }
      if (query.Status.HasValue)
      {
        // Finished means a finish time is set, Working means started but not finished, and any
        // other status matches jobs that are neither started nor finished.
        if (query.Status == JobStatus.Finished && query.Status.HasValue)
        {
          predicates.Add("Finished IS NOT NULL");
        }
        else if (query.Status == JobStatus.Working && query.Status.HasValue)
        {
          predicates.Add("Started IS NOT NULL");
          predicates.Add("Finished IS NULL");
        }
        else
        {
          predicates.Add("Started IS NULL");
          predicates.Add("Finished IS NULL");
        }
      }
      string where = String.Empty;
      // The same WHERE text goes into both statements, so the total counts the same filtered rows
      // as the page. Only fixed predicate strings are joined in; the handler value is bound as a
      // parameter.
      if (!CollectionHelper.IsNullOrEmpty(predicates))
      {
        where = "\r\nWHERE " + CollectionHelper.Join(predicates, "\r\nAND ", delegate(string x) { return x; });
      }

      // The anonymous object's members top, orderby and where carry the same names as the
      // placeholders in the command text.
      command.CommandText = StringHelper.NamedFormat(command.CommandText, new { top, orderby, where });
      using (IDataReader reader = db.ExecuteReader(command))
      {
        if (query.CountOnly)
        {
          reader.Read();
          // In count-only mode the reader holds just the COUNT result, so the first column of its
          // one row is the total.
          query.Count = reader.GetInt32(0);
        }
        else
        {
          Fill(reader, npipJobs);

          // Reset pager
          if (reader.NextResult() && reader.Read())
          {
            // A second result set exists only when the COUNT statement was appended to the page
            // query.
            query.Count = reader.GetInt32(0);
          }
          else if (query.PageSize == 0)
          {
            // With no count result and no paging, every matching row was returned, so their number
            // is the total.
            query.Count = npipJobs.Count;
          }
        }
      }

      // A Count that is still unknown becomes 0 here.
      return new PagedList<Job>(npipJobs, query.PageIndex, query.PageSize, query.Count ?? 0);
    }

    public void Insert(Job job)
    {
      Database db = DatabaseFactory.CreateDatabase();
      DbCommand command = db.GetSqlStringCommand(@"
INSERT INTO dbo.Job (Created, Started, Finished, Handler, Payload, Message, Errors)
VALUES (@Created, @Started, @Finished, @Handler, @Payload, @Message, @Errors);

SELECT CONVERT(int, SCOPE_IDENTITY())");
      db.AddInParameter(command, "Created", DbType.DateTime, job.Created);
      db.AddInParameter(command, "Started", DbType.DateTime, job.Started);
      db.AddInParameter(command, "Finished", DbType.DateTime, job.Finished);
      db.AddInParameter(command, "Handler", DbType.String, job.Handler);
      // Payload must not be null, because its ToString result is what gets stored as XML.
      db.AddInParameter(command, "Payload", DbType.Xml, job.Payload.ToString());
      db.AddInParameter(command, "Message", DbType.String, job.Message);
      db.AddInParameter(command, "Errors", DbType.Int32, job.Errors);

      // SCOPE_IDENTITY is converted to int in the SQL so that the boxed result casts to int; it
      // returns the identity created by this insert.
      job.ID = (int)db.ExecuteScalar(command);
    }

    public void Remove(int id)
    {
      Database db = DatabaseFactory.CreateDatabase();
      DbCommand command = db.GetSqlStringCommand(@"
DELETE FROM dbo.Job
WHERE ID = @ID");
      db.AddInParameter(command, "ID", DbType.Int32, id);

      db.ExecuteNonQuery(command);
    }

    public void Update(Job job)
    {
      Database db = DatabaseFactory.CreateDatabase();
      DbCommand command = db.GetSqlStringCommand(@"
UPDATE dbo.Job SET
  Created = @Created, 
  Started = @Started, 
  Finished = @Finished, 
  Handler = @Handler, 
  Payload = @Payload,
  Message = @Message,
  Errors = @Errors
WHERE ID = @ID");
      db.AddInParameter(command, "Created", DbType.DateTime, job.Created);
      db.AddInParameter(command, "Started", DbType.DateTime, job.Started);
      db.AddInParameter(command, "Finished", DbType.DateTime, job.Finished);
      db.AddInParameter(command, "Handler", DbType.String, job.Handler);
      db.AddInParameter(command, "Payload", DbType.Xml, job.Payload.ToString());
      db.AddInParameter(command, "Message", DbType.String, job.Message);
      db.AddInParameter(command, "Errors", DbType.Int32, job.Errors);
      db.AddInParameter(command, "ID", DbType.String, job.ID);

      db.ExecuteNonQuery(command);
    }

    protected void Fill(IDataReader dr, IList<Job> list)
    {
      Job job = null;

      while (dr.Read())
      {
        job = new Job();
        job.ID = dr.GetInt32((int)JobColumn.ID);
        job.Created = dr.GetDateTime((int)JobColumn.Created);
        // Started and Finished stay null for jobs not yet started or finished, which is exactly
        // what Search's status filters test.
        job.Started = dr.IsDBNull((int)JobColumn.Started) ? new DateTime?() : dr.GetDateTime((int)JobColumn.Started);
        job.Finished = dr.IsDBNull((int)JobColumn.Finished) ? new DateTime?() : dr.GetDateTime((int)JobColumn.Finished);
        job.Handler = dr.GetString((int)JobColumn.Handler);
        // A NULL payload becomes an empty dictionary, so a loaded Job always has a non-null
        // Payload.
        job.Payload = dr.IsDBNull((int)JobColumn.Payload) ? new PersistableDictionary() : PersistanceHelper.ToPersistableDictionary(dr.GetString((int)JobColumn.Payload));
        job.Message = dr.IsDBNull((int)JobColumn.Message) ? null : dr.GetString((int)JobColumn.Message);
        job.Errors = dr.GetInt32((int)JobColumn.Errors);

        list.Add(job);
      }
    }
  }
}
