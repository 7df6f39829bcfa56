/*
 * Stores and retrieves the binary content of rows in dbo.Blob, moving it in fixed-size chunks so a
 * large value never has to be held in memory at once. Initialize must run first, because it sets
 * the chunk size that Get and Insert both use. Insert only updates: it needs a row with the ID to
 * exist already, clears its Data, appends chunks with the .WRITE clause and returns the stored
 * length. Get streams Data back out chunk by chunk, Exists reports whether Data is non-null, and
 * Remove deletes the whole row.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Reflection;

using log4net;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace Sysazo.Core.Blobs
{
  public class SqlBlobProvider : IBlobProvider
  {
    private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Chunk size in bytes for both reading and writing; it stays 0 until Initialize runs.
    /// </summary>
    private int _bufferSize;

    public void Initialize(NameValueCollection settings)
    {
      // A missing or non-numeric buffersize setting makes TryParse fail, so the default of 8040 is
      // used instead.
      if (!int.TryParse(settings["buffersize"], out _bufferSize))
      {
        _bufferSize = 8040;
      }
    }

    public bool Exists(Guid id)
    {
      Database db = DatabaseFactory.CreateDatabase();
      // A row whose Data is still NULL, such as one with metadata but no content yet, counts as
      // not existing.
      DbCommand command = db.GetSqlStringCommand(@"
SELECT CONVERT(bit, CASE WHEN EXISTS(SELECT 1 FROM dbo.Blob WHERE ID = @ID AND Data IS NOT NULL) THEN 1 ELSE 0 END) AS [Exists]");
      db.AddInParameter(command, "ID", DbType.Guid, id);

      return (bool)db.ExecuteScalar(command);
    }

    public void Get(Guid id, Stream output)
    {
      Database db = DatabaseFactory.CreateDatabase();
      using (DbConnection connection = db.CreateConnection())
      {
        DbCommand command = db.GetSqlStringCommand(@"
SELECT Data
FROM dbo.Blob
WHERE ID = @ID");
        command.Connection = connection;
        db.AddInParameter(command, "ID", DbType.Guid, id);

        // ExecuteScalar cannot be used for large blobs
        connection.Open();
        // SequentialAccess lets GetBytes pull Data in pieces instead of loading the whole value;
        // columns must then be read in order, which holds because only one column is selected.
        IDataReader reader = command.ExecuteReader(CommandBehavior.SequentialAccess);
        if (reader.Read() && !reader.IsDBNull(0))
        {
          // Read the blob data in chunks
          byte[] buffer = new byte[_bufferSize];
          long currentOffset = 0;
          long count = 0;

          // leaveOpen is true, so the caller's output stream stays open after the writer is
          // disposed.
          using (BinaryWriter binaryWriter = new BinaryWriter(output, System.Text.Encoding.UTF8, true))
          {
            // GetBytes returns 0 once currentOffset reaches the end: a 20000-byte blob with a
            // buffer of 8040 is written as 8040, 8040 and 3920 bytes, and then the loop stops.
            for (;;)
            {
              // Set the buffer size for last read
              count = reader.GetBytes(
                0, // array index
                currentOffset,
                buffer, // buffer
                0, // buffer position
                _bufferSize); // length of data to copy

              // Exit the loop if all the data is read
              if (count == 0)
              {
                break;
              }

              binaryWriter.Write(buffer, 0, (int)count);
              binaryWriter.Flush();

              currentOffset += count;
            }
          }
        }
      }
    }

    public long Insert(Guid id, Stream input)
    {
      Database db = DatabaseFactory.CreateDatabase();
      DbCommand command = null;

      // Clear the data
      command = db.GetSqlStringCommand(@"
UPDATE dbo.Blob 
SET Data = CAST('' AS varbinary)
WHERE ID = @ID");
      // Data is first set to an empty value rather than left NULL, because SQL Server's .WRITE
      // cannot update a NULL column, and because an older, longer value would otherwise keep its
      // tail past the new data.
      db.AddInParameter(command, "ID", DbType.Guid, id);
      db.ExecuteNonQuery(command);

      // Write the chunks
      command = db.GetSqlStringCommand(@"
UPDATE dbo.Blob
SET Data.WRITE(@Data, @Offset, @Length) 
WHERE ID = @ID");
      db.AddInParameter(command, "Data", DbType.Binary);
      db.AddInParameter(command, "Offset", DbType.Int64);
      db.AddInParameter(command, "Length", DbType.Int64, _bufferSize);
      db.AddInParameter(command, "ID", DbType.Guid, id);

      // Disposing the BinaryReader also closes the caller's input stream.
      using (BinaryReader binaryReader = new BinaryReader(input))
      {
        byte[] buffer = binaryReader.ReadBytes(_bufferSize);
        long offset = 0;
        while (buffer.Length > 0)
        {
          db.SetParameterValue(command, "Data", buffer);
          // Each chunk is written at an offset equal to the bytes already stored, so it lands at
          // the current end of Data.
          db.SetParameterValue(command, "Offset", offset);
          db.ExecuteNonQuery(command);

          // Advancing by the full chunk size works because only the last ReadBytes returns fewer
          // bytes, and the loop ends after it: 20000 input bytes are written at offsets 0, 8040
          // and 16080.
          offset += _bufferSize;
          buffer = binaryReader.ReadBytes(_bufferSize);
        }
      }

      // Get the length
      command = db.GetSqlStringCommand(@"
SELECT datalength(Data)
FROM dbo.Blob
WHERE ID = @ID");
      db.AddInParameter(command, "ID", DbType.Guid, id);

      // datalength gives the stored byte count, 20000 in that example; an empty input leaves Data
      // empty, so it returns 0.
      return (long)db.ExecuteScalar(command);
    }

    public void Remove(Guid id)
    {
      Database db = DatabaseFactory.CreateDatabase();
      DbCommand command = db.GetSqlStringCommand(@"
DELETE FROM dbo.Blob
WHERE ID = @ID");
      db.AddInParameter(command, "ID", DbType.Guid, id);

      db.ExecuteNonQuery(command);
    }
  }
}
