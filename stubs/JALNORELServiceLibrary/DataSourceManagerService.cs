// Stand-in for the platform's data service (JALNORELServiceLibrary), doing its work over
// PostgreSQL through Npgsql. The connection string is the setting JALNOREL_DB; posted files are
// saved under the folder named by the setting JALNOREL_UPLOADS. Identifiers go into the SQL as
// written, values only as parameters.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using JALNOREL.Common.Extension;
using JALNOREL.Common.Models.ViewModels;
using JALNOREL.Common.Result;
using Npgsql;
using NpgsqlTypes;

namespace JALNORELServiceLibrary
{
    public class DataSourceManagerService : IDataSourceManagerService
    {
        public static string ConnectionString
        {
            get { return Environment.GetEnvironmentVariable("JALNOREL_DB") ?? "Host=localhost;Username=jalnorel;Password=jalnorel;Database=jalnorel"; }
        }

        public static string UploadFolder
        {
            get { return Environment.GetEnvironmentVariable("JALNOREL_UPLOADS") ?? Path.Combine(Path.GetTempPath(), "jalnorel-uploads"); }
        }

        public MDataSourceResult GetDataSourceResult(string key, NameValueCollection parameters)
        {
            return Answer(command =>
            {
                command.CommandText = "SELECT Key, DataSourceType, Query, StoredProcedureName FROM DataSource WHERE Key = @key";
                AddValue(command, "key", key);
                var dataSource = Read(command).First().ToCollection<DataSourceViewModel>().FirstOrDefault();
                if (dataSource == null)
                {
                    throw new KeyNotFoundException("DataSource bulunamadı: " + key);
                }
                command.Parameters.Clear();
                return Run(command, dataSource, parameters);
            });
        }

        public MDataSourceResult GetDataSourceResult(DataSourceViewModel dataSource, NameValueCollection parameters)
        {
            return Answer(command => Run(command, dataSource, parameters));
        }

        public MDataSourceResult GetDataSourceResult(JSonObject jsonObject, NameValueCollection parameters)
        {
            return Answer(command =>
            {
                var name = jsonObject.Lists[0].Name;
                var where = Where(command, jsonObject.Filters);
                switch (jsonObject.Action)
                {
                    case ActionType.Create:
                        var values = Values(jsonObject, "CreatedBy");
                        command.CommandText = "INSERT INTO " + name + " (" + string.Join(", ", values.Select(c => c.Name)) + ") OVERRIDING USER VALUE VALUES ("
                            + string.Join(", ", values.Select(c => Param(command, c.Value))) + ") RETURNING *";
                        break;
                    case ActionType.Update:
                        command.CommandText = History(command, name, where) + "UPDATE " + name + " SET "
                            + string.Join(", ", Values(jsonObject, "UpdatedBy").Select(c => c.Name + " = " + Param(command, c.Value))) + where + " RETURNING *";
                        break;
                    case ActionType.Delete:
                        command.CommandText = History(command, name, where) + "DELETE FROM " + name + where + " RETURNING *";
                        break;
                    default:
                        command.CommandText = Select(command, jsonObject, where);
                        break;
                }
                return Read(command);
            });
        }

        /// <summary>
        /// Type 2 calls the function StoredProcedureName with the parameters as named arguments;
        /// otherwise Query runs as given. Each parameter is @name in the SQL.
        /// </summary>
        private static List<DataTable> Run(NpgsqlCommand command, DataSourceViewModel dataSource, NameValueCollection parameters)
        {
            var names = parameters == null ? new string[0] : parameters.AllKeys;
            foreach (var name in names)
            {
                AddValue(command, name, parameters[name]);
            }
            command.CommandText = dataSource.DataSourceType == 2
                ? "SELECT * FROM " + dataSource.StoredProcedureName + "(" + string.Join(", ", names.Select(n => n + " => @" + n)) + ")"
                : dataSource.Query;
            return Read(command);
        }

        private static string Select(NpgsqlCommand command, JSonObject request, string where)
        {
            var lists = request.Lists;
            var columns = request.Columns == null || request.Columns.Count == 0
                ? "*"
                : string.Join(", ", request.Columns.Select(c => c.Name + (string.IsNullOrEmpty(c.As) ? "" : " AS " + c.As)));
            var sql = "SELECT " + (request.Distinct ? "DISTINCT " : "") + columns + " FROM " + lists[0].Name + (request.History ? "History " : " ") + lists[0].ShortName
                + string.Concat(lists.Skip(1).Select(l => " INNER JOIN " + l.Name + " " + l.ShortName + " ON " + l.On)) + where;
            if (request.Sorting != null && request.Sorting.Count > 0)
            {
                sql += " ORDER BY " + string.Join(", ", request.Sorting.Select(s => s.Column + (s.Direction == SortDirection.Desc ? " DESC" : " ASC")));
            }
            if (request.Paging != null)
            {
                var pageItem = request.Paging.PageItem;
                sql += " LIMIT " + Param(command, pageItem) + " OFFSET " + Param(command, (int.Parse(request.Paging.PageIndex) - 1) * pageItem);
            }
            else if (request.Limit > 0)
            {
                sql += " LIMIT " + Param(command, request.Limit);
            }
            return request.Count ? "SELECT COUNT(*) FROM (" + sql + ") AS counted" : sql;
        }

        private static string Where(NpgsqlCommand command, List<Filter> filters)
        {
            if (filters == null || filters.Count == 0)
            {
                return "";
            }
            return " WHERE " + string.Join(" AND ", filters.Select(f => f.Column + " " + f.Criteria + " " + Param(command, f.Value)));
        }

        /// <summary>
        /// Copies the rows that the where clause matches into the list's history table, when the
        /// list has one.
        /// </summary>
        private static string History(NpgsqlCommand command, string name, string where)
        {
            using (var exists = new NpgsqlCommand("SELECT to_regclass(@history) IS NOT NULL", command.Connection, command.Transaction))
            {
                exists.Parameters.AddWithValue("history", name + "History");
                return (bool)exists.ExecuteScalar() ? "INSERT INTO " + name + "History SELECT * FROM " + name + where + "; " : "";
            }
        }

        /// <summary>
        /// The request's columns, the user into userColumn, and each posted file saved under the
        /// upload folder with its saved name into the column named by its key.
        /// </summary>
        private static List<Column> Values(JSonObject request, string userColumn)
        {
            var values = new List<Column>(request.Columns ?? new List<Column>());
            if (!request.User.IsNull())
            {
                values.Add(new Column { Name = userColumn, Value = request.User });
            }
            if (request.Files != null)
            {
                Directory.CreateDirectory(UploadFolder);
                foreach (var key in request.Files.AllKeys)
                {
                    HttpPostedFileBase file = request.Files[key];
                    var savedName = Guid.NewGuid().ToString("N") + Path.GetExtension(file.FileName);
                    using (var stream = File.Create(Path.Combine(UploadFolder, savedName)))
                    {
                        file.InputStream.CopyTo(stream);
                    }
                    values.Add(new Column { Name = key, Value = savedName });
                }
            }
            return values;
        }

        private static string Param(NpgsqlCommand command, object value)
        {
            var name = "p" + command.Parameters.Count;
            AddValue(command, name, value);
            return "@" + name;
        }

        /// <summary>
        /// Text goes untyped, so PostgreSQL converts it to the type of the column it meets; null
        /// goes as DBNull.
        /// </summary>
        private static void AddValue(NpgsqlCommand command, string name, object value)
        {
            if (value is string)
            {
                command.Parameters.Add(new NpgsqlParameter(name, NpgsqlDbType.Unknown) { Value = value });
            }
            else
            {
                command.Parameters.AddWithValue(name, value ?? DBNull.Value);
            }
        }

        private static List<DataTable> Read(NpgsqlCommand command)
        {
            var tables = new List<DataTable>();
            using (var reader = command.ExecuteReader())
            {
                do
                {
                    if (reader.FieldCount == 0)
                    {
                        continue;
                    }
                    var table = new DataTable();
                    for (var i = 0; i < reader.FieldCount; i++)
                    {
                        table.Columns.Add(reader.GetName(i), reader.GetFieldType(i));
                    }
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        table.Rows.Add(row);
                    }
                    tables.Add(table);
                } while (reader.NextResult());
            }
            return tables;
        }

        /// <summary>
        /// Runs the work in one transaction; success answers every result set, an exception the
        /// failure code and no tables.
        /// </summary>
        private static MDataSourceResult Answer(Func<NpgsqlCommand, List<DataTable>> work)
        {
            try
            {
                using (var connection = new NpgsqlConnection(ConnectionString))
                {
                    connection.Open();
                    using (var transaction = connection.BeginTransaction())
                    using (var command = new NpgsqlCommand { Connection = connection, Transaction = transaction })
                    {
                        var tables = work(command);
                        transaction.Commit();
                        return new MDataSourceResult { ResultCode = ResultCode.Success, Results = tables };
                    }
                }
            }
            catch (Exception)
            {
                return new MDataSourceResult { ResultCode = ResultCode.Error };
            }
        }
    }
}
