/*
 * Static entry points that check a list name and create Query, Insert, Update or Delete builders
 * for it. Exec sends an already built JSonObject straight to the data source service. The generic
 * Insert fills an Insert from an object's public properties by reflection.
 */
using System;
using System.Data;
using System.Reflection;
using System.Web;
using JALNOREL.Common.Extension;
using JALNOREL.Common.Models.ViewModels;

namespace Jalnorel.Sdk
{
    public class TalnovioObject
    {
        /// <summary>
        /// Throws before building when IsNull reports the name as null; the Query constructor
        /// repeats the same check.
        /// </summary>
        public static Query Query(string listName) {

            if (listName.IsNull()) {
                throw new ArgumentNullException("listName", "DataSource Query oluşturuabilmek için bir liste adı girmelisiniz.");
            }
            return new Query(listName);
        }


        public static Insert Insert(string listName) {

            if (listName.IsNull()) {
                throw new ArgumentNullException("listName","DataSource insert oluşturuabilmek için bir liste adı girmelisiniz.");
            }
            return new Insert(listName);
        }

        public static Insert Insert<T>(string listName, T t) where T : UnigateBaseList {
            // Both timestamps share one local DateTime.Now reading, and they are set before the
            // reflection loop so they are copied into the insert columns.
            var now = DateTime.Now;
            t.UpdateDate = now;
            t.CreateDate = now;
            var insert = Insert(listName);
            // Every public property except Guid-typed ones becomes a column; the type test is
            // exact, so Guid? properties are still included. Each Column call's returned builder
            // is kept for the next step.
            foreach (PropertyInfo info in t.GetType().GetProperties()) {
                if (info.PropertyType != typeof (Guid)) {
                    insert = insert.Column(info.Name, info.GetValue(t));
                }
                
            }
            return insert;
        }

        public static Update Update(string listName) {

            if (listName.IsNull()) {
                throw new ArgumentNullException("listName", "DataSource update oluşturuabilmek için bir liste adı girmelisiniz.");
            }
            return new Update(listName);
        }

        public static Delete Delete(string listName) {

            if (listName.IsNull()) {
                throw new ArgumentNullException("listName", "DataSource update oluşturuabilmek için bir liste adı girmelisiniz.");
            }
            return new Delete(listName);
        }

        public static MDataSourceResult Exec(JSonObject jSonObject) {
            return DataSource.DataSourceService.GetDataSourceResultDataTable(jSonObject);
        }
    }
}
