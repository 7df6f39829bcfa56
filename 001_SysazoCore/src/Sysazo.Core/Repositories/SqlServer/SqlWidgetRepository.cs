/*
 * Stores dashboard widgets in dbo.Widget; each one has a dashboard ID, a name, a grid position
 * given by Row and Col, and a settings dictionary saved as XML. Lookups by ID and by dashboard
 * share Fill, which maps columns by position and parses the XML back into a dictionary. Insert
 * reads the new identity back into the widget.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

using log4net;
using Sysazo.Core.Collections;
using Sysazo.Core.Helpers;
using Sysazo.Core.Model;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace Sysazo.Core.Repositories.SqlServer
{
  public class SqlWidgetRepository : IWidgetRepository
  {
    /// <summary>
    /// Ordinals matching WidgetColumns; Col is the stored name of the model's Column property.
    /// </summary>
    private enum WidgetColumn
    {
      ID,
      DashboardID,
      Name,
      Row,
      Col,
      WidgetData
    }

    private const string WidgetColumns = "Widget.ID, Widget.DashboardID, Widget.Name, Widget.Row, Widget.Col, Widget.WidgetData";

    public Widget Get(int id)
    {
      List<Widget> todos = new List<Widget>();

      Database db = DatabaseFactory.CreateDatabase();
      DbCommand command = db.GetSqlStringCommand(String.Format(@"
SELECT {0}
FROM dbo.Widget
WHERE Widget.ID = @ID", WidgetColumns));
      db.AddInParameter(command, "ID", DbType.Int32, id);

      using (IDataReader reader = db.ExecuteReader(command))
      {
        Fill(reader, todos);
      }

      // Returns null when no widget has the ID.
      return (todos.Count != 0 ? todos[0] : null);
    }

    public List<Widget> GetByDashboard(int dashboardID)
    {
      List<Widget> todos = new List<Widget>();

      Database db = DatabaseFactory.CreateDatabase();
      // Ordering by Col and then Row returns the widgets column by column, each column in
      // ascending row order, for example (Col 0, Row 0), (Col 0, Row 1), (Col 1, Row 0).
      DbCommand command = db.GetSqlStringCommand(String.Format(@"
SELECT {0}
FROM dbo.Widget
WHERE Widget.DashboardID = @DashboardID ORDER BY Col ASC, Row ASC", WidgetColumns));
      db.AddInParameter(command, "DashboardID", DbType.Int32, dashboardID);

      using (IDataReader reader = db.ExecuteReader(command))
      {
        Fill(reader, todos);
      }

      // An unknown dashboard gives an empty list, not null.
      return todos;
    }

    public void Insert(Widget widget)
    {
      Database db = DatabaseFactory.CreateDatabase();
      DbCommand command = db.GetSqlStringCommand(@"
INSERT INTO dbo.Widget (DashboardID, Name, Row, Col, WidgetData)
VALUES (@DashboardID, @Name, @Row, @Col, @WidgetData);

SELECT CONVERT(int, SCOPE_IDENTITY())");
      db.AddInParameter(command, "DashboardID", DbType.Int32, widget.DashboardID);
      db.AddInParameter(command, "Name", DbType.String, widget.Name);
      // Row and Col are bound as 16-bit values, matching the GetInt16 reads in Fill.
      db.AddInParameter(command, "Row", DbType.Int16, widget.Row);
      db.AddInParameter(command, "Col", DbType.Int16, widget.Column);
      // WidgetData must not be null, because its ToString result is stored as XML.
      db.AddInParameter(command, "WidgetData", DbType.Xml, widget.WidgetData.ToString());

      // SCOPE_IDENTITY is converted to int in the SQL, so the result casts straight to int and
      // gives the ID created by this insert.
      widget.ID = (int)db.ExecuteScalar(command);
    }

    public void Remove(int id)
    {
      Database db = DatabaseFactory.CreateDatabase();
      DbCommand command = db.GetSqlStringCommand(@"
DELETE FROM dbo.Widget
WHERE Widget.ID = @ID");
      db.AddInParameter(command, "ID", DbType.Int32, id);

      // Deleting an ID that has no row affects nothing and raises no error.
      db.ExecuteNonQuery(command);
    }

    public void Update(Widget widget)
    {
      Database db = DatabaseFactory.CreateDatabase();
      DbCommand command = db.GetSqlStringCommand(@"
UPDATE dbo.Widget SET
  DashboardID = @DashboardID, 
  Name = @Name,
  Row = @Row,
  Col = @Col,
  WidgetData = @WidgetData
WHERE ID = @ID");
      // DashboardID is also updated, so changing it moves the widget to another dashboard.
      db.AddInParameter(command, "DashboardID", DbType.Int32, widget.DashboardID);
      db.AddInParameter(command, "Name", DbType.String, widget.Name);
      db.AddInParameter(command, "Row", DbType.Int16, widget.Row);
      db.AddInParameter(command, "Col", DbType.Int16, widget.Column);
      db.AddInParameter(command, "WidgetData", DbType.Xml, widget.WidgetData.ToString());
      db.AddInParameter(command, "ID", DbType.Int32, widget.ID);

      db.ExecuteNonQuery(command);
    }

    protected void Fill(IDataReader dr, List<Widget> list)
    {
      Widget widget = null;

      while (dr.Read())
      {
        widget = new Widget();

        widget.ID = dr.GetInt32((int)WidgetColumn.ID);
        widget.DashboardID = dr.GetInt32((int)WidgetColumn.DashboardID);
        widget.Name = dr.GetString((int)WidgetColumn.Name);
        widget.Row = dr.GetInt16((int)WidgetColumn.Row);
        widget.Column = dr.GetInt16((int)WidgetColumn.Col);
        // A NULL WidgetData becomes an empty dictionary, so every loaded widget carries a non-null
        // one.
        widget.WidgetData = dr.IsDBNull((int)WidgetColumn.WidgetData) ? new PersistableDictionary() : PersistanceHelper.ToPersistableDictionary(dr.GetString((int)WidgetColumn.WidgetData));

        list.Add(widget);
      }
    }
  }
}
