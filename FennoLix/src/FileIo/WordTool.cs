/*
 * Wraps Aspose.Words for document jobs: creating an empty document, deleting a file, converting to
 * PDF, merging several documents into one, and filling bookmarks in copies of template documents.
 * Each method opens documents from paths, works on them in memory and saves them to a path; no
 * state is shared between calls. CreWord, delWord and mergeWord pass exceptions on to the caller,
 * while saveAsPDF and setWordSontem return false instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aspose.Words;
using Aspose.Words.Saving;
using System.IO;

namespace FennoLix.FileIo
{
    public class WordTool
    {
        /// <summary>
        /// Aspose.words 建立文挡方法
        /// </summary>
        /// <param name="url">路径 字符串</param>
        /// <returns>bool</returns>
        public static Boolean CreWord(String url)
        {
            try
            {
                // Saves a new blank document, with the file format taken from the extension in
                // url.
                Document doc = new Document();
                doc.Save(url);

                return true;
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        public static Boolean delWord(string url)
        {
            try
            {
                // File.Delete does not throw for a file that is already missing, so true is
                // returned in that case too.
                File.Delete(url);
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public static Boolean saveAsPDF(string docPath, String pdfPath)
        {
            try
            {
                Document doc = new Document(docPath);
                // Comments are hidden in the layout so they do not show in the PDF.
                doc.LayoutOptions.ShowComments = false;
                PdfSaveOptions pdf = new PdfSaveOptions();
                pdf.SaveFormat = SaveFormat.Pdf;
                //输出文档结构
                pdf.OutlineOptions.HeadingsOutlineLevels = 6;
                doc.Save(pdfPath, pdf);
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        public static Boolean mergeWord(List<string> urlList, string savePath)
        {
            try
            {
                // The template is loaded only to supply the base styles and settings. Its content
                // is cleared, so the pages come only from urlList.
                Document doc = new Document(AppDomain.CurrentDomain.BaseDirectory + "doceument\\Template.doc");
                doc.RemoveAllChildren();
                // With one path, that file is loaded and saved as it is. An empty list makes
                // urlList[0] throw, and the exception reaches the caller.
                if (urlList.Count < 2)
                {
                    doc = new Document(urlList[0]);
                }
                else {
                    for (int i = 0; i < urlList.Count; i++)
                    {
                        Document doctmp = new Document(urlList[i]);
                        // Each source is cloned and appended in list order. UseDestinationStyles
                        // makes styles with matching names take the template's formatting.
                        doc.AppendDocument(doctmp.Clone(), ImportFormatMode.UseDestinationStyles);
                    }
                }
                doc.Save(savePath);
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// 设置word书签值
        /// </summary>
        /// <param name="listUrl">循环设置的word url地址</param>
        /// <param name="datas">key对word书签Name,value设置word Name对应的值</param>
        /// <returns>Boolean</returns>
        public static Boolean setWordSontem(List<string> listUrl,Dictionary<string, string> datas) {
            try
            {
                if (listUrl != null && listUrl.Count > 0)
                {
                    for (int i = 0; i < listUrl.Count; i++)
                    {
                        // Paths that do not exist are skipped without notice and do not change the
                        // return value.
                        if (System.IO.File.Exists(listUrl[i]))
                        {
                            var strPath = System.IO.Path.GetDirectoryName(listUrl[i]) + "\\use" + System.IO.Path.GetFileName(listUrl[i]);
                            if (System.IO.File.Exists(strPath))
                            {
                                System.IO.File.Delete(strPath);
                            }
                            System.IO.File.Copy(listUrl[i], strPath);
                            Aspose.Words.Document doc = new Aspose.Words.Document(strPath);
                            Aspose.Words.DocumentBuilder builder = new Aspose.Words.DocumentBuilder(doc);
                            Aspose.Words.BookmarkCollection bookmarks = doc.Range.Bookmarks;
                            // The bookmarks are first copied into a list, so removing them inside
                            // the loop does not disturb the iteration.
                            List<Aspose.Words.Bookmark> bkList = bookmarks.ToList();
                            for (int j = 0; j < bkList.Count; j++)
                            {   //移动到指定书签
                                string bkName = bkList[j].Name;
                                // Only names longer than 9 characters that start with cus_ or sys_
                                // are filled; all other bookmarks are left as they are.
                                if (bkName.Length > 9 && (bkName.Substring(0, 4) == "cus_" || bkName.Substring(0, 4) == "sys_"))
                                {
                                    builder.MoveToBookmark(bkName);
                                    // The key drops the 4-character prefix and the last 5
                                    // characters: "cus_Amount12345" (15 characters) gives
                                    // Substring(4, 6) = "Amount".
                                    string keyName=bkName.Substring(4, bkName.Length - 9);
                                    string value = "";
                                    // A key that is missing, or maps to an empty string, fills the
                                    // bookmark with "/"; otherwise its value replaces the bookmark
                                    // text. Errors while setting text are swallowed so one bad
                                    // bookmark does not stop the rest.
                                    if (datas.TryGetValue(keyName,out value)) {
                                        if (datas[keyName] == "")
                                        {
                                            try
                                            {
                                                doc.Range.Bookmarks[bkName].Text = "/";
                                            }
                                            catch 
                                            {
                                            }
                                        }
                                        else
                                        {
                                            try
                                            {
                                                doc.Range.Bookmarks[bkName].Text = datas[keyName];
                                            }
                                            catch 
                                            {
                                            }
                                        }
                                    }
                                    else
                                    {
                                        try
                                        {
                                            doc.Range.Bookmarks[bkName].Text = "/";
                                        }
                                        catch 
                                        {
                                        }
                                    }
                                    try
                                    {
                                        // Removing the bookmark keeps the inserted text and drops
                                        // only the marker, so the saved copy no longer carries the
                                        // processed bookmarks.
                                        doc.Range.Bookmarks.Remove(bkList[j]);
                                    }
                                    catch 
                                    {
                                    }
                                }
                            }
                            // The filled document overwrites the use-prefixed copy, not the
                            // original.
                            doc.Save(strPath); //另存
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any exception outside the inner try blocks, such as a failed copy or save, stops
                // the remaining files and returns false.
                return false;
            }
        }
    }
}
