/*
 * Builds a chainable description of a list query. Each public builder returns a new Query made by
 * the private copy constructor, which copies the source's settings and merges in the clause
 * passed. Filters, sorting, columns and joined lists are appended with duplicates dropped, while
 * limit, paging, distinct, count and history values overwrite earlier ones. Clause lists that a
 * call does not rebuild stay shared by reference between source and result, but no method here
 * changes a list in place, so earlier queries keep their clauses. ToJsonObject packs the
 * accumulated state for the data source service, and Count and Any run it through
 * QueryExtension.ToList.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Omu.ValueInjecter;
using JALNOREL.Common.Extension;
using JALNOREL.Common.Models.ViewModels;

namespace Jalnorel.Sdk
{
    public class Query{
        private bool SqlDistinct { get; set; }

        private bool SqlCount { get; set; }

        /// <summary>
        /// Joined lists; the first entry is the list named in the public constructor, because
        /// merging always keeps existing entries ahead of new ones.
        /// </summary>
        private List<List> Lists { get; set; }
        private List<Filter> Filters { get; set; }
        private List<Sorting> Sorting { get; set; }
        private List<Column> Columns { get; set; }
        /// <summary>
        /// Null until Paging is called; a later Paging call replaces the earlier value instead of
        /// merging with it.
        /// </summary>
        private Paging SqlPaging { get; set; }
        /// <summary>
        /// Zero until Limit is called; each Limit call overwrites the value.
        /// </summary>
        private int SqlLimit { get; set; }

        /// <summary>
        /// Set through History, but unlike the other flags it has a public setter, so it can also
        /// be changed in place on an existing query.
        /// </summary>
        public bool IsHistory { get; set; }

        public Query Column(string columnName, string alias) {
            var column = new Column(columnName, alias);
            return new Query(this, column: new List<Column> { column });
        }

        public Query Column(string columnName) {
            var column = new Column(columnName);
            return new Query(this, column: new List<Column> { column });
        }
        
        /// <summary>
        /// Each name goes through the one-argument Column constructor. Duplicates inside the same
        /// call are not removed, because merging compares only against columns already on the
        /// source.
        /// </summary>
        public Query Column(params string[] columns) {
            var columnList = columns.Select(s => new Column(s)).ToList();
            return new Query(this, column: columnList);
        }

        /// <summary>
        /// Passing false clears a history flag set earlier in the chain, because the copy
        /// constructor overwrites IsHistory whenever isLive has a value.
        /// </summary>
        public Query History(bool isLive) {
            return new Query(this, isLive: isLive);
        }

        public Query History() {
            return History(true);
        }


        /// <summary>
        /// Once set, no public method turns distinct off again.
        /// </summary>
        public Query Distinct() {
            return new Query(this, distinct: true);
        }

        /// <summary>
        /// Runs at once: it sets both distinct and count on a copy and reads the first integer of
        /// the result. When the service fails or returns no table, ToList yields an empty list and
        /// the count is 0.
        /// </summary>
        public int Count() {
            return new Query(this, distinct: true, count: true).ToList<int>().FirstOrDefault();
        }

        /// <summary>
        /// Makes the same round trip as Count, so a failed request reads as false.
        /// </summary>
        public bool Any() {
            var count = new Query(this, distinct: true, count: true).ToList<int>().FirstOrDefault();
            return count > 0;
        }

        public Query SortAsc(string columnName) {
            var sort = new Sorting{Column = columnName, Direction = SortDirection.Asc};
            return new Query(this, sort:  new List<Sorting>{ sort });
        }

        public Query SortDesc(string columnName) {
            var sort = new Sorting { Column = columnName, Direction = SortDirection.Desc };
            return new Query(this, sort: new List<Sorting> { sort });
        }

        public Query Sort(string columnName) {
            return SortAsc(columnName);
        }

        /// <summary>
        /// Equals(object, object) compares boxed values, so calling WhereEqualTo("Age", 5) twice
        /// leaves one filter.
        /// </summary>
        public Query WhereEqualTo(string key, object value) {
            var filter = new Filter{Column = key, Criteria = "=", Value = value};
            return new Query(this, filter: new List<Filter> {filter});
        }

        public Query WhereLowerOrEqualTo(string key, object value) {
            var filter = new Filter { Column = key, Criteria = "<=", Value = value };
            return new Query(this, filter: new List<Filter> { filter });
        }

        public Query Where(string key, object value) {
            return WhereEqualTo(key, value);
        }

        public Query WhereNotEqualTo(string key, object value) {
            var filter = new Filter { Column = key, Criteria = "<>", Value = value };
            return new Query(this, filter: new List<Filter> { filter });
        }

        public Query WhereGreaterOrEqual(string key, object value) {
            var filter = new Filter { Column = key, Criteria = ">=", Value = value };
            return new Query(this, filter: new List<Filter> { filter });
        }
        
        public Query WhereLike(string key, object value) {
            var filter = new Filter { Column = key, Criteria = "LIKE", Value = value };
            return new Query(this, filter: new List<Filter> { filter });
        }

        public Query Limit(int limit) {
            return new Query(this, limit: limit);
        }

        /// <summary>
        /// Only the page index is turned into a string, using the invariant culture so its digits
        /// do not depend on the thread culture; pageItem is passed as is.
        /// </summary>
        public Query Paging(int pageItem, int pageIndex) {
            var paging = new Paging(pageItem, pageIndex.ToString(CultureInfo.InvariantCulture));
            return new Query(this, paging: paging);
        }

        public Query Join(List list) {
            return new Query(this, lists: new List<List>{list});
        }

        public Query Join(string listName, JoinType joinType, string on) {
            return Join(listName, joinType, on, null);
        }

        /// <summary>
        /// Defaults to an inner join with no short name.
        /// </summary>
        public Query Join(string listName, string on) {
            return Join(listName, JoinType.InnerJoin, on, null);
        }

        public Query Join(string listName, JoinType joinType, string on, string shortName) {
            return Join(new List(listName, joinType, on, shortName));
        }

        #region merge clauses

        /// <summary>
        /// Appends only filters whose column, criteria and value are not already present, so
        /// repeating the same condition on a chain adds it once. Two filters on the same column
        /// with different criteria or values are both kept.
        /// </summary>
        private IEnumerable<Filter> MergeWhereClauses(IEnumerable<Filter> filter) {
            if (filter == null) return Filters;

            return Filters.Concat(filter.Where(p => {
                return !Filters.Any(x => {
                    return x.Column.Equals(p.Column) && x.Criteria == p.Criteria && Equals(x.Value, p.Value);
                });
            }));
        }

        private IEnumerable<Sorting> MergeSortingClauses(IEnumerable<Sorting> sorting) {
            if (sorting == null) return Sorting;

            // Direction is part of the key, so SortAsc("Name") followed by SortDesc("Name") keeps
            // both entries in call order.
            return Sorting.Concat(sorting.Where(p => {
                return !Sorting.Any(x => {
                    return x.Column.Equals(p.Column) && x.Direction.Equals(p.Direction);
                });
            }));
        }

        private IEnumerable<Column> MergeColumnClauses(IEnumerable<Column> column) {
            if (column == null) return Columns;

            return Columns.Concat(column.Where(p => {
                return !Columns.Any(x => {
                    // A column counts as present only when both its name and its alias match.
                    return x.Name.Equals(p.Name) && x.As.Equals(p.As);
                });
            }));
        }

        private IEnumerable<List> MergeListClauses(IEnumerable<List> list) {
            if (list == null) return Lists;

            return Lists.Concat(list.Where(p => {
                return !Lists.Any(x => {
                    // A join counts as a duplicate only when name, join type and short name all
                    // match, so the same list joined under two short names appears twice.
                    return x.Name.Equals(p.Name) && x.JoinType.Equals(p.JoinType) && x.ShortName.Equals(p.ShortName);
                });
            }));
        }

        #endregion

        /// <summary>
        /// All clause lists start empty here, so the merge helpers never see a null target list.
        /// </summary>
        public Query(string listName) {

            if (listName.IsNull()) {
                throw new ArgumentNullException("listName");
            }
            Lists = new List<List>();
            Filters = new List<Filter>();
            Sorting = new List<Sorting>();
            Columns = new List<Column>();

            var list = new List(listName);
            Lists.Add(list);
        }

        private Query(Query source, IEnumerable<Filter> filter = null, IEnumerable<Sorting> sort = null, Paging paging = null, int? limit = null, bool? distinct = null, IEnumerable<List> lists = null, IEnumerable<Column> column = null, bool? count = null, bool? isLive = null) {
            if (source == null) {
                throw new ArgumentNullException("source");
            }
            // References are copied first, so any clause list not rebuilt below stays shared with
            // the source.
            Filters = source.Filters;
            Sorting = source.Sorting;
            SqlLimit = source.SqlLimit;
            Lists = source.Lists;
            SqlDistinct = source.SqlDistinct;
            Columns = source.Columns;
            SqlPaging = source.SqlPaging;
            SqlCount = source.SqlCount;
            IsHistory = source.IsHistory;

            if (filter != null) {
                // A new list is built from the merged sequence, so source.Filters is left
                // unchanged.
                Filters = new List<Filter>(MergeWhereClauses(filter));        
            }

            if (Sorting != null) {
                // Sorting is rebuilt on each copy; when sort is null, MergeSortingClauses returns
                // the current entries unchanged.
                Sorting = new List<Sorting>(MergeSortingClauses(sort));
            }

            if (limit.HasValue) {
                SqlLimit = limit.ToInt();
            }

            if (paging != null) {
                SqlPaging = paging;
            }

            if (distinct.HasValue) {
                SqlDistinct = distinct.ToModel<bool>();
            }

            if(isLive.HasValue)
                IsHistory = isLive.ToModel<bool>();

            if(count.HasValue)
                SqlCount = count.ToModel<bool>();
            if (column != null) {
                Columns = new List<Column>(MergeColumnClauses(column));
            }

            if (Lists != null) {
                // Like Sorting, Lists is rebuilt on each copy, and a null lists argument adds no
                // joins.
                Lists = new List<List>(MergeListClauses(lists));
            }
        }

        /// <summary>
        /// Calls written as new Query(this, limit: ...) or new Query(this, paging: ...) resolve to
        /// these overloads, which need no defaulted parameters, and they forward to the main
        /// constructor.
        /// </summary>
        private Query(Query source, int limit) : this(source, filter: null, limit: limit) {

        }
        private Query(Query source, Paging paging) : this(source, filter: null, paging: paging) {

        }

        /// <summary>
        /// SqlCount is sent as Count, so the service answers the number of rows.
        /// </summary>
        public JSonObject ToJsonObject() {
            // When never set, Limit goes out as 0 and Paging as null.
            var jSonObject = new JSonObject {
                Action = ActionType.Query,
                Lists = Lists,
                Distinct = SqlDistinct,
                Filters = Filters,
                Limit = SqlLimit,
                Paging = SqlPaging,
                Sorting = Sorting,
                History = IsHistory,
                Columns = Columns,
                Count = SqlCount,
            };
            return jSonObject;
        }
    }
}
