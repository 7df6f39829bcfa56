/*
 * Reads and writes the metadata columns of dbo.Blob (ID, Name and Size) plus its SearchText
 * column, while SqlBlobProvider handles the binary Data column of the same rows. Each method
 * creates its own command through the Enterprise Library Database, and the lookups share Fill,
 * which maps reader columns by position.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

using log4net;
using Sysazo.Core.Helpers;
using Sysazo.Core.Model;
using Sysazo.Core.Services;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace Sysazo.Core.Repositories.SqlServer
{
  public class SqlBlobRepository : IBlobRepository
  {
    /// <summary>
    /// Ordinals of the columns in BlobColumns; Fill reads the right values only while both keep the
    /// same order.
    /// </summary>
    private enum BlobColumn
    {
      ID,
      Name,
      Size
    }

    private const string BlobColumns = "Blob.ID, Blob.Name, Blob.Size";

    public Blob Get(Guid id)
    {
      List<Blob> blobs = new List<Blob>();

      Database db = DatabaseFactory.CreateDatabase();
      DbCommand command = db.GetSqlStringCommand(String.Format(@"
SELECT {0}
FROM dbo.Blob
WHERE ID = @ID", BlobColumns));
      db.AddInParameter(command, "ID", DbType.Guid, id);

      using (IDataReader reader = db.ExecuteReader(command))
      {
        Fill(reader, blobs);
      }

      // An ID with no row gives null rather than an exception.
      return (blobs.Count != 0 ? blobs[0] : null);
    }

    public List<Blob> GetAll()
    {
      List<Blob> blobs = new List<Blob>();

      Database db = DatabaseFactory.CreateDatabase();
      DbCommand command = db.GetSqlStringCommand(String.Format(@"
SELECT {0}
FROM dbo.Blob", BlobColumns));

      using (IDataReader reader = db.ExecuteReader(command))
      {
        Fill(reader, blobs);
      }

      return blobs;
    }

    public long GetSize()
    {
      Database db = DatabaseFactory.CreateDatabase();
      DbCommand command = db.GetSqlStringCommand(@"
SELECT ISNULL(SUM(Size), 0)
FROM dbo.Blob");

      // ISNULL makes an empty table report 0 instead of NULL.
      return (long)db.ExecuteScalar(command);
    }

    public void Insert(Blob blob)
    {
      // The ID is always generated here and replaces any value the caller set; the caller sees the
      // new ID on the same object.
      blob.ID = BlobService.NewComb();

      Database db = DatabaseFactory.CreateDatabase();
      DbCommand command = db.GetSqlStringCommand(@"
INSERT INTO dbo.Blob (ID, Name, Size)
VALUES (@ID, @Name, @Size)");
      db.AddInParameter(command, "ID", DbType.Guid, blob.ID);
      db.AddInParameter(command, "Name", DbType.String, blob.Name);
      // Only metadata is inserted, so Data stays NULL and the provider's Exists reports false
      // until the provider's Insert fills it.
      db.AddInParameter(command, "Size", DbType.Int64, blob.Size);

      db.ExecuteNonQuery(command);
    }

    public void Update(Blob blob)
    {
      Database db = DatabaseFactory.CreateDatabase();
      DbCommand command = db.GetSqlStringCommand(@"
UPDATE dbo.Blob SET
Name = @Name,
Size = @Size
WHERE ID = @ID");
      db.AddInParameter(command, "Name", DbType.String, blob.Name);
      db.AddInParameter(command, "Size", DbType.Int64, blob.Size);
      db.AddInParameter(command, "ID", DbType.Guid, blob.ID);

      db.ExecuteNonQuery(command);
    }

    public void Remove(Guid id)
    {
      Database db = DatabaseFactory.CreateDatabase();
      DbCommand command = db.GetSqlStringCommand(@"
DELETE FROM dbo.Blob
WHERE Blob.ID = @ID");
      db.AddInParameter(command, "ID", DbType.Guid, id);

      // Deleting the row also removes its binary data, since both live in dbo.Blob.
      db.ExecuteNonQuery(command);
    }

    /// <summary>
    /// SearchText is written here, but no query in this class selects it.
    /// </summary>
    public void SetSearchText(Guid id, string text)
    {
      Database db = DatabaseFactory.CreateDatabase();
      DbCommand command = db.GetSqlStringCommand(@"
UPDATE dbo.Blob 
SET SearchText = @SearchText
WHERE ID = @ID");
      db.AddInParameter(command, "ID", DbType.Guid, id);
      db.AddInParameter(command, "SearchText", DbType.String, text);

      db.ExecuteNonQuery(command);
    }

    protected void Fill(IDataReader dr, List<Blob> list)
    {
      Blob blob = null;

      while (dr.Read())
      {
        blob = new Blob();

        blob.ID = dr.GetGuid((int)BlobColumn.ID);
        // Name and Size are read without a DBNull check, so rows are expected to have both set.
        blob.Name = dr.GetString((int)BlobColumn.Name);
        blob.Size = dr.GetInt64((int)BlobColumn.Size);

        list.Add(blob);
      }
    }
  }
}
