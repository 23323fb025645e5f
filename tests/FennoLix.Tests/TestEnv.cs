using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Xunit;

// The key file and the environment are shared by every test, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Prepares the program's surroundings once: the base directory ends with a separator as it does
/// for a started program (xunit's AppDomain under Mono leaves it off), and ukey.pfx, the USB key
/// that the CryptoKitLib stand-in opens, is made with openssl.
/// </summary>
public static class TestEnv
{
    public const string Subject = "/CN=041@TestCompany@Z91460000123456789@1/OU=Organizational-2/O=CFCA TEST OCA1/C=CN";

    public static readonly string BaseDir;
    public static readonly string KeyFile;

    static TestEnv()
    {
        AppDomain domain = AppDomain.CurrentDomain;
        if (!domain.BaseDirectory.EndsWith("/") && !domain.BaseDirectory.EndsWith("\\"))
        {
            object setup = typeof(AppDomain).GetProperty("SetupInformationNoCopy", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(domain, null);
            ((AppDomainSetup)setup).ApplicationBase = domain.BaseDirectory + Path.DirectorySeparatorChar;
        }
        BaseDir = domain.BaseDirectory;
        KeyFile = Path.Combine(BaseDir, "ukey.pfx");
        if (!File.Exists(KeyFile))
        {
            string pem = Path.Combine(BaseDir, "ukey.pem");
            OpenSsl("req -x509 -newkey rsa:2048 -nodes -days 365 -subj \"" + Subject + "\" -keyout \"" + pem + "\" -out \"" + pem + ".crt\"");
            OpenSsl("pkcs12 -export -in \"" + pem + ".crt\" -inkey \"" + pem + "\" -out \"" + KeyFile + "\" -passout pass:CFCA -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1");
        }
    }

    public static void Init()
    {
    }

    private static void OpenSsl(string arguments)
    {
        ProcessStartInfo start = new ProcessStartInfo("openssl", arguments);
        start.UseShellExecute = false;
        start.RedirectStandardError = true;
        using (Process p = Process.Start(start))
        {
            string err = p.StandardError.ReadToEnd();
            p.WaitForExit();
            if (p.ExitCode != 0)
            {
                throw new InvalidOperationException("openssl " + arguments + ": " + err);
            }
        }
    }
}
