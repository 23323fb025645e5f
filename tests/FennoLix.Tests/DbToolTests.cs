/*
 * Tests DbTool's table helpers against an SQLite table, try_note, that the constructor drops and
 * recreates before every test so no rows carry over. Note and Amount are row models whose
 * lower-case property names match the column names; LibraryTests reuses them for list conversion.
 * The tests insert one model, a list or a DataTable, then update, read through the select
 * overloads (all rows, a where clause, paged) and delete. They also check how empty text, null
 * numbers and decimals come back.
 */
using FennoLix.Db;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Xunit;

public class DbToolTests
{
    public class Note
    {
        public string id { get; set; }
        public string name { get; set; }
        public string memo { get; set; }
    }

    public class Amount
    {
        public string id { get; set; }
        public long? count { get; set; }
        public decimal price { get; set; }
    }

    public DbToolTests()
    {
        TestEnv.Init();
        SQLiteHelper.ExecuteNonQuery("DROP TABLE IF EXISTS try_note; CREATE TABLE try_note (id TEXT, name TEXT, memo TEXT);", CommandType.Text);
    }

    [Fact]
    public void InsertUpdateSelectDeleteRoundTrip()
    {
        Assert.True(DbTool.Insert("try_note", new Note { id = "1", name = "one", memo = "m1" }));
        Assert.True(DbTool.Insert("try_note", new List<Note> { new Note { id = "2", name = "two", memo = "m2" }, new Note { id = "3", name = "three" } }));
        List<Note> all = DbTool.Select<Note>("try_note");
        Assert.Equal(new[] { "one", "two", "three" }, all.Select(n => n.name));
        // A field not set on insert reads back as an empty string, not null.
        Assert.Equal("", all[2].memo);

        // One model sets every non-null field; a list leaves empty fields as they were.
        Assert.True(DbTool.Update("try_note", new Note { id = "1", name = "uno", memo = null }));
        // Row 2's empty memo is skipped, so it stays m2, while row 3's m3 is written and found by
        // the memo query below.
        Assert.True(DbTool.Update("try_note", new List<Note> { new Note { id = "2", name = "dos", memo = "" }, new Note { id = "3", name = "tres", memo = "m3" } }));
        Assert.Equal("m1", DbTool.SelectModel<Note>("try_note", "id='1'").memo);
        Note two = DbTool.SelectModel<Note>("try_note", "id='2'");
        Assert.Equal("dos", two.name);
        Assert.Equal("m2", two.memo);
        Assert.Equal("tres", DbTool.Select<Note>("try_note", "memo='m3'").Single().name);
        DataTable table = DbTool.Select("try_note", "id<>'1'");
        Assert.Equal(2, table.Rows.Count);
        // The DataTable form of Select puts a sort column first, ahead of the table's own columns.
        Assert.Equal("sort", table.Columns[0].ColumnName);
        // When no row matches, SelectModel returns null, not an empty model.
        Assert.Null(DbTool.SelectModel<Note>("try_note", "id='9'"));

        Assert.True(DbTool.Del("try_note", "1"));
        // Del takes an id and returns false when nothing was removed.
        Assert.False(DbTool.Del("try_note", "1"));
        Assert.True(DbTool.DelBatch("try_note", "id IN ('2','3')"));
        Assert.Empty(DbTool.Select("try_note").Rows);
    }

    [Fact]
    public void InsertsTableRowsAndPagesThem()
    {
        DataTable rows = new DataTable();
        rows.Columns.Add("id");
        rows.Columns.Add("name");
        for (int i = 1; i <= 5; i++)
        {
            rows.Rows.Add(i.ToString(), "n" + i);
        }
        Assert.True(DbTool.Insert("try_note", rows));
        // An empty list still counts as success.
        Assert.True(DbTool.Insert("try_note", new List<Note>()));

        int total;
        // Rows 1 to 4 match id<>'5'. Ordered by id DESC they are 4, 3, 2, 1, so the second page of
        // two rows is n2, n1, while total counts all 4 matches.
        DataTable page = DbTool.Select("try_note", "id,name", "id<>'5'", "id DESC", 2, 2, out total);
        Assert.Equal(4, total);
        Assert.Equal(new[] { "n2", "n1" }, page.Rows.Cast<DataRow>().Select(r => (string)r["name"]));
        // Empty where and order strings mean no filter, and a page of 10 holds all 5 rows.
        page = DbTool.Select("try_note", "name", "", "", 10, 1, out total);
        Assert.Equal(5, total);
        Assert.Equal(5, page.Rows.Count);
    }

    [Fact]
    public void TypedColumnsKeepNullsAndFractions()
    {
        SQLiteHelper.ExecuteNonQuery("DROP TABLE IF EXISTS try_amount; CREATE TABLE try_amount (id TEXT, count INTEGER, price DECIMAL);", CommandType.Text);
        DataTable rows = new DataTable();
        rows.Columns.Add("id");
        rows.Columns.Add("price");
        // Only id and price are given, so count is left NULL in the table.
        rows.Rows.Add("1", "2.5");
        Assert.True(DbTool.Insert("try_amount", rows));

        Amount all = DbTool.Select<Amount>("try_amount").Single();
        // The nullable count comes back null rather than 0, and the DECIMAL column keeps its
        // fraction.
        Assert.Null(all.count);
        Assert.Equal(2.5m, all.price);
        // The where-clause overload and SelectModel must map the columns the same way.
        Assert.Equal(2.5m, DbTool.Select<Amount>("try_amount", "id='1'").Single().price);
        Assert.Null(DbTool.SelectModel<Amount>("try_amount", "id='1'").count);
    }
}
