/*
 * Runs the database migrations and supplies the schema helpers they use. BDUpdater.Run reflects
 * over the assembly that declares IUpdateBD and instantiates every non-interface type assignable
 * to it. It runs them in ascending CreatedOn order, stops at the first exception and keeps that
 * update's timestamp and message in Erro. The IDbConnection extensions read a table's column names
 * through the SQL Server sp_columns procedure, then add or drop a column only when that lookup
 * shows it is needed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using MilaLia.Core.Extensions;
using ServiceStack.OrmLite;
using System.Linq.Expressions;
using System.Data;

namespace MilaLia.Avaliacoes.DataServices
{
    internal static class IDbConnectionExtensions
    {
        // get columns from a table
        static List<String> GetColumnNames(this IDbConnection db, string tableName)
        {
            var columns = new List<String>();
            using (var cmd = db.CreateCommand())
            {
                // The table name is sent as a parameter rather than concatenated into the text,
                // and COLUMN_NAME is read by ordinal from each returned row.
                cmd.CommandText = "exec sp_columns @table_name = @tableName";
                var param = cmd.CreateParameter();
                param.ParameterName = "@tableName";
                // A null table name is passed to the procedure as DBNull.
                param.Value = (object)tableName ?? DBNull.Value;
                cmd.Parameters.Add(param);
                var reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    var cn = reader.GetOrdinal("COLUMN_NAME");
                    columns.Add(reader.GetString(cn));
                }
                reader.Close();
            }
            return columns;
        }


        // check if a table has a column
        static internal bool TableHasColumn(this IDbConnection db, string tableName, string columnName)
        {
            // List.Contains compares exactly, so "notaid" does not match a column named "NotaId";
            // callers must use the exact column name.
            return db.GetColumnNames(tableName).Contains(columnName);
        }
        static internal void AddColumnIfNotExists<T>(this IDbConnection db, FieldDefinition fd)
        {
            // The table is identified by T's OrmLite model name, not by anything in fd, so fd must
            // belong to T.
            var modelDef = ModelDefinition<T>.Definition;
            var tableName = modelDef.ModelName;
            var fieldName = fd.FieldName;

            var exists = db.TableHasColumn(tableName, fieldName);
            if (exists)
                return;
            db.AddColumn(typeof(T), fd);
        }

        /// <summary>
        /// Returns true only when the column was actually added and false when it already existed.
        /// </summary>
        public static bool AddColumnIfNotExists<T>(this IDbConnection db, Expression<Func<T, object>> field, int? lenght = null, string defaultValue = "", bool isNullable = true)
        {
            var modelDef = ModelDefinition<T>.Definition;
            var tableName = modelDef.ModelName;

            var fieldDescriptor = modelDef.GetFieldDefinition(field);
            // An empty or null defaultValue leaves the model's default as it is, while "0" sets
            // the column default to 0.
            if (!String.IsNullOrEmpty(defaultValue))
                fieldDescriptor.DefaultValue = defaultValue;
            if (lenght != null)
                fieldDescriptor.FieldLength = lenght;
            // A field that is both primary key and unique keeps its model nullability, and any
            // other field takes isNullable.
            if (!(fieldDescriptor.IsPrimaryKey && fieldDescriptor.IsUnique))
                fieldDescriptor.IsNullable = isNullable;
            // Length, default and nullability are written to the descriptor before this check, so
            // they are set even when the column already exists.
            if (db.TableHasColumn(tableName, fieldDescriptor.FieldName))
                return false;

            db.AddColumn(typeof(T), fieldDescriptor);
            return true;
        }

        static internal void DropColumnIfExists<T>(this IDbConnection db, string fieldName)
        {
            var modelDef = ModelDefinition<T>.Definition;
            var tableName = modelDef.ModelName;

            // Dropping a column that is not there would be a no-op here, since the method returns
            // first.
            if (!db.TableHasColumn(tableName, fieldName))
                return;
            db.DropColumn(typeof(T), fieldName);
        }
    }

    // Classe dinamica de atualização de tabelas
    internal class BDUpdater
    {
        #region Constructor
        public BDUpdater()
        {
        }
        #endregion
        #region Erro

        /// <summary>
        /// Holds the failure text of the last Run and stays empty after a successful one.
        /// </summary>
        private string _erro;

        public string Erro
        {
            get { return _erro; }
            private set { _erro = value; }
        }

        #endregion

        #region Public Methods
        // roda as atualizações
        public bool Run()
        {
            // Cleared first so that text from an earlier failed run does not survive a successful
            // one.
            Erro = "";

            // vai buscar a lista de objectos
            var type = typeof(IUpdateBD);
            var types = Assembly.GetAssembly(type).GetTypes().Where(x => type.IsAssignableFrom(x) && !x.IsInterface);

            //Create a list of Actualizacao Objects
            var items = new List<IUpdateBD>();

            foreach (var item in types)
            {
                // Each type needs a parameterless constructor, and an exception thrown here is
                // outside the try and leaves Run without setting Erro.
                var newActualizacaoObj = (IUpdateBD)Activator.CreateInstance(item);
                items.Add(newActualizacaoObj);
            }

            // Execute all the Actualizacao.Run Methods
            foreach (IUpdateBD update in items.OrderBy(x => x.CreatedOn))
            {
                try
                {
                    update.Run();
                }
                catch (Exception e)
                {
                    // Gives the failing update's CreatedOn and the exception message joined by " -
                    // ".
                    Erro = String.Join(" - ", new[] { update.CreatedOn.To_ddmmyyyyhhmmss(), e.Message });
                    // The remaining updates are not attempted, and updates that already ran stay
                    // applied.
                    return false;
                }
            }

            return true;
        }

        #endregion
    }
}
