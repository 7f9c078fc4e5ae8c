/*
 * Runs a modification by converting it to a JSON object and passing that to the data source
 * service, returning the service's result.
 */
using JALNOREL.Common.Models.ViewModels;
using Jalnorel.Sdk.DataSource;

namespace Jalnorel.Sdk
{
    public static class InsertExtension
    {
        public static MDataSourceResult Execute(this IModification modification)
        {
            JSonObject obj = modification.ToJsonObject();
            return DataSourceService.GetDataSourceResultDataTable(obj);
        }
    }
}
