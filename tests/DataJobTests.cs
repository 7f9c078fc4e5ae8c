/*
 * Runs the SDK's query, insert, update, delete and data source calls against a database that the
 * constructor resets before each test, since xUnit makes a new instance per test. The asserts
 * imply four seeded items: Alpha 10, Beta 20, Gamma 30 and Delta 40, where Gamma and Delta have
 * CategoryId 2. Results are checked both through the SDK's typed readers and through direct SQL
 * via Database.Scalar.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using JALNOREL.Common.Extension;
using JALNOREL.Common.Models.DbModels;
using JALNOREL.Common.Models.ViewModels;
using JALNOREL.Common.Result;
using Jalnorel.Sdk.DataSource;
using Jalnorel.Sdk.DataSource.Model;
using Xunit;

namespace Jalnorel.Sdk.Tests
{
    /// <summary>
    /// Each job called as a plugin calls it, through the data service stand-in to PostgreSQL.
    /// </summary>
    public class DataJobTests
    {
        /// <summary>
        /// The property names match the aliases given in the first test's Column calls.
        /// </summary>
        public class ItemView
        {
            public string Title { get; set; }
            public string CategoryName { get; set; }
            public int Price { get; set; }
        }

        /// <summary>
        /// One id is shared by every test in the run, and the tests compare the stamped user
        /// columns against it.
        /// </summary>
        private static readonly Guid UserId = Guid.NewGuid();

        public DataJobTests()
        {
            Database.Reset();
        }

        [Fact]
        public void QueryFiltersSortsPagesAndJoins()
        {
            // The filter Price >= 20 with a descending sort leaves Delta 40, Gamma 30 and Beta 20.
            var query = TalnovioObject.Query("TestItem")
                .Join("TestCategory", JoinType.InnerJoin, "c.Id = TestItem.CategoryId", "c")
                .Column("TestItem.Title", "Title").Column("c.Name", "CategoryName").Column("TestItem.Price", "Price")
                .WhereGreaterOrEqual("TestItem.Price", 20)
                .SortDesc("TestItem.Price");

            // With two rows per page, page 2 starts at offset (2 - 1) * 2 = 2, which is the third
            // row, Beta, the only row on that page.
            var secondPage = query.Paging(2, 2).ToList<ItemView>().Single();
            Assert.Equal(new object[] { "Beta", "Kitap", 20 }, new object[] { secondPage.Title, secondPage.CategoryName, secondPage.Price });
            Assert.Equal("Delta", query.FirstOrDefault<ItemView>().Title);
            Assert.Equal("Beta", query.FirstOrDefault<ItemView>(i => i.Price == 20).Title);
            Assert.Equal("Gamma", query.SingleOrDefault<ItemView>(i => i.Price == 30).Title);
            // Where, like Paging above, must leave query as it was, because the table below still
            // holds all three rows.
            Assert.Equal("Müzik", query.Where("TestItem.Title", "Gamma").SingleOrDefault<ItemView>().CategoryName);

            var table = query.ToDataTable();
            Assert.Equal(new[] { "Delta", "Gamma", "Beta" }, table.Rows.Cast<System.Data.DataRow>().Select(r => (string)r["Title"]));
            var result = query.ToResult();
            Assert.Equal(ResultCode.Success, result.ResultCode);
            Assert.Equal(3, result.Results.Single().Rows.Count);
        }

        [Fact]
        public void CountAndAnyAnswerTheNumberOfRows()
        {
            // Gamma and Delta are the two rows in category 2; "%mm%" matches only Gamma.
            Assert.Equal(2, TalnovioObject.Query("TestItem").Where("CategoryId", 2).Count());
            Assert.True(TalnovioObject.Query("TestItem").WhereLike("Title", "%mm%").Any());
            Assert.False(TalnovioObject.Query("TestItem").WhereLike("Title", "%zz%").Any());
        }

        [Fact]
        public void UpdateWithWhereAndUserKeepsHistory()
        {
            var result = TalnovioObject.Update("TestItem").Column("Price", 99).Where("Title", "Beta").User(new User { Id = UserId }).Execute();

            Assert.Equal(99, result.Results.Single().Rows.Cast<System.Data.DataRow>().Single()["Price"]);
            Assert.Equal(UserId, Database.Scalar("SELECT UpdatedBy FROM TestItem WHERE Title = 'Beta'"));
            // 10 + 30 + 40 = 80 shows that the other rows are untouched. PostgreSQL gives SUM over
            // integers as bigint, hence 80L.
            Assert.Equal(80L, Database.Scalar("SELECT SUM(Price) FROM TestItem WHERE Title <> 'Beta'"));
            var history = TalnovioObject.Query("TestItem").History().ToList<Item>().Single();
            // The history row keeps Beta's values from before the update, with price 20, not 99.
            Assert.Equal(new object[] { "Beta", 20 }, new object[] { history.Title, history.Price });
            // Price >= 40 AND Price <> 40 matches only Beta, now at 99.
            var update = TalnovioObject.Update("TestItem").Column("Slug", "x").WhereGreaterOrEqual("Price", 40).WhereNotEqualTo("Price", 40);
            Assert.Equal("Beta", update.Execute().Results.Single().Rows.Cast<System.Data.DataRow>().Single()["Title"]);
        }

        [Fact]
        public void InsertWritesColumnsUserAndPostedFile()
        {
            var result = TalnovioObject.Insert("TestItem").Column("Title", "Epsilon").Column("Price", 50).User(UserId.ToString())
                .Files(new PostedFiles("Photo", "photo.png", new byte[] { 1, 2, 3 })).Execute();

            var row = result.Results.Single().ToCollection<Item>().Single();
            Assert.Equal(new object[] { "Epsilon", 50, UserId }, new object[] { row.Title, row.Price, row.CreatedBy });
            // The saved file gets a fresh random name but keeps the posted file's extension.
            Assert.EndsWith(".png", row.Photo);
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(JALNORELServiceLibrary.DataSourceManagerService.UploadFolder, row.Photo)));
            // Four seeded rows plus the one inserted here make 5.
            Assert.Equal(5L, Database.Scalar("SELECT COUNT(*) FROM TestItem"));
        }

        [Fact]
        public void InsertOfTypedListItemSendsItsProperties()
        {
            var result = TalnovioObject.Insert("TestItem", new Item { Id = 1, Title = "Zeta", CategoryId = 2, Price = 60 }).Execute();

            var row = result.Results.Single().ToCollection<Item>().Single();
            // The Id of 1 sent with the item is not used; the database assigns 5, the next id
            // after the four seeded rows.
            Assert.Equal(new object[] { 5, "Zeta", 2, 60, "" }, new object[] { row.Id, row.Title, row.CategoryId, row.Price, row.Slug });
            Assert.Equal(row.CreateDate, row.UpdateDate);
        }

        [Fact]
        public void DeleteWithWhereRemovesRowsIntoHistory()
        {
            var result = TalnovioObject.Delete("TestItem").Where("CategoryId", 2).Execute();

            // The two deleted rows come back, Gamma and Delta, and both are copied into
            // TestItemHistory.
            Assert.Equal(2, result.Results.Single().Rows.Count);
            Assert.Equal(new[] { "Alpha", "Beta" }, TalnovioObject.Query("TestItem").Sort("Title").ToList<Item>().Select(i => i.Title));
            Assert.Equal(2L, Database.Scalar("SELECT COUNT(*) FROM TestItemHistory"));
            var delete = TalnovioObject.Delete("TestItem").WhereGreaterOrEqual("Price", 10).WhereNotEqualTo("Price", 10);
            // Only Alpha 10 and Beta 20 remain, so Price > 10 matches Beta alone.
            Assert.Equal("Beta", delete.Execute().Results.Single().Rows.Cast<System.Data.DataRow>().Single()["Title"]);
        }

        [Fact]
        public void ExecRunsAJsonObject()
        {
            var result = TalnovioObject.Exec(new JSonObject
            {
                Action = ActionType.Query,
                Lists = new System.Collections.Generic.List<List> { new List("TestItem") },
                Filters = new System.Collections.Generic.List<Filter> { new Filter { Column = "Price", Criteria = "<=", Value = 20 } }
            });

            // Price <= 20 matches Alpha and Beta.
            Assert.Equal(2, result.Results.Single().Rows.Count);
        }

        [Fact]
        public void DataSourcesRunByKeyQueryAndStoredProcedure()
        {
            // The parameter values are strings, such as "2". They are sent untyped, and PostgreSQL
            // converts them to the type of the column they are compared with.
            Database.Run("INSERT INTO DataSource (Key, DataSourceType, Query) VALUES ('test-by-category', 1, 'SELECT Title FROM TestItem WHERE CategoryId = @categoryId ORDER BY Title')");
            var byCategory = new NameValueCollection { { "categoryId", "2" } };
            var byPrice = new NameValueCollection { { "minPrice", "30" } };

            var byKey = DataSourceService.GetDataSourceResultDataTable("test-by-category", byCategory);
            var query = DataSourceService.GetDataSourceResultDataTable(new MDataSource { DataSourceType = 1, Query = "SELECT Title FROM TestItem WHERE CategoryId = @categoryId ORDER BY Title" }, byCategory);
            var procedure = DataSourceService.GetDataSourceResultDataTable(new MDataSource { DataSourceType = 2, StoredProcedureName = "test_item_titles" }, byPrice);

            foreach (var result in new[] { byKey, query, procedure })
            {
                // Category 2 and a minimum price of 30 both select Gamma and Delta, so all three
                // calls must give the same two titles.
                Assert.Equal(new[] { "Delta", "Gamma" }, result.Results.Single().ToCollection<string>());
            }
        }

        [Fact]
        public void DataSourceResultToListTypesTheFirstTable()
        {
            var result = DataSourceService.GetDataSourceResultDataTable(new MDataSource { DataSourceType = 1, Query = "SELECT Title, Price FROM TestItem ORDER BY Price" });

#pragma warning disable 618
            var items = result.ToList<Item>();
#pragma warning restore 618
            // The query selects only Title and Price, and sorting by Price gives the prices in
            // seeded order.
            Assert.Equal(new[] { 10, 20, 30, 40 }, items.Select(i => i.Price));
        }
    }
}
