// Stand-in for the platform's data service contract (JALNORELServiceLibrary): the three
// GetDataSourceResult calls that DataSourceService makes.
using System.Collections.Specialized;
using JALNOREL.Common.Models.ViewModels;

namespace JALNORELServiceLibrary
{
    public interface IDataSourceManagerService
    {
        /// <summary>
        /// Runs the data source stored under key in table DataSource.
        /// </summary>
        MDataSourceResult GetDataSourceResult(string key, NameValueCollection parameters);

        /// <summary>
        /// Runs a data source definition: a query (type 1) or a stored procedure (type 2).
        /// </summary>
        MDataSourceResult GetDataSourceResult(DataSourceViewModel dataSource, NameValueCollection parameters);

        /// <summary>
        /// Runs a query, create, update or delete request of the builders.
        /// </summary>
        MDataSourceResult GetDataSourceResult(JSonObject jsonObject, NameValueCollection parameters);
    }
}
