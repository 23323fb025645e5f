/*
 * Each test builds its input files in a temp directory of its own and deletes that directory in
 * Dispose. MakeDoc, Para and Marked write Word bodies, Paragraphs reads them back as one string
 * per paragraph, and Run starts an external tool and returns its standard output.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using FennoLix.FileIo;
using Xunit;

/// <summary>
/// ExcelTool and WordTool on real files: spreadsheets saved by LibreOffice Calc, Word documents
/// written with the OOXML SDK, PDFs read back with pdftotext.
/// </summary>
public class WordExcelTests : IDisposable
{
    /// <summary>
    /// xunit makes a new instance for every test, so the Guid gives each test its own directory.
    /// </summary>
    private readonly string dir = Path.Combine(Path.GetTempPath(), "wordexcel-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// A BookmarkStart is paired with its BookmarkEnd by Id, so this counter keeps ids unique
    /// within a document.
    /// </summary>
    private int ids;

    public WordExcelTests()
    {
        TestEnv.Init();
        Directory.CreateDirectory(dir);
    }

    public void Dispose()
    {
        Directory.Delete(dir, true);
    }

    [Theory]
    [InlineData("xlsx")]
    [InlineData("xls")]
    public void GetExcelToTableTakesTheFirstRowAsColumns(string format)
    {
        string csv = Path.Combine(dir, "t.csv");
        // Bob's Age is left empty, so the expected row "Bob|" shows that a blank cell still yields
        // the row, with nothing after the bar.
        File.WriteAllText(csv, "Name,Age\nAlice,30\nBob,\n");
        // soffice gets its own profile under dir, and the converted t.xlsx or t.xls is written
        // next to the csv.
        Run("soffice", "-env:UserInstallation=" + new Uri(dir + "/profile").AbsoluteUri + " --headless --convert-to " + format + " --outdir " + dir + " " + csv);

        DataTable table = ExcelTool.getExcelToTable(Path.Combine(dir, "t." + format));

        Assert.Equal(new[] { "Name", "Age" }, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
        Assert.Equal(new[] { "Alice|30", "Bob|" }, table.Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray)));
    }

    [Fact]
    public void GetExcelToTableGivesNullForAMissingFile()
    {
        // A missing file must give null, not an exception.
        Assert.Null(ExcelTool.getExcelToTable(Path.Combine(dir, "none.xlsx")));
    }

    [Fact]
    public void CreWordMakesALoadableEmptyDocument()
    {
        string path = Path.Combine(dir, "new.docx");

        Assert.True(WordTool.CreWord(path));

        // A new empty document must load and hold exactly one paragraph with no text.
        Assert.Equal(new[] { "" }, Paragraphs(path));
    }

    [Fact]
    public void SetWordSontemFillsPrefixedBookmarksOfTheUseCopy()
    {
        string path = Path.Combine(dir, "form.docx");
        // The cases are a cus_ bookmark whose key Name is in datas, a sys_ bookmark whose value is
        // empty, a cus_ bookmark with no key, an oth_ prefix, and a cus_ name without trailing
        // characters. The expected paragraphs are "Alice", "/", "/", "x", "x".
        MakeDoc(path, Marked("cus_Name12345"), Marked("sys_Empty12345"), Marked("cus_Gone12345"), Marked("oth_Name12345"), Marked("cus_Name"));
        Dictionary<string, string> datas = new Dictionary<string, string> { { "Name", "Alice" }, { "Empty", "" } };

        Assert.True(WordTool.setWordSontem(new List<string> { path }, datas));

        // The filled copy is written beside the source with "use" put before the file name, and
        // the source itself stays unchanged.
        string copy = Path.Combine(dir, "useform.docx");
        Assert.Equal(new[] { "Alice", "/", "/", "x", "x" }, Paragraphs(copy));
        using (WordprocessingDocument doc = WordprocessingDocument.Open(copy, false))
        {
            // Only the two bookmarks that were not filled remain in the copy.
            Assert.Equal(new[] { "oth_Name12345", "cus_Name" }, doc.MainDocumentPart.Document.Body.Descendants<BookmarkStart>().Select(b => b.Name.Value));
        }
        Assert.Equal(new[] { "x", "x", "x", "x", "x" }, Paragraphs(path));
    }

    [Fact]
    public void MergeWordJoinsTheDocumentsAfterTheTemplate()
    {
        string first = Path.Combine(dir, "a.docx"), second = Path.Combine(dir, "b.docx"), merged = Path.Combine(dir, "m.docx");
        MakeDoc(first, Para("First"));
        MakeDoc(second, Para("Second"), Para("Third"));

        // The first list entry is the template, and the others follow it in list order.
        Assert.True(WordTool.mergeWord(new List<string> { first, second }, merged));

        Assert.Equal(new[] { "First", "Second", "Third" }, Paragraphs(merged));
    }

    [Fact]
    public void SaveAsPdfWritesTheDocumentsText()
    {
        string path = Path.Combine(dir, "bid.docx"), pdf = Path.Combine(dir, "bid.pdf");
        MakeDoc(path, Para("Tender opening record"));

        Assert.True(WordTool.saveAsPDF(path, pdf));

        // With "-" as its output, pdftotext writes the text to standard output, which Run returns.
        Assert.Equal("Tender opening record", Run("pdftotext", pdf + " -").Trim());
        Assert.False(WordTool.saveAsPDF(Path.Combine(dir, "none.docx"), pdf));
    }

    [Fact]
    public void DelWordRemovesTheFile()
    {
        string path = Path.Combine(dir, "old.docx");
        File.WriteAllText(path, "");

        Assert.True(WordTool.delWord(path));

        Assert.False(File.Exists(path));
    }

    private static Paragraph Para(string text)
    {
        return new Paragraph(new DocumentFormat.OpenXml.Wordprocessing.Run(new Text(text)));
    }

    private Paragraph Marked(string name)
    {
        // Pre-increment, so ids start at "1".
        string id = (++ids).ToString();
        Paragraph p = Para("x");
        // The start goes before the run and the end after it, so the bookmark spans the
        // paragraph's text "x".
        p.PrependChild(new BookmarkStart { Id = id, Name = name });
        p.AppendChild(new BookmarkEnd { Id = id });
        return p;
    }

    private static void MakeDoc(string path, params Paragraph[] paragraphs)
    {
        using (WordprocessingDocument doc = WordprocessingDocument.Create(path, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
        {
            doc.AddMainDocumentPart().Document = new Document(new Body(paragraphs));
        }
    }

    private static string[] Paragraphs(string path)
    {
        using (WordprocessingDocument doc = WordprocessingDocument.Open(path, false))
        {
            // InnerText joins the text of every descendant, and bookmarks add none.
            return doc.MainDocumentPart.Document.Body.Elements<Paragraph>().Select(p => p.InnerText).ToArray();
        }
    }

    private static string Run(string program, string arguments)
    {
        ProcessStartInfo start = new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true };
        using (Process process = Process.Start(start))
        {
            // Standard output is read to the end before WaitForExit, so a full pipe buffer cannot
            // stall the child while this code waits.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output;
        }
    }
}
