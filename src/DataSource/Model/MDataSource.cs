using System;
using System.Collections.Generic;

namespace Jalnorel.Sdk.DataSource.Model
{
    /// <summary>
    /// Describes one configured data source: either a query or a stored procedure, with its
    /// parameters and cache duration.
    /// </summary>
    public sealed class MDataSource
    {
        public MDataSource()
        {
            // Starts with an empty set so parameters can be added at once; as a HashSet, adding
            // the same parameter instance twice keeps a single entry.
            DataSourceParameters = new HashSet<MDataSourceParameter>();
        }

        /// <summary>
        /// Identity
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Datasource başlığı
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Datasource tekil anahtarı
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// Datasource türü
        /// </summary>
        public short DataSourceType { get; set; }

        /// <summary>
        /// Cache süresi
        /// </summary>
        public int CacheDuraction { get; set; }

        /// <summary>
        /// Mprompt dataSourceType = 1 olduğunda, SQLquery alanına Mprompt SQL'i, SP = 2 olduğunda MDataSourceParameter  yazılmalı
        /// </summary>
        public string Query { get; set; }

        /// <summary>
        /// Strored Procedure ise stored procedure adı yazılmalıdır
        /// </summary>
        public string StoredProcedureName { get; set; }

        /// <summary>
        /// Oluşturan kişi
        /// </summary>
        public int CreatedBy { get; set; }

        /// <summary>
        /// Oluşturma tarihi
        /// </summary>
        public DateTime CreateDate { get; set; }

        /// <summary>
        /// Düzenleyen kişi
        /// </summary>
        public int? UpdatedBy { get; set; }

        /// <summary>
        /// Düzenleme tarihi
        /// </summary>
        public DateTime? UpdateDate { get; set; }

        /// <summary>
        /// Datasource parametreleri
        /// </summary>
        public ICollection<MDataSourceParameter> DataSourceParameters { get; set; }
    }
}
