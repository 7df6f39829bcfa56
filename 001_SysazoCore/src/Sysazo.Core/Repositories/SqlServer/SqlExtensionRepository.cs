/*
 * Persists extensions to dbo.Extension and rebuilds them on load. Each row holds the class's full
 * type name, the settings common to every extension, content-type settings that stay NULL for
 * other kinds of extension, and the [Persisted] property values as an XML blob. Insert and Update
 * share AddParameters, which flattens an extension into fifteen named parameters. GetAll hands
 * every row to Fill, which finds the class by name among the loaded assemblies, creates it by
 * reflection and copies the columns back. Fill reads by the positions in ExtensionColumn, so that
 * enum and ExtensionColumns must keep one order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Reflection;

using log4net;
using Microsoft.Practices.EnterpriseLibrary.Data;

using Sysazo.Core.Collections;
using Sysazo.Core.Helpers;
using Sysazo.Core.Model;
using Sysazo.Core.Search;

namespace Sysazo.Core.Repositories.SqlServer
{
    /// <summary>
    /// Stores extensions (content types, plugins, daemons, menu items) in dbo.Extension: the common and
    /// content type settings in columns, the [Persisted] properties as ExtensionData XML.
    /// </summary>
    public class SqlExtensionRepository : IExtensionRepository
    {
        /// <summary>
        /// This is used only to warn about rows whose class cannot be found.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// This is the SELECT list for GetAll. Its order must match ExtensionColumn, because Fill
        /// reads by ordinal rather than by name.
        /// </summary>
        private const string ExtensionColumns = "Extension.ID, Extension.Type, Extension.IsEnabled, Extension.IsGenerated, Extension.Section, Extension.Weight, Extension.Code, Extension.DisplayInMenu, Extension.IsSearchable, Extension.IsTaggingEnabled, Extension.Commenting, Extension.Template, Extension.OrderBy, Extension.AllowedChildren, Extension.ExtensionData";

        private enum ExtensionColumn
        {
            ID = 0,
            Type,
            IsEnabled,
            IsGenerated,
            Section,
            Weight,
            Code,
            DisplayInMenu,
            IsSearchable,
            IsTaggingEnabled,
            Commenting,
            Template,
            OrderBy,
            AllowedChildren,
            ExtensionData
        }

        /// <summary>
        /// There is no filter, so the list holds every stored extension except those Fill skips
        /// because their class is not loaded.
        /// </summary>
        public List<Extension> GetAll()
        {
            var extensions = new List<Extension>();

            var db = DatabaseFactory.CreateDatabase();
            var cmd = db.GetSqlStringCommand(String.Format(@"
SELECT {0}
FROM dbo.Extension", ExtensionColumns));

            using (var dr = db.ExecuteReader(cmd))
            {
                Fill(dr, extensions);
            }

            return extensions;
        }

        public void Insert(Extension extension)
        {
            var db = DatabaseFactory.CreateDatabase();
            var cmd = db.GetSqlStringCommand(@"
INSERT INTO dbo.Extension (ID, Type, IsEnabled, IsGenerated, Section, Weight, Code, DisplayInMenu, IsSearchable, IsTaggingEnabled, Commenting, Template, OrderBy, AllowedChildren, ExtensionData)
VALUES (@ID, @Type, @IsEnabled, @IsGenerated, @Section, @Weight, @Code, @DisplayInMenu, @IsSearchable, @IsTaggingEnabled, @Commenting, @Template, @OrderBy, @AllowedChildren, @ExtensionData)");
            // Both Insert and Update bind the same fifteen parameters, so a new column has to be
            // added to both SQL texts and to AddParameters.
            AddParameters(db, cmd, extension);

            db.ExecuteNonQuery(cmd);
        }

        public void Update(Extension extension)
        {
            var db = DatabaseFactory.CreateDatabase();
            var cmd = db.GetSqlStringCommand(@"
UPDATE dbo.Extension SET
  Type = @Type,
  IsEnabled = @IsEnabled,
  IsGenerated = @IsGenerated,
  Section = @Section,
  Weight = @Weight,
  Code = @Code,
  DisplayInMenu = @DisplayInMenu,
  IsSearchable = @IsSearchable,
  IsTaggingEnabled = @IsTaggingEnabled,
  Commenting = @Commenting,
  Template = @Template,
  OrderBy = @OrderBy,
  AllowedChildren = @AllowedChildren,
  ExtensionData = @ExtensionData
WHERE ID = @ID");
            // The row is found by @ID, and every other column is overwritten, including the stored
            // type name. An ID can therefore not be changed through Update. An ID with no row
            // updates nothing and raises no error.
            AddParameters(db, cmd, extension);

            db.ExecuteNonQuery(cmd);
        }

        public void Remove(string id)
        {
            var db = DatabaseFactory.CreateDatabase();
            var cmd = db.GetSqlStringCommand(@"
DELETE FROM dbo.Extension
WHERE ID = @ID");
            // The ID is a string key, not an integer as in most other repositories.
            db.AddInParameter(cmd, "ID", DbType.String, id);

            db.ExecuteNonQuery(cmd);
        }

        private static void AddParameters(Database db, DbCommand cmd, Extension extension)
        {
            // contentType is null for plugins and other non-content extensions. All the
            // content-type parameters below then become NULL, and Fill leaves the matching
            // properties alone for such rows.
            var contentType = extension as ContentType;

            // The persisted properties are gathered into a dictionary keyed by property name, and
            // that dictionary becomes the ExtensionData XML.
            var data = new PersistableDictionary();
            foreach (var value in PersistanceHelper.GetPersistedValues(extension))
            {
                data[value.Name] = value.Value;
            }

            db.AddInParameter(cmd, "ID", DbType.String, extension.ID);
            // Only the full type name is stored, not the assembly, so FindType later has to search
            // every loaded assembly for it.
            db.AddInParameter(cmd, "Type", DbType.String, extension.GetType().FullName);
            db.AddInParameter(cmd, "IsEnabled", DbType.Boolean, extension.IsEnabled);
            db.AddInParameter(cmd, "IsGenerated", DbType.Boolean, extension.IsGenerated);
            db.AddInParameter(cmd, "Section", DbType.Int32, (int?)extension.Section);
            db.AddInParameter(cmd, "Weight", DbType.Int32, extension.Weight);
            db.AddInParameter(cmd, "Code", DbType.String, extension.Code);
            // The enums are stored as their byte values. Fill casts the bytes straight back, so
            // renumbering DisplayInMenu or Commenting would change the meaning of stored rows.
            db.AddInParameter(cmd, "DisplayInMenu", DbType.Byte, contentType == null ? (byte?)null : (byte)contentType.DisplayInMenu);
            db.AddInParameter(cmd, "IsSearchable", DbType.Boolean, contentType == null ? (bool?)null : contentType.IsSearchable);
            db.AddInParameter(cmd, "IsTaggingEnabled", DbType.Boolean, contentType == null ? (bool?)null : contentType.IsTaggingEnabled);
            db.AddInParameter(cmd, "Commenting", DbType.Byte, contentType == null ? (byte?)null : (byte)contentType.Commenting);
            db.AddInParameter(cmd, "Template", DbType.String, contentType == null ? null : contentType.Template);
            // The sort order is stored as its string form and rebuilt in Fill through new
            // SortItem(string), so ToString and that constructor must round-trip.
            db.AddInParameter(cmd, "OrderBy", DbType.AnsiString, contentType == null || contentType.OrderBy == null ? null : contentType.OrderBy.ToString());
            // The allowed child types are stored as one comma-joined string, for example a list of
            // page and news becomes "page,news". A list for which IsNullOrEmpty holds is stored as
            // NULL, and Fill reads NULL back as an empty list.
            db.AddInParameter(cmd, "AllowedChildren", DbType.String, contentType == null || contentType.AllowedChildren.IsNullOrEmpty() ? null : contentType.AllowedChildren.Join(",", x => x));
            // An extension with no persisted values stores NULL instead of an empty XML document.
            db.AddInParameter(cmd, "ExtensionData", DbType.Xml, data.Count == 0 ? null : data.ToXml());
        }

        /// <summary>
        /// Finds an extension class among the loaded assemblies; null when its assembly is gone.
        /// </summary>
        private static Type FindType(string name)
        {
            // Assembly.GetType with throwOnError false returns null on a miss, so the search moves
            // on to the next assembly. If two loaded assemblies define the same full name, the
            // first in GetAssemblies order wins.
            return AppDomain.CurrentDomain.GetAssemblies().Select(x => x.GetType(name, false)).FirstOrDefault(x => x != null);
        }

        protected void Fill(IDataReader dr, List<Extension> list)
        {
            while (dr.Read())
            {
                var id = dr.GetString((int)ExtensionColumn.ID);
                // The row is skipped when its class cannot be found, with a warning, rather than
                // failing the whole load. The row stays in the table.
                var type = FindType(dr.GetString((int)ExtensionColumn.Type));
                if (type == null)
                {
                    _log.WarnFormat("Extension {0} is skipped: class {1} is not loaded.", id, dr.GetString((int)ExtensionColumn.Type));
                    continue;
                }

                // Passing true allows a non-public parameterless constructor. A class without a
                // parameterless constructor makes this call throw.
                var extension = (Extension)Activator.CreateInstance(type, true);
                extension.ID = id;
                extension.IsEnabled = dr.GetBoolean((int)ExtensionColumn.IsEnabled);
                extension.IsGenerated = dr.GetBoolean((int)ExtensionColumn.IsGenerated);
                extension.Section = dr.IsDBNull((int)ExtensionColumn.Section) ? (ContentSection?)null : (ContentSection)dr.GetInt32((int)ExtensionColumn.Section);
                extension.Weight = dr.IsDBNull((int)ExtensionColumn.Weight) ? (int?)null : dr.GetInt32((int)ExtensionColumn.Weight);
                extension.Code = dr.IsDBNull((int)ExtensionColumn.Code) ? null : dr.GetString((int)ExtensionColumn.Code);

                var contentType = extension as ContentType;
                if (contentType != null)
                {
                    // DisplayInMenu, IsSearchable, IsTaggingEnabled and Commenting are set only
                    // when the column has a value, so a NULL keeps the default of the newly
                    // created instance. Template, OrderBy and AllowedChildren are always assigned
                    // instead.
                    if (!dr.IsDBNull((int)ExtensionColumn.DisplayInMenu)) contentType.DisplayInMenu = (DisplayInMenu)dr.GetByte((int)ExtensionColumn.DisplayInMenu);
                    if (!dr.IsDBNull((int)ExtensionColumn.IsSearchable)) contentType.IsSearchable = dr.GetBoolean((int)ExtensionColumn.IsSearchable);
                    if (!dr.IsDBNull((int)ExtensionColumn.IsTaggingEnabled)) contentType.IsTaggingEnabled = dr.GetBoolean((int)ExtensionColumn.IsTaggingEnabled);
                    if (!dr.IsDBNull((int)ExtensionColumn.Commenting)) contentType.Commenting = (Commenting)dr.GetByte((int)ExtensionColumn.Commenting);
                    contentType.Template = dr.IsDBNull((int)ExtensionColumn.Template) ? null : dr.GetString((int)ExtensionColumn.Template);
                    contentType.OrderBy = dr.IsDBNull((int)ExtensionColumn.OrderBy) ? null : new SortItem(dr.GetString((int)ExtensionColumn.OrderBy));
                    // This is the reverse of the comma join in AddParameters: "page,news" splits
                    // back into page and news.
                    contentType.AllowedChildren = dr.IsDBNull((int)ExtensionColumn.AllowedChildren) ? new List<string>() : dr.GetString((int)ExtensionColumn.AllowedChildren).Split(',').ToList();
                }

                // When the column is NULL, the persisted properties keep whatever values the
                // constructor gave them.
                if (!dr.IsDBNull((int)ExtensionColumn.ExtensionData))
                {
                    PersistanceHelper.SetPersistedValues(extension, dr.GetString((int)ExtensionColumn.ExtensionData).ToPersistableDictionary()
                        .Select(x => new PersistedValue { Name = x.Key, Value = x.Value }));
                }

                list.Add(extension);
            }
        }
    }
}
