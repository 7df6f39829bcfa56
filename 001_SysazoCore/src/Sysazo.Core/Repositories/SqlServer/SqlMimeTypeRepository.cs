/*
 * Stores, in dbo.MimeType, the mapping from a file extension to a MIME type, a Cache-Control value
 * and a content type ID, with the extension as the key for lookup, update and delete. Every query
 * selects MimeTypeColumns and hands the reader to Fill, which maps the columns by position into
 * MimeType objects.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Reflection;

using log4net;
using Sysazo.Core.Model;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace Sysazo.Core.Repositories.SqlServer
{
  public class SqlMimeTypeRepository : IMimeTypeRepository
  {
    private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Ordinals matching MimeTypeColumns; the two must stay in the same order.
    /// </summary>
    private enum MimeTypeColumn
    {
      Extension,
      MimeType,
      CacheControl,
      ContentTypeID
    }

    private const string MimeTypeColumns = "MimeType.Extension, MimeType.MimeType, MimeType.CacheControl, MimeType.ContentTypeID";

    public MimeType Get(string extension)
    {
      List<MimeType> mimetypes = new List<MimeType>();

      Database db = DatabaseFactory.CreateDatabase();
      DbCommand command = db.GetSqlStringCommand(String.Format(@"
SELECT {0}
FROM dbo.MimeType
WHERE MimeType.Extension = @Extension", MimeTypeColumns));
      // Whether extensions match regardless of case depends on the collation of the database
      // column.
      db.AddInParameter(command, "Extension", DbType.String, extension);

      using (IDataReader reader = db.ExecuteReader(command))
      {
        Fill(reader, mimetypes);
      }

      // Returns null when no row has the extension.
      return (mimetypes.Count != 0 ? mimetypes[0] : null);
    }

    /// <summary>
    /// Returns every mapping, or an empty list for an empty table; there is no ORDER BY, so the row
    /// order is not fixed.
    /// </summary>
    public List<MimeType> Get()
    {
      List<MimeType> mimetypes = new List<MimeType>();

      Database db = DatabaseFactory.CreateDatabase();
      DbCommand command = db.GetSqlStringCommand(String.Format(@"
SELECT {0}
FROM dbo.MimeType", MimeTypeColumns));

      using (IDataReader reader = db.ExecuteReader(command))
      {
        Fill(reader, mimetypes);
      }

      return mimetypes;
    }

    public void Insert(MimeType mimetype)
    {
      Database db = DatabaseFactory.CreateDatabase();
      DbCommand command = db.GetSqlStringCommand(@"
INSERT INTO dbo.MimeType (Extension, MimeType, CacheControl, ContentTypeID)
VALUES (@Extension, @MimeType, @CacheControl, @ContentTypeID)");
      db.AddInParameter(command, "Extension", DbType.String, mimetype.Extension);
      // The model's Type property feeds the MimeType column.
      db.AddInParameter(command, "MimeType", DbType.String, mimetype.Type);
      db.AddInParameter(command, "CacheControl", DbType.String, mimetype.CacheControl);
      db.AddInParameter(command, "ContentTypeID", DbType.String, mimetype.ContentTypeID);

      db.ExecuteNonQuery(command);
    }

    public void Remove(string extension)
    {
      Database db = DatabaseFactory.CreateDatabase();
      DbCommand command = db.GetSqlStringCommand(@"
DELETE FROM dbo.MimeType
WHERE Extension = @Extension");
      db.AddInParameter(command, "Extension", DbType.String, extension);

      db.ExecuteNonQuery(command);
    }

    /// <summary>
    /// Extension serves only as the WHERE key, so this method cannot rename an extension; that
    /// takes Remove followed by Insert.
    /// </summary>
    public void Update(MimeType mimetype)
    {
      Database db = DatabaseFactory.CreateDatabase();
      DbCommand command = db.GetSqlStringCommand(@"
UPDATE dbo.MimeType SET
  MimeType = @MimeType, 
  CacheControl = @CacheControl,
  ContentTypeID = @ContentTypeID
WHERE Extension = @Extension");
      db.AddInParameter(command, "MimeType", DbType.String, mimetype.Type);
      db.AddInParameter(command, "CacheControl", DbType.String, mimetype.CacheControl);
      db.AddInParameter(command, "ContentTypeID", DbType.String, mimetype.ContentTypeID);
      db.AddInParameter(command, "Extension", DbType.String, mimetype.Extension);

      // An extension with no row updates nothing and raises no error.
      db.ExecuteNonQuery(command);
    }

    protected void Fill(IDataReader dr, IList<MimeType> list)
    {
      MimeType mimetype = null;

      while (dr.Read())
      {
        mimetype = new MimeType();
        mimetype.Extension = dr.GetString((int)MimeTypeColumn.Extension);
        mimetype.Type = dr.GetString((int)MimeTypeColumn.MimeType);
        // CacheControl and ContentTypeID may be NULL and come back as null, while Extension and
        // MimeType are read without that check.
        mimetype.CacheControl = dr.IsDBNull((int)MimeTypeColumn.CacheControl) ? null : dr.GetString((int)MimeTypeColumn.CacheControl);
        mimetype.ContentTypeID = dr.IsDBNull((int)MimeTypeColumn.ContentTypeID) ? null : dr.GetString((int)MimeTypeColumn.ContentTypeID);

        list.Add(mimetype);
      }
    }
  }
}
