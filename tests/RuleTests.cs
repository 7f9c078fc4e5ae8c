/*
 * Fixes how the TalnovioObject query, insert, update and delete builders merge, keep or drop
 * clauses, judged by the object that ToJsonObject returns. It also checks that each builder call
 * returns a new builder and leaves the one it was called on as created, and that a null list name
 * fails at once. A request to a list that does not exist must give empty results instead of an
 * exception. ToCollection is tested on a DataTable built by hand, with differing name case, an
 * extra column and a row of nulls.
 */
using System;
using System.Data;
using System.Linq;
using JALNOREL.Common.Extension;
using JALNOREL.Common.Models.ViewModels;
using JALNOREL.Common.Result;
using Xunit;

namespace Jalnorel.Sdk.Tests
{
    /// <summary>
    /// The rules that the jobs rest on: the builders' merges, missing list names, failed requests
    /// and ToCollection.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void BuildersMergeRepeatedClausesOnce()
        {
            // The repeated Where("Price", 10) and SortAsc("Title") are dropped, while =20 and <>20
            // on the same column are both kept. The plain Title is kept once, but Title aliased as
            // Name is kept beside it.
            var query = TalnovioObject.Query("TestItem").Where("Price", null).Where("Price", 10).Where("Price", 10).Where("Price", 20).WhereNotEqualTo("Price", 20)
                .Column("Title").Column("Price").Column("Title").Column("Title", "Name")
                .Join("TestCategory", "c.Id = TestItem.CategoryId").Join("TestTag", JoinType.InnerJoin, "t.Id = TestItem.Id", "t")
                .SortAsc("Title").SortAsc("Title").ToJsonObject();
            // Traced: the null value gives "=" plus nothing, then "=10", "=20" and "<>20", with
            // the second =10 gone.
            Assert.Equal(new[] { "=", "=10", "=20", "<>20" }, query.Filters.Select(f => f.Criteria + f.Value));
            Assert.Equal(new[] { "Title", "Price", "Title" }, query.Columns.Select(c => c.Name));
            Assert.Equal(new[] { "TestItem", "TestCategory", "TestTag" }, query.Lists.Select(l => l.Name));
            Assert.Single(query.Sorting);

            var update = TalnovioObject.Update("TestItem").Column("Price", 1).Column("Price", 2).Where("Id", 1).WhereNotEqualTo("Id", 1).ToJsonObject();
            // On update, the second value for Price is dropped and the first, 1, is kept, read
            // back as the string "1". Insert below keeps the number 1.
            Assert.Equal("1", update.Columns.Single().Value);
            // Update keeps = and <> on the same column and value side by side, while delete drops
            // the repeated Where.
            Assert.Equal(new[] { "=", "<>" }, update.Filters.Select(f => f.Criteria));
            Assert.Single(TalnovioObject.Delete("TestItem").Where("Id", 1).Where("Id", 1).ToJsonObject().Filters);
            Assert.Equal(1, TalnovioObject.Insert("TestItem").Column("Price", 1).Column("Price", 2).ToJsonObject().Columns.Single().Value);
        }

        [Fact]
        public void ChainingLeavesTheBuilderUnchanged()
        {
            var query = TalnovioObject.Query("TestItem");
            // The chain's result is thrown away, so query must still hold only its own list and no
            // clauses, paging or flags.
            query.Where("Id", 1).Column("Title").Join("TestCategory", "on").SortDesc("Id").Paging(5, 1).Distinct().History();
            var sent = query.ToJsonObject();
            Assert.Empty(sent.Filters.Concat<object>(sent.Columns).Concat(sent.Sorting));
            Assert.Single(sent.Lists);
            Assert.Null(sent.Paging);
            Assert.False(sent.Distinct || sent.History || sent.Count);

            var insert = TalnovioObject.Insert("TestItem");
            insert.Column("Title", "x").User(Guid.NewGuid().ToString());
            Assert.Empty(insert.ToJsonObject().Columns);
            // Column and User calls on insert also go to new builders, so the original sends no
            // columns and a null user.
            Assert.Null(insert.ToJsonObject().User);
            var update = TalnovioObject.Update("TestItem");
            update.Column("Title", "x").Where("Id", 1).User("u");
            Assert.Empty(update.ToJsonObject().Columns.Concat<object>(update.ToJsonObject().Filters));
            var delete = TalnovioObject.Delete("TestItem");
            delete.Where("Id", 1);
            Assert.Empty(delete.ToJsonObject().Filters);
        }

        [Fact]
        public void InsertDropsAUserThatIsNotAGuid()
        {
            var user = Guid.NewGuid().ToString();
            // On insert, a later non-Guid user leaves the Guid in place, while update takes the
            // plain name admin.
            Assert.Equal(user, TalnovioObject.Insert("TestItem").User(user).User("admin").ToJsonObject().User);
            Assert.Equal("admin", TalnovioObject.Update("TestItem").User("admin").ToJsonObject().User);
        }

        [Fact]
        public void MissingListNameThrows()
        {
            // Each builder rejects a null list name when it is created, before any clause can be
            // added.
            Assert.Throws<ArgumentNullException>(() => TalnovioObject.Query(null));
            Assert.Throws<ArgumentNullException>(() => TalnovioObject.Insert(null));
            Assert.Throws<ArgumentNullException>(() => TalnovioObject.Update(null));
            Assert.Throws<ArgumentNullException>(() => TalnovioObject.Delete(null));
        }

        [Fact]
        public void FailedRequestGivesEmptyResults()
        {
            // A query on NoSuchList fails. Each reader then gives an empty list, null, an empty
            // table or 0, and ToResult reports ResultCode.Error with no results.
            var query = TalnovioObject.Query("NoSuchList");
            Assert.Empty(query.ToList<Item>());
            Assert.Null(query.FirstOrDefault<Item>());
            Assert.Equal(0, query.ToDataTable().Rows.Count);
            Assert.Equal(0, query.Count());
            var result = query.ToResult();
            Assert.Equal(ResultCode.Error, result.ResultCode);
            Assert.Empty(result.Results);
        }

        [Fact]
        public void ToCollectionFillsScalarsAndClasses()
        {
            var table = new DataTable();
            // The column names differ in case from the Item members read below, and Unknown
            // matches none of them, so the match on a class ignores case and skips extra columns.
            table.Columns.Add("price", typeof(long));
            table.Columns.Add("TITLE", typeof(string));
            table.Columns.Add("createdby", typeof(Guid));
            table.Columns.Add("Unknown", typeof(string));
            var user = Guid.NewGuid();
            table.Rows.Add(7L, "Alpha", user, "x");
            table.Rows.Add(DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value);

            // For a scalar type, only the first column is converted, so the long 7 becomes the int
            // 7. A DBNull gives 0 for int and null for int?.
            Assert.Equal(new[] { 7, 0 }, table.ToCollection<int>());
            Assert.Equal(new int?[] { 7, null }, table.ToCollection<int?>());
            var items = table.ToCollection<Item>();
            Assert.Equal(new object[] { 7, "Alpha", user }, new object[] { items[0].Price, items[0].Title, items[0].CreatedBy });
            // A row of nulls leaves each member at its default: 0, null and Guid.Empty.
            Assert.Equal(new object[] { 0, null, Guid.Empty }, new object[] { items[1].Price, items[1].Title, items[1].CreatedBy });
        }
    }
}
