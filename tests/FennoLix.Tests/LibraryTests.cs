/*
 * Each test works inside TestEnv.BaseDir and checks return values and files directly. JsonData and
 * DataConvert turn JSON text and lists into tables and back. ConfigData reads a config.xml in the
 * base folder ahead of the app settings. DirTool's folder helpers return false on failure, and Log
 * writes into dated folders. The config and folder tests remove what they create, so later tests
 * see the default settings again.
 */
using FennoLix.Data;
using FennoLix.ErrLog;
using FennoLix.FileIo;
using FennoLix.http;
using FennoLix.Interface;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>
/// The library's plain parts: JSON and list conversion, settings, folders and logs.
/// </summary>
public class LibraryTests
{
    public LibraryTests()
    {
        TestEnv.Init();
    }

    [Fact]
    public void JsonTextBecomesTables()
    {
        // Top-level fields go to resTable, and the data object goes to dataTable.
        DataSet one = JsonData.ToDataSet("{\"success\":true,\"msg\":\"\",\"data\":{\"id\":7,\"name\":\"a\"}}");
        Assert.Equal("True", one.Tables["resTable"].Rows[0]["success"].ToString());
        Assert.Equal(7, one.Tables["dataTable"].Rows.Cast<DataRow>().Single()["id"]);
        // An empty object produces no tables at all.
        Assert.Empty(JsonData.ToDataSet("{}").Tables);
        // A JSON null becomes DBNull.
        Assert.Equal(DBNull.Value, JsonData.ToDataSet("{\"success\":true,\"msg\":null}").Tables["resTable"].Rows[0]["msg"]);
        DataTable mixed = JsonData.ToDataSet("{\"data\":[{\"v\":2,\"n\":null},{\"v\":2.5,\"n\":\"x\"}]}").Tables["dataTable"];
        // A column that holds both 2 and 2.5 keeps 2 as an int and 2.5 as a decimal, so each value
        // keeps its own type.
        Assert.Equal(new object[] { 2, 2.5m }, mixed.Rows.Cast<DataRow>().Select(r => r["v"]));
        Assert.Equal(new object[] { DBNull.Value, "x" }, mixed.Rows.Cast<DataRow>().Select(r => r["n"]));

        // ToDataTabel takes the union of keys in order of first appearance and stores values as
        // text: 2 reads back as "2", and the missing b is DBNull.
        DataTable rows = JsonData.ToDataTabel("[{\"a\":1},{\"b\":\"x\",\"a\":2}]");
        Assert.Equal(new[] { "a", "b" }, rows.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
        Assert.Equal(DBNull.Value, rows.Rows[0]["b"]);
        Assert.Equal("2", rows.Rows[1]["a"]);
    }

    [Fact]
    public void ListToTableAndBack()
    {
        List<DbToolTests.Note> items = new List<DbToolTests.Note> { new DbToolTests.Note { id = "1", name = "a" }, new DbToolTests.Note { id = "2" } };
        // ToDataTable names the table tableFromList and writes a null property as DBNull.
        DataTable table = items.ToDataTable();
        Assert.Equal("tableFromList", table.TableName);
        Assert.Equal(DBNull.Value, table.Rows[1]["name"]);
        List<DbToolTests.Note> back = DataConvert.TableToList<DbToolTests.Note>(table);
        // Going back the other way, a DBNull text column becomes an empty string.
        Assert.Equal(new[] { "a", "" }, back.Select(i => i.name));

        DataTable typed = new List<DbToolTests.Amount> { new DbToolTests.Amount { id = "1", price = 2.5m } }.ToDataTable();
        // The nullable long stays null in both directions, and the decimal keeps 2.5.
        Assert.Equal(DBNull.Value, typed.Rows[0]["count"]);
        DbToolTests.Amount amount = DataConvert.TableToList<DbToolTests.Amount>(typed).Single();
        Assert.Null(amount.count);
        Assert.Equal(2.5m, amount.price);
    }

    [Fact]
    public void SettingsComeFromConfigXmlElseAppSettings()
    {
        // Without config.xml the values come from the app settings; an unknown key and an unset
        // title give null.
        Assert.Equal("http://127.0.0.1:18080", ConfigData.getServiceUrl());
        Assert.Equal("1.0.0", ConfigData.getVersion());
        Assert.Null(ConfigData.getServiceUrl("NoSuchKey"));
        Assert.Null(ConfigData.getBiddingTitle);
        string config = Path.Combine(TestEnv.BaseDir, "config.xml");
        // Once config.xml exists its values take precedence, and an empty Version element gives an
        // empty string rather than falling back.
        File.WriteAllText(config, "<config><ServiceUrl>http://other/</ServiceUrl><Version></Version></config>");
        try
        {
            Assert.Equal("http://other/", ConfigData.getServiceUrl());
            Assert.Equal("", ConfigData.getVersion());
        }
        finally
        {
            // Deleted so that other tests read the app settings again.
            File.Delete(config);
        }
    }

    [Fact]
    public void FoldersAreMadeCopiedAndDeleted()
    {
        string src = Path.Combine(TestEnv.BaseDir, "dirtry"), dest = Path.Combine(TestEnv.BaseDir, "dircopy");
        // With false, CreDir makes the nested folders in one call.
        Assert.True(DirTool.CreDir(Path.Combine(src, "sub"), false));
        File.WriteAllText(Path.Combine(src, "sub", "f.txt"), "1");
        Directory.CreateDirectory(dest);
        File.WriteAllText(Path.Combine(dest, "old.txt"), "0");

        // CopyDir merges into an existing folder and keeps the files already there.
        Assert.True(DirTool.CopyDir(src, dest));
        Assert.Equal("1", File.ReadAllText(Path.Combine(dest, "sub", "f.txt")));
        Assert.True(File.Exists(Path.Combine(dest, "old.txt")));
        // A missing source folder gives false.
        Assert.False(DirTool.CopyDir(Path.Combine(TestEnv.BaseDir, "none"), dest));
        // A nested file that can't be copied (here, locked) fails the whole copy.
        using (File.Open(Path.Combine(src, "sub", "f.txt"), FileMode.Open, FileAccess.Read, FileShare.None))
        {
            Assert.False(DirTool.CopyDir(src, dest));
        }

        // With true, CreDir removes the folder instead, here together with its contents.
        Assert.True(DirTool.CreDir(src, true));
        Assert.False(Directory.Exists(src));
        Assert.True(DirTool.DelDir(dest));
        Assert.False(Directory.Exists(dest));
        // Deleting a folder that is already gone fails.
        Assert.False(DirTool.DelDir(dest));
        // OpenFile on a missing file returns false.
        Assert.False(DirTool.OpenFile(Path.Combine(TestEnv.BaseDir, "none.txt")));
    }

    [Fact]
    public void LogsAppendUnderTodaysFolder()
    {
        // Logs go under log/yyyyMMdd in the base folder, with a subfolder for each kind.
        string day = Path.Combine(TestEnv.BaseDir, "log", DateTime.Now.ToString("yyyyMMdd"));
        // A random marker picks out this test's entry in files shared by all of the day's runs.
        string marker = Guid.NewGuid().ToString("N");
        Log.log(marker);
        Log.data("/some/url", marker);
        // log appends the text followed by a space and CR LF to errLog.txt, and data writes url:
        // and data: lines to data.txt.
        Assert.Contains(marker + " \r\n", File.ReadAllText(Path.Combine(day, "errLog", "errLog.txt")));
        Assert.Contains("url:/some/url\r\ndata:" + marker, File.ReadAllText(Path.Combine(day, "data", "data.txt")));
    }
}
