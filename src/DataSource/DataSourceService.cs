/*
 * Data source results are fetched through IDataSourceManagerService, called via ServiceHelper.Use
 * with a lambda. The data source can be named by a key, given as an SDK data source model, or
 * described by a JSonObject. The model overload first converts the SDK model into the service's
 * DataSourceViewModel using ToCoreDataSource.
 */
using System.Collections.Specialized;
using JALNOREL.Common.Models.ViewModels;
using JALNORELServiceLibrary;
using Omu.ValueInjecter;

namespace Jalnorel.Sdk.DataSource
{
    public static class DataSourceService
    {
        public static MDataSourceResult GetDataSourceResultDataTable(string key, NameValueCollection parametersCollection = null)
        {
            return ServiceHelper<IDataSourceManagerService>.Use(a => a.GetDataSourceResult(key, parametersCollection));
        }

        /// <summary>
        /// DataSourceResultDataTable
        /// </summary>
        public static MDataSourceResult GetDataSourceResultDataTable(Model.MDataSource dataSource, NameValueCollection parametersCollection = null)
        {
            // The SDK model is not sent as is: ToCoreDataSource builds a DataSourceViewModel from
            // it first, because the service call takes that view model type.
            return ServiceHelper<IDataSourceManagerService>.Use(a => a.GetDataSourceResult(dataSource.ToCoreDataSource(), parametersCollection));
        }

        /// <summary>
        /// DataSourceResultDataTable
        /// </summary>
        public static MDataSourceResult GetDataSourceResultDataTable(JSonObject jsonRootObject, NameValueCollection parametersCollection = null)
        {
            return ServiceHelper<IDataSourceManagerService>.Use(a => a.GetDataSourceResult(jsonRootObject, parametersCollection));
        }
    }

    internal static class Extensions
    {
        public static DataSourceViewModel ToCoreDataSource(this Model.MDataSource dataSource)
        {
            var result = new DataSourceViewModel();
            // ValueInjecter's InjectFrom copies each property whose name and type match from the
            // SDK model onto the new view model. Properties with no match keep their default
            // values.
            result.InjectFrom(dataSource);
            return result;
        }
    }
}
