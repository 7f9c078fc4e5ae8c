/*
 * This builder assembles a create request: the target list, the column values, an optional user id
 * and optional uploaded files. Each fluent call returns a new Insert from the copy constructor,
 * which carries every field across and replaces or merges only what was passed. Column merging
 * keeps the first value given for a column name. ToJsonObject packs everything into a JSonObject
 * with the Create action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using JALNOREL.Common.Extension;
using JALNOREL.Common.Models;
using JALNOREL.Common.Models.DbModels;
using JALNOREL.Common.Models.ViewModels;
using JALNORELServiceLibrary;

namespace Jalnorel.Sdk
{
    public class Insert : IModification
    {
        /// <summary>
        /// Columns
        /// </summary>
        private List<Column> Columns { get; set; }
        private List List { get; set; }
        private string SqlUser { get; set; }

        private HttpFileCollectionBase HttpFileCollection { get; set; }
        /// <summary>
        /// Column
        /// </summary>
        public Insert Column(string columnName, Object value)
        {
            var column = new Column()
            {
                Name = columnName,
                Value = value.IsNull() ? String.Empty : value
            };

            return new Insert(this, new List<Column> { column }, null);
        }

        public Insert User(string userContentId)
        {
            // A null id, or one that IsGuid rejects, leaves the current user unchanged.
            return new Insert(this, null, userContentId);
        }

        public Insert User(User user)
        {
            // user.Id goes through the Guid constructor, which turns it into a string. A null user
            // throws a NullReferenceException here.
            return new Insert(this, user.Id);
        }

        public Insert Files(HttpFileCollectionBase httpFileCollection)
        {
            return new Insert(this, null, null,httpFileCollection);
        }

        public Insert(string listName)
        {
            if (listName.IsNull())
            {
                throw new System.ArgumentNullException("listName");
            }
            Columns = new List<Column>();
            List = new List(listName);
        }



        public Insert(Insert source, IEnumerable<Column> columns = null, string userContentId = null,HttpFileCollectionBase httpFileCollection = null)
        {
            if (source == null) throw new System.ArgumentNullException("source");

            Columns = source.Columns;
            List = source.List;
            SqlUser = source.SqlUser;
            HttpFileCollection = source.HttpFileCollection;

            if (columns != null)
            {
                // The merged columns go into a new list, so the source instance's Columns is left
                // unchanged.
                Columns = new List<Column>(MergeColumnClauses(columns));
            }
            // Only a GUID-shaped id replaces SqlUser. Any other string is silently ignored.
            if (userContentId != null && userContentId.IsGuid())
            {
                SqlUser = userContentId;
            }
            if (httpFileCollection != null)
            {
                HttpFileCollection = httpFileCollection;
            }
        }


        public Insert(Insert source, Guid userContentId) : this(source, null, userContentId.ToString() ,null)
        {
        }

        /// <summary>
        /// MergeColumnClauses
        /// </summary>
        private IEnumerable<Column> MergeColumnClauses(IEnumerable<Column> column)
        {
            if (column == null) return Columns;
            // Names are compared with case-sensitive ordinal string equality. With "Title" already
            // present, Column("Title","b") adds nothing and the first value wins, but "title"
            // would be added as a separate column. An existing column with a null Name throws.
            return Columns.Concat(column.Where(p => !Columns.Any(x => x.Name.Equals(p.Name))));
        }



        public JSonObject ToJsonObject()
        {
            var jsonObject = new JSonObject()
            {
                Action = ActionType.Create,
                Lists = new List<List>() { List },
                Columns = Columns,
                User = SqlUser,
                Files = this.HttpFileCollection
            };

            return jsonObject;
        }

    }
}
