// Stand-in for MilaLia.Core, the maker's shared library (no registry serves it): only the members
// that src/ calls. The system's databases live in the SQL Server stand-in, and the versioned
// history registry keeps its rows in the system's default database through the OrmLite stand-in.
using System;
using System.Globalization;
using System.Linq;
using MilaLia.Core.Shared;
using ServiceStack.DataAnnotations;
using ServiceStack.OrmLite;

namespace MilaLia.Core.Shared
{
    /// <summary>The system's databases.</summary>
    public enum BdItem { InovarGDL }

    /// <summary>The system's applications.</summary>
    public enum AppItem { }
}

namespace MilaLia.Core
{
    public static class SQL
    {
        /// <summary>Connection string of the system's database that the item names.</summary>
        public static string GetConnectionString(BdItem item)
        {
            return "Data Source=.;Initial Catalog=" + item + ";Integrated Security=True";
        }
    }

    /// <summary>A schema version recorded for an application.</summary>
    [Schema("dbo")]
    public class VersionedHistory
    {
        [AutoIncrement]
        public int Id { get; set; }
        public string AppName { get; set; }
        public int Version { get; set; }
        public string DllVersion { get; set; }
        public DateTime CreatedOn { get; set; }
    }

    /// <summary>Records which schema versions of an application were applied.</summary>
    public class VersionedHistoryRegistry
    {
        readonly string appName;
        readonly OrmLiteConnectionFactory conn = new OrmLiteConnectionFactory(SQL.GetConnectionString(BdItem.InovarGDL), SqlServerDialect.Provider);

        public VersionedHistoryRegistry(string appName)
        {
            this.appName = appName;
            using (var db = conn.OpenDbConnection())
                if (!db.TableExists("VersionedHistory"))
                    db.ExecuteSql("create table dbo.VersionedHistory (Id int identity primary key, AppName varchar(255) null, Version int null, DllVersion varchar(50) null, CreatedOn datetime null)");
        }

        /// <summary>The entry of that version, or one whose Version is 0 when it is not recorded.</summary>
        public VersionedHistory GetVersion(int version)
        {
            using (var db = conn.OpenDbConnection())
                return db.Select<VersionedHistory>(x => x.AppName == appName && x.Version == version).FirstOrDefault() ?? new VersionedHistory();
        }

        public void CreateVersion(string dllVersion, int version, string appName)
        {
            using (var db = conn.OpenDbConnection())
                db.Save(new VersionedHistory { AppName = appName, Version = version, DllVersion = dllVersion, CreatedOn = DateTime.Now });
        }
    }
}

namespace MilaLia.Core.Extensions
{
    public static class DateTimeExtensions
    {
        /// <summary>The date as dd/MM/yyyy HH:mm:ss, e.g. 23/09/2014 16:00:31.</summary>
        public static string To_ddmmyyyyhhmmss(this DateTime date)
        {
            return date.ToString("dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
        }
    }
}
