/*
 * This builder assembles a delete request for one named list, with filters that pick the rows to
 * delete. Each Where call builds a Filter with its operator and returns a new Delete from the copy
 * constructor, which merges that filter into a fresh list. Because of this, the earlier instance
 * keeps its own filters. ToJsonObject packs the action, the filters and the single list into a
 * JSonObject.
 */
using System.Collections.Generic;
using System.Linq;
using JALNOREL.Common.Extension;
using JALNOREL.Common.Models;
using JALNOREL.Common.Models.ViewModels;
using JALNORELServiceLibrary;

namespace Jalnorel.Sdk
{
    public class Delete : IModification
    {
        private List<Filter> Filters { get; set; }
        private List List { get; set; }

        public Delete(string listName)
        {
            if (listName.IsNull())
            {
                throw new System.ArgumentNullException("listName");
            }
            List = new List(listName);
            Filters = new List<Filter>();
        }

        /// <summary>
        /// Passing null for the list keeps the source's list and changes only the filters.
        /// </summary>
        public Delete(Delete source, List<Filter> filters) : this(source, null, filters)
        {

        }


        public Delete(Delete source, List list, IEnumerable<Filter> filters = null)
        {
            if (source == null)
                throw new System.ArgumentNullException("source");

            List = source.List;
            // Without new filters, the new instance shares the source's Filters list object rather
            // than a copy.
            Filters = source.Filters;

            if (list != null)
            {
                List = list;
            }
            if (filters != null)
            {
                // MergeWhereClauses reads this.Filters, which at this point is still the source's
                // list. The merged result goes into a new list, so the source is never changed.
                // For example, source (Id,=,5) plus (Id,=,5) leaves one filter, while (Id,<>,5)
                // makes two.
                Filters = new List<Filter>(MergeWhereClauses(filters));
            }
        }

        public Delete WhereEqualTo(string key, object value)
        {
            var f = new Filter
            {
                Column = key,
                Criteria = "=",
                Value = value
            };
            // Chaining adds filters step by step: WhereEqualTo("a",1).WhereLike("b","x%") ends
            // with both filters, in that order.
            return new Delete(this, new List<Filter>() { f });
        }

        /// <summary>
        /// WhereEqualTo
        /// </summary>
        public Delete Where(string key, object value)
        {
            return WhereEqualTo(key, value);
        }

        /// <summary>
        /// WhereNotEqualTo
        /// </summary>
        public Delete WhereNotEqualTo(string key, object value)
        {
            var f = new Filter
            {
                Column = key,
                Criteria = "<>",
                Value = value
            };
            return new Delete(this, new List<Filter>() { f });

        }

        /// <summary>
        /// WhereGreaterOrEqual
        /// </summary>
        public Delete WhereGreaterOrEqual(string key, object value)
        {
            var f = new Filter
            {
                Column = key,
                Criteria = ">=",
                Value = value
            };
            return new Delete(this, new List<Filter>() { f });

        }


        /// <summary>
        /// WhereLike
        /// </summary>
        public Delete WhereLike(string key, object value)
        {
            var f = new Filter
            {
                Column = key,
                Criteria = "LIKE",
                Value = value
            };
            return new Delete(this, new List<Filter>() { f });

        }

        /// <summary>
        /// MergeWhereClauses
        /// </summary>
        private IEnumerable<Filter> MergeWhereClauses(IEnumerable<Filter> filter)
        {
            if (filter == null) return Filters;
            // A filter counts as a duplicate when Column, Criteria and Value match an existing one.
            // An existing filter with a null Column makes this throw.
            return Filters.Concat(filter.Where(p => !Filters.Any(x => x.Column.Equals(p.Column) && x.Criteria == p.Criteria && Equals(x.Value, p.Value))));
        }

        public JSonObject ToJsonObject()
        {
            // Filters is handed over by reference, not copied.
            var jsonObject = new JSonObject()
            {
                Action = ActionType.Delete,
                Filters = Filters,
                Lists = new List<List>() {List}
            };
            return jsonObject;
        }
    }
}
