/*
 * Converts a data source result into a typed list by mapping only its first result table to T; any
 * later tables are ignored.
 */
using System.Collections.Generic;
using System.Linq;
using JALNOREL.Common.Extension;
using JALNOREL.Common.Models.ViewModels;

namespace Jalnorel.Sdk.DataSource
{
    public static class MDataSourceExtension
    {
        ///  <summary>
        ///  Kullanımı kaldırılmıştır. Lütfen UnigateObject classını kullanınız
        ///  </summary>
        [System.Obsolete("Kullanımı kaldırılmıştır. Lütfen UnigateObject classını kullanınız")]
        public static List<T> ToList<T>(this MDataSourceResult result) where T : new()
        {
            var firstTable = result.Results.FirstOrDefault();
            // With no result tables, an empty list is returned instead of null, so callers can
            // enumerate it directly.
            return firstTable != null ? firstTable.ToCollection<T>() : new List<T>();
        }
    }
}
