/*
 * Drives SysInterface, BidInterface and TempInterface through calls to the server and checks the
 * replies against the fixed data it holds, such as five sections with ids 101 to 105, templates,
 * check items, formulas and a seal. Most tests first sign in by password through SignIn. It
 * fetches a captcha, reads the code out of the SVG and posts it with the identity that the captcha
 * call returned; Token wraps the successful case. The returned token then goes to each call, and
 * calls without a valid token must come back empty. Replies are read as DataSets or DataTables
 * with named tables such as list, total and dataTable.
 */
using EvriRen.bidding;
using FennoLix.CA;
using FennoLix.Interface;
using HDModel.temp;
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Cryptography.Pkcs;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// The platform calls as the program makes them, against the stand-in server on 127.0.0.1:18080
/// that test.sh starts (user tester, password Test@1234).
/// </summary>
public class InterfaceTests
{
    public InterfaceTests()
    {
        TestEnv.Init();
    }

    // Reads the captcha as a person would: the code is the text that the SVG shows.
    private static string ReadCaptcha(string image)
    {
        // The image is base64 SVG. The first text element's content is taken, and if no such
        // element exists the match gives an empty string.
        return Regex.Match(Encoding.UTF8.GetString(Convert.FromBase64String(image)), "<text[^>]*>([^<]+)</text>").Groups[1].Value;
    }

    /// <summary>
    /// Each call asks for a new captcha and passes its identity along with the code. When rightCode
    /// is false, 0000 is sent in place of the code. Returns the token, or null with the reason left
    /// in message.
    /// </summary>
    private static string SignIn(string password, bool rightCode, ref string message)
    {
        string identity = null, image = null;
        Assert.True(SysInterface.getImage(ref identity, ref image, ref message));
        string code = ReadCaptcha(image);
        // A four-character code shows that the regex found the text element.
        Assert.Equal(4, code.Length);
        return SysInterface.getAuthorization("tester", password, rightCode ? code : "0000", identity, ref message);
    }

    private static string Token()
    {
        string message = null;
        return SignIn("Test@1234", true, ref message);
    }

    [Fact]
    public void VersionCheckGivesEmptyWhenNewestElseTheNewerRelease()
    {
        dynamic version = null;
        // Client version 5 counts as already newest, so the reply is empty. Version 1 gets the
        // details of the 1.1.0 release.
        Assert.True(SysInterface.checkLatestVersion("5", ref version));
        Assert.Equal("", version.ToString());
        Assert.True(SysInterface.checkLatestVersion("1", ref version));
        Assert.Equal("1.1.0", version["version"]);
        Assert.Equal("1", version["clientType"]);
        Assert.NotEqual("", version["versionExplain"]);
        Assert.Equal(9003, version["fileId"]);
    }

    [Fact]
    public void UsbKeySignInSignsTheServersTextOnce()
    {
        // getsign fetches the text the server wants signed with the USB key, and login posts the
        // signature together with that text.
        string source = SysInterface.getsign(), signed = null, err = null;
        CaInfo info = new CaInfo();
        Assert.True(CFCA.SignText(source, ref signed, ref err, ref info), err);
        string token = SysInterface.login(signed, source);
        Assert.NotNull(token);
        Assert.Equal("tester", SysInterface.getCurrentUser(token)["username"]);
        // Reusing the same signed text fails, so each server text signs in only once.
        Assert.Null(SysInterface.login(signed, source));
        // A signature over one text doesn't match a newly issued text.
        Assert.Null(SysInterface.login(signed, SysInterface.getsign()));
    }

    [Fact]
    public void PasswordSignInWithCaptcha()
    {
        string message = null;
        // A wrong captcha and a wrong password each fail with a message that names the cause.
        Assert.Null(SignIn("Test@1234", false, ref message));
        Assert.Contains("captcha", message);
        message = null;
        Assert.Null(SignIn("wrong", true, ref message));
        Assert.Contains("password", message);
        string token = SignIn("Test@1234", true, ref message);
        dynamic user = SysInterface.getCurrentUser(token);
        Assert.Equal("tester", user["username"]);
        Assert.Equal("TestCompany", user["enterpriseName"]);
        // The user record must not carry a password field.
        Assert.False(user.ContainsKey("password"));
    }

    [Fact]
    public void CallsWithoutAValidTokenAreRefused()
    {
        // Null, empty and unknown tokens all give null or false instead of throwing.
        Assert.Null(SysInterface.getCurrentUser(null));
        Assert.Null(SysInterface.getCurrentUser("not-a-token"));
        Assert.Null(BidInterface.getSectionList(null, 1, 10, null, null));
        Assert.Null(SysInterface.getSealInfo(""));
        Assert.False(SysInterface.verify(null, "x", "y"));
    }

    [Fact]
    public void SectionsArePagedFilteredAndReadOneByOne()
    {
        string token = Token();
        // The second page of two rows out of 5 sections holds 103 and 104, and total arrives as
        // text in its own table.
        DataSet page = BidInterface.getSectionList(token, 2, 2, null, null);
        Assert.Equal("5", page.Tables["total"].Rows[0]["total"]);
        Assert.Equal(new[] { "103", "104" }, page.Tables["list"].Rows.Cast<DataRow>().Select(r => r["id"].ToString()));
        // The fourth argument filters by section code and the fifth by name text, which matches
        // sections 101 and 105.
        DataSet byCode = BidInterface.getSectionList(token, 1, 10, "HN-2024-003", null);
        Assert.Equal("办公设备采购", byCode.Tables["list"].Rows.Cast<DataRow>().Single()["bidSectionName"]);
        DataSet byName = BidInterface.getSectionList(token, 1, 10, null, "道路");
        Assert.Equal(new[] { "101", "105" }, byName.Tables["list"].Rows.Cast<DataRow>().Select(r => r["id"].ToString()));

        // getSectionModel maps one section onto bid_SectionInfo and returns null for an unknown
        // id.
        bid_SectionInfo section = BidInterface.getSectionModel(token, "102", "1");
        Assert.Equal("102", section.id);
        Assert.Equal("城西桥梁施工标段", section.bidSectionName);
        Assert.Equal("B02", section.tenderProjectClassifyCode);
        Assert.Null(BidInterface.getSectionModel(token, "999", "1"));
    }

    [Fact]
    public void TemplatesTermsAndVariablesOfTheService()
    {
        string token = Token();
        // Bid opening (examType 2) also filters by bidderPriceType; other exam types don't send it.
        DataTable opening = BidInterface.getTempList(token, 1, 10, "A", "2", "1", "1", "2").Tables["list"];
        Assert.Equal("203", opening.Rows.Cast<DataRow>().Single()["id"]);
        // Review (examType 1) with the same other filters gives template 201 alone.
        DataTable review = BidInterface.getTempList(token, 1, 10, "A", "1", "1", "1", "2").Tables["list"];
        Assert.Equal("201", review.Rows.Cast<DataRow>().Single()["id"]);
        // Page 2 at one row a page is empty, which shows that only one review template matches.
        Assert.Empty(BidInterface.getTempList(token, 2, 1, "A", "1", "1", "1", "2").Tables["list"].Rows);

        // getAllAndValue returns one row whose columns are the term names of section 101; an
        // unknown section gives null.
        DataTable terms = BidInterface.getAllAndValue(token, "101", "1", "1");
        Assert.Equal("城东建设公司", terms.Rows.Cast<DataRow>().Single()["招标人"]);
        Assert.Null(BidInterface.getAllAndValue(token, "999", "1", "1"));

        // The service variables come back in the dataTable table, in the order the server sends
        // them.
        DataSet variables = TempInterface.getServiceVariable(token);
        Assert.Equal(new[] { "tenderer", "projectName" }, variables.Tables["dataTable"].Rows.Cast<DataRow>().Select(r => r["variableCode"].ToString()));
    }

    [Fact]
    public void TemplateSaveUpdateWinDeleteRoundTrip()
    {
        // A fresh GUID name lets stored find this template among the others on the server.
        string token = Token(), name = "T" + Guid.NewGuid().ToString("N");
        temp_TempInfo temp = new temp_TempInfo { id = "7", tempName = name, projectType = "A", examType = "1", checkType = "1", bidType = "1", bidderPriceType = "1" };
        // The local id 7 is sent as webId and 55 as fileId. The server assigns its own id, which
        // is read below as serviceId.
        Assert.True(TempInterface.insertTempInfo(temp, "55", "10", token));
        // Queries the service list again on every call and returns null once the template is gone.
        // The name is matched with StartsWith so the renamed copy is still found.
        Func<DataRow> stored = () => TempInterface.getServiceTemp("1", "100", token).Tables["list"].Rows.Cast<DataRow>().SingleOrDefault(r => r["webId"].ToString() == "7" && r["tempName"].ToString().StartsWith(name));
        DataRow row = stored();
        Assert.Equal("55", row["fileId"]);
        string serviceId = row["id"].ToString();

        temp.tempName = name + "-2";
        temp.serviceId = serviceId;
        Assert.True(TempInterface.updateTempInfo(temp, null, serviceId, "1", token));
        // updataTcBidTemp sets both status and isWin to 1 on the stored template.
        Assert.True(TempInterface.updataTcBidTemp(serviceId, token));
        row = stored();
        Assert.Equal(name + "-2", row["tempName"]);
        Assert.Equal("1", row["status"]);
        Assert.Equal("1", row["isWin"]);

        Assert.True(TempInterface.delleteTempInfo(serviceId, "1", token));
        Assert.Null(stored());
        // After the delete, every call on the same serviceId fails, and a null model fails too.
        Assert.False(TempInterface.delleteTempInfo(serviceId, "1", token));
        Assert.False(TempInterface.updataTcBidTemp(serviceId, token));
        Assert.False(TempInterface.updateTempInfo(null, null, serviceId, "1", token));
    }

    [Fact]
    public void UploadRecordTheDocumentAndDownloadItBack()
    {
        string token = Token(), message = null;
        string file = Path.Combine(TestEnv.BaseDir, "bid file.pdf"), back = Path.Combine(TestEnv.BaseDir, "bid back.pdf");
        // Sixteen random bytes followed by 0, 255 and CR LF check that the round trip keeps binary
        // data intact.
        byte[] bytes = Guid.NewGuid().ToByteArray().Concat(new byte[] { 0, 255, 13, 10 }).ToArray();
        File.WriteAllBytes(file, bytes);
        // back is removed first, so the download has to create it.
        File.Delete(back);

        dynamic reply = null;
        // The space in the file name must survive the upload, and size is the byte count.
        Assert.True(SysInterface.Upload(file, "bidding", token, ref reply));
        string fileId = reply["data"]["fileId"].ToString();
        Assert.Equal("bid file.pdf", reply["data"]["fileName"]);
        Assert.Equal(bytes.Length, reply["data"]["size"]);

        // Before any upload, section 104 returns false and reports status "0" through message.
        Assert.False(BidInterface.findDocStatus(token, "104", "1", ref message));
        Assert.Equal("0", message);
        // A name with quotes and the fileId from the upload record the document for section 103;
        // after that its status is "1".
        Assert.True(BidInterface.uploadBidFile(token, "103", "2", bytes.Length.ToString(), "bid \"file\".pdf", fileId, "md5", "CFCA", "c1", "CN=a", ref message));
        Assert.True(BidInterface.findDocStatus(token, "103", "2", ref message));
        Assert.Equal("1", message);
        // An unknown fileId is refused with a "not uploaded" message.
        Assert.False(BidInterface.uploadBidFile(token, "104", "2", "1", "x.pdf", "999999", "", null, null, null, ref message));
        Assert.Contains("not uploaded", message);

        Assert.True(SysInterface.Download(back, fileId, token));
        Assert.Equal(bytes, File.ReadAllBytes(back));
        // A failed download leaves no file behind.
        Assert.False(SysInterface.Download(back + ".none", "999999", token));
        Assert.False(File.Exists(back + ".none"));
    }

    [Fact]
    public void CheckTablesAndFormulasMatchTheProject()
    {
        string token = Token();
        // Project type A with code A01 gives check items 301 and 302 and the variables bond and
        // period.
        DataSet check = SysInterface.getCheckTypeInfo(token, "1", "A", "A01", "1");
        Assert.Equal(new[] { "301", "302" }, check.Tables["checkTypeItems"].Rows.Cast<DataRow>().Select(r => r["id"].ToString()));
        Assert.Equal(new[] { "bond", "period" }, check.Tables["variables"].Rows.Cast<DataRow>().Select(r => r["variableCode"].ToString()));
        // Code "0" (no classification) is sent empty, which matches the goods items.
        DataSet goods = SysInterface.getCheckTypeInfo(token, "1", "C", "0", "1");
        Assert.Equal("技术参数", goods.Tables["checkTypeItems"].Rows.Cast<DataRow>().Single()["itemName"]);

        // The formulas follow project type and code. getCalculateVariable reads the variables of
        // one formula by its code, here GOODS with budget.
        DataTable formulas = SysInterface.findCalculatec(token, "A", "A01");
        Assert.Equal(new[] { "BOND", "FEE" }, formulas.Rows.Cast<DataRow>().Select(r => r["calculateCode"].ToString()));
        Assert.Equal("budget", SysInterface.getCalculateVariable(token, "GOODS").Rows.Cast<DataRow>().Single()["variableCode"]);
    }

    [Fact]
    public void SealServerSignatureAndVerification()
    {
        string token = Token();
        // The seal record of the signed-in user.
        Assert.Equal("S0001", SysInterface.getSealInfo(token)["sealCode"]);

        // signPdfHash returns base64 PKCS#7 with the hash text embedded, checked here the same way
        // SignedContent does in CfcaTests.
        string pkcs7 = SysInterface.signPdfHash(token, "q1w2e3");
        SignedCms cms = new SignedCms();
        cms.Decode(Convert.FromBase64String(pkcs7));
        cms.CheckSignature(true);
        Assert.Equal("q1w2e3", Encoding.UTF8.GetString(cms.ContentInfo.Content));

        string source = null, signed = null, err = null;
        CaInfo info = new CaInfo();
        // With a null source the ref overload creates one, so verify receives the text that was
        // actually signed.
        Assert.True(CFCA.SignText(ref source, ref signed, ref err, ref info), err);
        Assert.True(SysInterface.verify(token, signed, source));
        // Adding a single character to the text must fail verification.
        Assert.False(SysInterface.verify(token, signed, source + "x"));
        // The server's own seal signature verifies as well.
        Assert.True(SysInterface.verify(token, pkcs7, "q1w2e3"));
    }
}
