// A replacement of Aspose.Words: the members that WordTool calls, working on Word's OOXML content
// through DocumentFormat.OpenXml and exporting PDF through LibreOffice.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Aspose.Words.Saving;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Aspose.Words
{
    public enum SaveFormat { Pdf }

    public enum ImportFormatMode { UseDestinationStyles }

    public class LayoutOptions
    {
        public bool ShowComments { get; set; } = true;
    }

    public class Document
    {
        private readonly WordprocessingDocument package;

        /// <summary>An empty document: one empty paragraph and a styles part.</summary>
        public Document()
        {
            package = WordprocessingDocument.Create(new MemoryStream(), WordprocessingDocumentType.Document);
            MainDocumentPart main = package.AddMainDocumentPart();
            main.Document = new W.Document(new W.Body(new W.Paragraph()));
            main.AddNewPart<StyleDefinitionsPart>().Styles = new W.Styles();
        }

        /// <summary>Loads the OOXML package at the path, whatever its extension.</summary>
        public Document(string path)
        {
            // Only Word's OOXML packages load here; Aspose.Words also reads .doc, RTF and other
            // formats.
            byte[] bytes = File.ReadAllBytes(path);
            MemoryStream stream = new MemoryStream();
            stream.Write(bytes, 0, bytes.Length);
            package = WordprocessingDocument.Open(stream, true);
        }

        private Document(WordprocessingDocument package)
        {
            this.package = package;
        }

        public LayoutOptions LayoutOptions { get; } = new LayoutOptions();

        public Range Range => new Range(new BookmarkCollection(Body));

        internal W.Body Body => package.MainDocumentPart.Document.Body;

        public Document Clone()
        {
            return new Document(package.Clone(new MemoryStream(), true));
        }

        /// <summary>Empties the body; the styles stay.</summary>
        public void RemoveAllChildren()
        {
            Body.RemoveAllChildren();
        }

        /// <summary>Appends the body of the source as new sections; the destination's styles are kept.</summary>
        public void AppendDocument(Document source, ImportFormatMode mode)
        {
            W.SectionProperties last = Body.Elements<W.SectionProperties>().LastOrDefault();
            if (last != null)
            {
                last.Remove();
                Body.Append(new W.Paragraph(new W.ParagraphProperties(last)));
            }
            // Only body elements are copied, not the source's images, styles or other parts, which
            // Aspose.Words imports; the mode is ignored.
            foreach (OpenXmlElement element in source.Body.ChildElements)
            {
                Body.Append(element.CloneNode(true));
            }
        }

        /// <summary>
        /// Always writes OOXML whatever the extension, unlike Aspose.Words, which picks the format
        /// from it.
        /// </summary>
        public void Save(string path)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                package.Clone(stream, true).Dispose();
                File.WriteAllBytes(path, stream.ToArray());
            }
        }

        /// <summary>Converts a copy through LibreOffice: comments become PDF notes only when shown, headings the outline.</summary>
        public void Save(string path, PdfSaveOptions options)
        {
            string dir = Path.Combine(Path.GetTempPath(), "aspose-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                Save(Path.Combine(dir, "doc.docx"));
                string filter = "{" + Flag("ExportBookmarks", options.OutlineOptions.HeadingsOutlineLevels > 0) + "," + Flag("ExportNotes", LayoutOptions.ShowComments) + "}";
                ProcessStartInfo start = new ProcessStartInfo("soffice", "-env:UserInstallation=" + new Uri(Path.Combine(dir, "profile")).AbsoluteUri
                    + " --headless --convert-to \"pdf:writer_pdf_Export:" + filter + "\" --outdir \"" + dir + "\" \"" + Path.Combine(dir, "doc.docx") + "\"");
                start.UseShellExecute = false;
                start.RedirectStandardOutput = true;
                start.RedirectStandardError = true;
                using (Process process = Process.Start(start))
                {
                    process.StandardOutput.ReadToEnd();
                    string error = process.StandardError.ReadToEnd();
                    process.WaitForExit();
                    if (!File.Exists(Path.Combine(dir, "doc.pdf")))
                    {
                        throw new IOException("soffice made no PDF: " + error);
                    }
                }
                File.Copy(Path.Combine(dir, "doc.pdf"), path, true);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        /// <summary>A boolean option of LibreOffice's PDF filter, quoted for the command line.</summary>
        private static string Flag(string name, bool value)
        {
            return "\\\"" + name + "\\\":{\\\"type\\\":\\\"boolean\\\",\\\"value\\\":\\\"" + (value ? "true" : "false") + "\\\"}";
        }
    }

    public class Range
    {
        internal Range(BookmarkCollection bookmarks)
        {
            Bookmarks = bookmarks;
        }

        public BookmarkCollection Bookmarks { get; }
    }

    public class BookmarkCollection : IEnumerable<Bookmark>
    {
        private readonly W.Body body;

        internal BookmarkCollection(W.Body body)
        {
            this.body = body;
        }

        public Bookmark this[string name] => this.FirstOrDefault(b => b.Name == name);

        /// <summary>Drops the bookmark; its text stays.</summary>
        public void Remove(Bookmark bookmark)
        {
            bookmark.Start.Remove();
            bookmark.End()?.Remove();
        }

        public IEnumerator<Bookmark> GetEnumerator()
        {
            return body.Descendants<W.BookmarkStart>().Select(s => new Bookmark(body, s)).ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class Bookmark
    {
        private readonly W.Body body;

        internal Bookmark(W.Body body, W.BookmarkStart start)
        {
            this.body = body;
            Start = start;
        }

        internal W.BookmarkStart Start { get; }

        public string Name => Start.Name;

        /// <summary>The text of the runs between the bookmark's start and end; setting it replaces them by one run.</summary>
        public string Text
        {
            get { return string.Concat(Runs().Select(r => r.InnerText)); }
            set
            {
                List<W.Run> runs = Runs();
                W.Run run = new W.Run(new W.Text(value) { Space = SpaceProcessingModeValues.Preserve });
                if (runs.Count > 0 && runs[0].RunProperties != null)
                {
                    run.PrependChild(runs[0].RunProperties.CloneNode(true));
                }
                runs.ForEach(r => r.Remove());
                Start.InsertAfterSelf(run);
            }
        }

        internal W.BookmarkEnd End()
        {
            return body.Descendants<W.BookmarkEnd>().FirstOrDefault(e => e.Id == Start.Id);
        }

        private List<W.Run> Runs()
        {
            W.BookmarkEnd end = End();
            return body.Descendants().SkipWhile(e => e != Start).TakeWhile(e => e != end).OfType<W.Run>().ToList();
        }
    }

    public class DocumentBuilder
    {
        private readonly Document document;

        public DocumentBuilder(Document document)
        {
            this.document = document;
        }

        /// <summary>
        /// Only tells whether the bookmark exists; no cursor moves, unlike Aspose.Words.
        /// </summary>
        public bool MoveToBookmark(string name)
        {
            return document.Range.Bookmarks[name] != null;
        }
    }
}

namespace Aspose.Words.Saving
{
    public class OutlineOptions
    {
        public int HeadingsOutlineLevels { get; set; }
    }

    public class PdfSaveOptions
    {
        public SaveFormat SaveFormat { get; set; } = SaveFormat.Pdf;

        public OutlineOptions OutlineOptions { get; } = new OutlineOptions();
    }
}
