/*
 * Runs a Query by sending its ToJsonObject form to
 * DataSource.DataSourceService.GetDataSourceResultDataTable, then shapes the answer as a typed
 * list, a single item, a DataTable or the raw result. Only the first table of a successful result
 * is read. ToList and ToDataTable return an empty collection on a failed code or an empty result
 * set, so errors are not raised to the caller, whereas ToResult hands back the result together
 * with its code.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using JALNOREL.Common;
using JALNOREL.Common.Extension;
using JALNOREL.Common.Result;
using JALNOREL.Common.Models.ViewModels;

namespace Jalnorel.Sdk
{
    public static class QueryExtension
    {
        

        public static List<T> ToList<T>(this Query query) {

            // Rows are mapped by the ToCollection extension; Count and Any call this with int and
            // read the first value.
            var data = DataSource.DataSourceService.GetDataSourceResultDataTable(query.ToJsonObject());
            if (data.ResultCode == ResultCode.Success) {
                var table = data.Results.FirstOrDefault();
                if (table != null) {
                    return table.ToCollection<T>();
                }
                return new List<T>();
            }
            return new List<T>();
        }
        public static T FirstOrDefault<T>(this Query query) {
            // Limit(1) returns a new query, so reassigning the parameter leaves the caller's own
            // query without the limit.
            query = query.Limit(1);
            return query.ToList<T>().FirstOrDefault();
        }

        /// <summary>
        /// No limit is sent, so the predicate sees every row the service returns.
        /// </summary>
        public static T FirstOrDefault<T>(this Query query, Func<T,bool> predicate) {
            return query.ToList<T>().FirstOrDefault(predicate);
        }


        public static T SingleOrDefault<T>(this Query query) {
            // Applies the same Limit(1) as FirstOrDefault before calling LINQ SingleOrDefault on
            // the fetched list.
            query = query.Limit(1);
            return query.ToList<T>().SingleOrDefault();
        }

        public static T SingleOrDefault<T>(this Query query, Func<T, bool> predicate) {
            // No limit is sent here, so LINQ SingleOrDefault throws InvalidOperationException when
            // more than one fetched row matches the predicate.
            return query.ToList<T>().SingleOrDefault(predicate);
        }

        public static DataTable ToDataTable(this Query query)
        {

            var data = DataSource.DataSourceService.GetDataSourceResultDataTable(query.ToJsonObject());
            if (data.ResultCode == ResultCode.Success)
            {
                var table = data.Results.FirstOrDefault();
                if (table != null)
                {
                    return table;
                }
                return new DataTable();
            }
            return new DataTable();
        }

        public static MDataSourceResult ToResult(this Query query)
        {
            // Returns the service result as is, so callers see its ResultCode and all of its
            // tables.
            return DataSource.DataSourceService.GetDataSourceResultDataTable(query.ToJsonObject());
        }
    }
}
