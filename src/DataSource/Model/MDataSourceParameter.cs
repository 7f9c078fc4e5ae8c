namespace Jalnorel.Sdk.DataSource.Model
{
    /// <summary>
    /// MDataSource modelden DataSourceParameters parametresi ile multiselect listview e düşüyor
    /// </summary>
    public class MDataSourceParameter
    {
        /// <summary>
        /// A parameterless constructor lets the type be created by code that requires new(), such
        /// as the ToCollection&lt;T&gt; conversion.
        /// </summary>
        public MDataSourceParameter()
        {
        }

        /// <summary>
        /// Identity
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Datasource Id
        /// </summary>
        public int DataSourceId { get; set; }

        /// <summary>
        /// Parametre adı
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// True ise output parametresi gerekiyordur
        /// </summary>
        public bool IsOut { get; set; }

        /// <summary>
        /// Veri türü
        /// </summary>
        public int DataType { get; set; }

        /// <summary>
        /// LookupListId
        /// </summary>
        public int? LookupListId { get; set; }

        /// <summary>
        /// DefaultValue
        /// </summary>
        public string DefaultValue { get; set; }

        /// <summary>
        /// MDataSource --> Bire bir ilişki
        /// </summary>
        public MDataSource DataSource { get; set; }
    }
}
