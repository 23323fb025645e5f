/*
 * Exercises the CFCA class: reading the signing certificate's fields, signing text into PKCS#7
 * that carries the signed source inside it, encrypting a file and decrypting it through the
 * returned seal, opening that seal again with unSignText, and making every call fail when
 * CRYPTOKIT_PFX names a key file that doesn't exist. SignedContent is the shared check for
 * signatures. It decodes the base64 reply, verifies it and hands back the embedded text. The CFCA
 * methods report results and errors through ref arguments, so each test declares its own.
 */
using System;
using System.IO;
using System.Security.Cryptography.Pkcs;
using System.Text;
using FennoLix.CA;
using Xunit;

public class CfcaTests
{
    /// <summary>
    /// The exact text that the CFCA calls put in err when the key file can't be used; it is
    /// compared as is in WithoutTheKeyFile_EachFails.
    /// </summary>
    private const string NoCert = "证书信息读取失败！";

    public CfcaTests()
    {
        // xUnit builds a new instance for every test, so this setup runs before each one.
        TestEnv.Init();
    }

    private static string SignedContent(string signature)
    {
        // Returns the text that a base64 signature covers. CheckSignature(true) checks only the
        // signature itself and skips building a trusted certificate chain. Detached must be false,
        // because the content is read from inside the message.
        SignedCms cms = new SignedCms();
        cms.Decode(Convert.FromBase64String(signature));
        cms.CheckSignature(true);
        Assert.False(cms.Detached);
        return Encoding.UTF8.GetString(cms.ContentInfo.Content);
    }

    [Fact]
    public void GetSignCertInfo_ReadsTypeCodeAndNameFromTheKey()
    {
        string err = null;
        CaInfo info = CFCA.GetSignCertInfo(ref err);
        Assert.Equal("E", info.CaType);
        Assert.Equal("91460000123456789", info.CaCode);
        Assert.Equal("TestCompany", info.CaName);
        Assert.StartsWith("CN=041@TestCompany@", info.SubjectDN);
    }

    [Fact]
    public void SignText_SignsTheGivenSource()
    {
        string sig = null, err = null;
        CaInfo info = new CaInfo();
        // The signer's details come back through the ref info together with the signature.
        Assert.True(CFCA.SignText("login text", ref sig, ref err, ref info));
        Assert.Equal("login text", SignedContent(sig));
        Assert.Equal("E", info.CaType);
    }

    [Fact]
    public void SignText_Ref_MakesANewSourceAndSignsIt()
    {
        string source = "old", sig = null, err = null;
        CaInfo info = new CaInfo();
        // With the ref overload the passed-in source is replaced, so the signature must cover the
        // new value and not "old".
        Assert.True(CFCA.SignText(ref source, ref sig, ref err, ref info));
        Assert.NotEqual("old", source);
        Assert.Equal(source, SignedContent(sig));
    }

    [Fact]
    public void EncryptThenDecrypt_GivesTheFileBack()
    {
        string src = Path.GetTempFileName(), enc = src + ".enc", dec = src + ".dec";
        try
        {
            byte[] data = new byte[5000];
            // The fixed seed gives the same 5000 bytes on every run.
            new Random(7).NextBytes(data);
            File.WriteAllBytes(src, data);
            string key = null, seal = null;
            // Encrypt hands back a key and a seal; Decrypt below needs only the seal.
            Assert.True(CFCA.Encrypt(src, enc, ref key, ref seal));
            Assert.NotEqual(data, File.ReadAllBytes(enc));
            Assert.True(CFCA.Decrypt(seal, enc, dec));
            Assert.Equal(data, File.ReadAllBytes(dec));
            // Decrypting lets go of the encrypted file.
            File.WriteAllText(enc, "");
        }
        finally
        {
            File.Delete(src);
            File.Delete(enc);
            File.Delete(dec);
        }
    }

    [Fact]
    public void UnSignText_OpensTheKeysEnvelope_AndReportsABadOne()
    {
        string src = Path.GetTempFileName(), key = null, seal = null, text = null, err = null;
        CaInfo info = new CaInfo();
        try
        {
            // Encrypting a temp file is only a way to get a key and its seal; the files are
            // removed before the seal is used.
            Assert.True(CFCA.Encrypt(src, src + ".enc", ref key, ref seal));
        }
        finally
        {
            File.Delete(src);
            File.Delete(src + ".enc");
        }
        // Opening the seal yields the same key that Encrypt returned.
        Assert.True(CFCA.unSignText(seal, ref text, ref err, ref info));
        Assert.Equal(key, text);

        // A value that is not a valid envelope must return false and leave a message in err.
        Assert.False(CFCA.unSignText("bm90IGFuIGVudmVsb3Bl", ref text, ref err, ref info));
        Assert.False(string.IsNullOrEmpty(err));
    }

    [Fact]
    public void WithoutTheKeyFile_EachFails()
    {
        // The variable applies to the whole process, so it is put back in finally; otherwise later
        // tests would also see the missing key.
        string old = Environment.GetEnvironmentVariable("CRYPTOKIT_PFX");
        Environment.SetEnvironmentVariable("CRYPTOKIT_PFX", Path.Combine(TestEnv.BaseDir, "missing.pfx"));
        try
        {
            string source = "s", sig = null, key = null, err = null;
            CaInfo info = new CaInfo();
            // GetSignCertInfo signals failure by returning null.
            Assert.Null(CFCA.GetSignCertInfo(ref err));
            Assert.False(CFCA.SignText("s", ref sig, ref err, ref info));
            Assert.Equal(NoCert, err);
            // err is cleared between calls so each assertion sees only the latest message.
            err = null;
            Assert.False(CFCA.SignText(ref source, ref sig, ref err, ref info));
            Assert.Equal(NoCert, err);
            err = null;
            Assert.False(CFCA.unSignText("s", ref sig, ref err, ref info));
            Assert.Equal(NoCert, err);
            // Encrypt must fail before it writes any output file.
            Assert.False(CFCA.Encrypt(TestEnv.KeyFile, TestEnv.KeyFile + ".enc", ref key, ref sig));
            Assert.False(File.Exists(TestEnv.KeyFile + ".enc"));
            Assert.False(CFCA.Decrypt("s", TestEnv.KeyFile, TestEnv.KeyFile + ".dec"));
            // The ref overload must leave source unchanged when signing can't start.
            Assert.Equal("s", source);
        }
        finally
        {
            Environment.SetEnvironmentVariable("CRYPTOKIT_PFX", old);
        }
    }
}
