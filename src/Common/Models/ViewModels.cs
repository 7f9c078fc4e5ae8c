using System.Collections.Generic;
using System.Data;
using System.Web;
using JALNOREL.Common.Models.DbModels;
using JALNOREL.Common.Result;

namespace JALNOREL.Common.Models.ViewModels
{
    /// <summary>
    /// The request the builders send to the data service: what to do, on which lists, with which
    /// columns, filters, sorting and paging.
    /// </summary>
    public class JSonObject
    {
        public ActionType Action { get; set; }
        public List<List> Lists { get; set; }
        public List<Column> Columns { get; set; }
        public List<Filter> Filters { get; set; }
        public List<Sorting> Sorting { get; set; }
        public Paging Paging { get; set; }
        public int Limit { get; set; }
        public bool Distinct { get; set; }

        /// <summary>
        /// Reads the list's history table instead of the list.
        /// </summary>
        public bool History { get; set; }

        /// <summary>
        /// Asks for the number of rows of the query instead of the rows.
        /// </summary>
        public bool Count { get; set; }

        /// <summary>
        /// Id of the user who creates or updates the rows.
        /// </summary>
        public string User { get; set; }

        /// <summary>
        /// Posted files; each is saved and its name written into the column named by its key.
        /// </summary>
        public HttpFileCollectionBase Files { get; set; }
    }

    public enum ActionType
    {
        Query,
        Create,
        Update,
        Delete
    }

    public enum JoinType
    {
        InnerJoin
    }

    /// <summary>
    /// A list (table); the first list of a request is the one read or written, the others are
    /// joined to it.
    /// </summary>
    public class List
    {
        /// <summary>
        /// ShortName is left empty rather than null, as the merge rules compare it with Equals.
        /// </summary>
        public List(string name) : this(name, JoinType.InnerJoin, null, null)
        {
        }

        public List(string name, JoinType joinType, string on, string shortName)
        {
            Name = name;
            JoinType = joinType;
            On = on;
            ShortName = shortName ?? string.Empty;
        }

        public string Name { get; set; }
        public JoinType JoinType { get; set; }
        public string On { get; set; }
        public string ShortName { get; set; }
    }

    public class Column
    {
        public Column()
        {
        }

        /// <summary>
        /// As is left empty rather than null, as the merge rules compare it with Equals.
        /// </summary>
        public Column(string name) : this(name, string.Empty)
        {
        }

        public Column(string name, string alias)
        {
            Name = name;
            As = alias;
        }

        public string Name { get; set; }
        public string As { get; set; }
        public object Value { get; set; }
    }

    public class Filter
    {
        public string Column { get; set; }

        /// <summary>
        /// The comparison: =, &lt;&gt;, &gt;=, &lt;= or LIKE.
        /// </summary>
        public string Criteria { get; set; }
        public object Value { get; set; }
    }

    public enum SortDirection
    {
        Asc,
        Desc
    }

    public class Sorting
    {
        public string Column { get; set; }
        public SortDirection Direction { get; set; }
    }

    /// <summary>
    /// PageItem rows a page; pages are counted from 1.
    /// </summary>
    public class Paging
    {
        public Paging(int pageItem, string pageIndex)
        {
            PageItem = pageItem;
            PageIndex = pageIndex;
        }

        public int PageItem { get; set; }
        public string PageIndex { get; set; }
    }

    /// <summary>
    /// The service's answer: its result code and every result set as a table.
    /// </summary>
    public class MDataSourceResult
    {
        public MDataSourceResult()
        {
            Results = new List<DataTable>();
        }

        public ResultCode ResultCode { get; set; }
        public List<DataTable> Results { get; set; }
    }

    /// <summary>
    /// A data source definition as the service reads it. DataSourceType 1 is a query, 2 a stored
    /// procedure.
    /// </summary>
    public class DataSourceViewModel
    {
        public string Key { get; set; }
        public short DataSourceType { get; set; }
        public string Query { get; set; }
        public string StoredProcedureName { get; set; }
    }

    /// <summary>
    /// The signed-in account, kept in Session["Account"].
    /// </summary>
    public class AccountViewModel
    {
        public User User { get; set; }
    }
}
