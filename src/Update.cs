/*
 * This builder assembles an update request: the columns to set, the filters that pick the rows,
 * the target list, a user id and uploaded files. Every fluent call builds a new Update, through
 * the smaller constructors or directly, via the six-argument copy constructor. That constructor
 * copies all fields and merges or replaces only the arguments that are not null. Columns are
 * merged by name with the first value kept, and filters are merged by column, criteria and value.
 * ToJsonObject packs the state with the Update action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using JALNOREL.Common.Extension;
using JALNOREL.Common.Models;
using JALNOREL.Common.Models.DbModels;
using JALNOREL.Common.Models.ViewModels;

namespace Jalnorel.Sdk
{
    public class Update : IModification
    {
        /// <summary>
        /// Columns
        /// </summary>
        private List<Column> Columns { get; set; }
        
        /// <summary>
        /// Filters
        /// </summary>
        private List<Filter> Filters { get; set; }

        /// <summary>
        /// List
        /// </summary>
        private List List { get; set; }

        /// <summary>
        /// SqlUser
        /// </summary>
        private string SqlUser { get; set; }

        /// <summary>
        /// HttpFileCollection
        /// </summary>
        private HttpFileCollectionBase HttpFileCollection { get; set; }

        /// <summary>
        /// Column
        /// </summary>
        public Update Column(string columnName, object value)
        {
            var column = new Column()
            {
                Name = columnName,
                Value = value.IsNull() ? String.Empty : value.ToString()
            };

            // The list argument is null, so the list stays the same; only the column is merged in.
            return new Update(this, null, new List<Column> { column }, null);
        }


        public Update(string listName)
        {
            if (listName.IsNull())
            {
                throw new System.ArgumentNullException("listName");
            }
            Columns = new List<Column>();
            Filters = new List<Filter>();
            List = new List(listName);
        }


        public Update(Update source, List list, IEnumerable<Column> columns = null, IEnumerable<Filter> filters = null, string userContentId = null, HttpFileCollectionBase httpFileCollection = null)
        {
            if (source == null) throw new System.ArgumentNullException("source");

            // These fields start as shared references to the source's lists. Columns and Filters
            // are replaced by new lists only when values are merged in below.
            Columns = source.Columns;
            Filters = source.Filters;
            List = source.List;
            SqlUser = source.SqlUser;
            HttpFileCollection = source.HttpFileCollection;

            if (columns != null)
            {
                Columns = new List<Column>(MergeColumnClauses(columns));
            }
            if (filters != null)
            {
                Filters = new List<Filter>(MergeWhereClauses(filters));
            }
            if (list != null)
            {
                List = list;
            }
            // Any non-null string becomes the user; no GUID check is done here.
            if (userContentId != null)
            {
                SqlUser = userContentId;
            }
            if (httpFileCollection != null)
            {
                HttpFileCollection = httpFileCollection;
            }
        }


        public Update(Update source, List list) : this(source, list, null, null, null,
            null)
        {
        }
        public Update(Update source, string userContentId) : this(source, null, null, null, userContentId,
            null)
        {
        }

        public Update(Update source, Guid userContentId) : this(source, null, null, null, userContentId.ToString(),
            null)
        {
        }

        /// <summary>
        /// new Update(this, List&lt;Filter&gt;) resolves to this constructor, which changes only
        /// the filters.
        /// </summary>
        public Update(Update source, IEnumerable<Filter> filters) : this(source, null, null, filters, null, null)
        {
        }
        public Update(Update source, HttpFileCollectionBase httpFileCollection) : this(source, null, null, null, null, httpFileCollection)
        {
            
        }

        public Update WhereEqualTo(string key, object value)
        {
            var f = new Filter()
            {
                Column = key,
                Criteria = "=",
                Value = value
            };

            // A new Update is returned, so the instance this is called on keeps its previous
            // filters.
            return new Update(this, new List<Filter>() { f });
        }

        /// <summary>
        /// WhereEqualTo
        /// </summary>
        public Update Where(string key, object value)
        {
            return WhereEqualTo(key, value);
        }

        /// <summary>
        /// WhereNotEqualTo
        /// </summary>
        public Update WhereNotEqualTo(string key, object value)
        {
            var f = new Filter()
            {
                Column = key,
                Criteria = "<>",
                Value = value
            };

            return new Update(this, new List<Filter>() { f });
        }

        /// <summary>
        /// WhereGreaterOrEqual
        /// </summary>
        public Update WhereGreaterOrEqual(string key, object value)
        {
            var f = new Filter()
            {
                Column = key,
                Criteria = ">=",
                Value = value
            };

            return new Update(this, new List<Filter>() { f });
        }

        /// <summary>
        /// WhereLike
        /// </summary>
        public Update WhereLike(string key, object value)
        {
            var f = new Filter()
            {
                Column = key,
                Criteria = "LIKE",
                Value = value
            };
            return new Update(this, new List<Filter> { f });
        }

        /// <summary>
        /// MergeColumnClauses
        /// </summary>
        private IEnumerable<Column> MergeColumnClauses(IEnumerable<Column> column)
        {
            if (column == null) return Columns;
            // Merging works the same way as in Insert: names are compared ordinally and
            // case-sensitively, an existing name keeps its first value, and a null Name on an
            // existing column throws.
            return Columns.Concat(column.Where(p => !Columns.Any(x => x.Name.Equals(p.Name))));
        }


        private IEnumerable<Filter> MergeWhereClauses(IEnumerable<Filter> filter)
        {
            if (filter == null) return Filters;
            // A duplicate is the same Column, Criteria and Value. A null Column on an existing
            // filter throws here.
            return Filters.Concat(filter.Where(p => !Filters.Any(x => x.Column.Equals(p.Column) && x.Criteria == p.Criteria && Equals(x.Value, p.Value))));
        }

        public Update Files(HttpFileCollectionBase httpFileCollection)
        {
            // Only the file collection is replaced, and only when the argument is not null.
            return new Update(this, null, null, null, null,httpFileCollection);
        }

        /// <summary>
        /// ToJsonObject
        /// </summary>
        public JSonObject ToJsonObject()
        {
            // Columns and Filters are handed over by reference, not copied.
            var jsonObject = new JSonObject()
            {
                Action = ActionType.Update,
                Columns = Columns,
                Lists = new List<List>() { List },
                Filters = Filters,
                User = SqlUser,
                Files = this.HttpFileCollection
            };

            return jsonObject;
        }

        public Update User(string userContentId)
        {
            // A null id resolves to the string constructor and leaves the existing user unchanged.
            return new Update(this, userContentId);
        }

        public Update User(User user)
        {
            // user.Id goes through the Guid constructor. A null user throws a
            // NullReferenceException.
            return new Update(this, user.Id);
        }
    }
}
