// Stand-in of the USB-key maker's CryptoKitLib COM agent: a PKCS#12 file plays the key
// (CRYPTOKIT_PFX, else ukey.pfx in the program's base directory; the PIN is its password).
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace CryptoKitLib
{
    public interface ICryptoAgent
    {
        bool SelectSignCert(string cardNo, string pin, string keyId, string cspName);
        bool SelectEncryptCert(string cardNo, string pin, string keyId, string cspName);
        string GetSignCertInfo(string name);
        string SignMsgPKCS7(string source, string hashAlg, bool flag);
        string EncryptMsgCMSEnvelope(string source, string symAlg);
        string DecryptMsgCMSEnvelope(string envelope, string cspName);
        string GetLastErrorDesc();
    }

    public class CryptoAgent : ICryptoAgent
    {
        private X509Certificate2 cert;
        private string error = string.Empty;

        public bool SelectSignCert(string cardNo, string pin, string keyId, string cspName)
        {
            cert = null;
            try
            {
                string file = Environment.GetEnvironmentVariable("CRYPTOKIT_PFX");
                if (string.IsNullOrEmpty(file))
                    file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ukey.pfx");
                X509Certificate2 c = new X509Certificate2(File.ReadAllBytes(file), pin);
                if (!c.HasPrivateKey)
                    throw new CryptographicException("The key has no private key: " + file);
                cert = c;
                return true;
            }
            catch (Exception e)
            {
                error = e.Message;
                return false;
            }
        }

        public bool SelectEncryptCert(string cardNo, string pin, string keyId, string cspName)
        {
            return SelectSignCert(cardNo, pin, keyId, cspName);
        }

        public string GetSignCertInfo(string name)
        {
            X509Certificate2 c = Selected();
            switch (name)
            {
                case "SubjectDN": return Dn(c.SubjectName);
                case "SubjectCN": return c.GetNameInfo(X509NameType.SimpleName, false);
                case "SerialNumber": return c.SerialNumber;
                case "IssuerDN": return Dn(c.IssuerName);
                case "CertTimeFrom": return c.NotBefore.ToString("yyyyMMddHHmmss");
                case "CertTimeOut": return c.NotAfter.ToString("yyyyMMddHHmmss");
                case "CertContent": return Convert.ToBase64String(c.RawData);
                default: return string.Empty;
            }
        }

        public string SignMsgPKCS7(string source, string hashAlg, bool flag)
        {
            return Keep(() =>
            {
                CmsSigner signer = new CmsSigner(Selected());
                signer.DigestAlgorithm = new Oid(hashAlg == "SHA-256" ? "2.16.840.1.101.3.4.2.1" : "1.3.14.3.2.26");
                SignedCms cms = new SignedCms(new ContentInfo(Encoding.UTF8.GetBytes(source)), flag);
                cms.ComputeSignature(signer);
                return Convert.ToBase64String(cms.Encode());
            });
        }

        public string EncryptMsgCMSEnvelope(string source, string symAlg)
        {
            return Keep(() =>
            {
                EnvelopedCms cms = new EnvelopedCms(new ContentInfo(Encoding.UTF8.GetBytes(source)), new AlgorithmIdentifier(new Oid("1.2.840.113549.3.7")));
                cms.Encrypt(new CmsRecipient(Selected()));
                return Convert.ToBase64String(cms.Encode());
            });
        }

        public string DecryptMsgCMSEnvelope(string envelope, string cspName)
        {
            return Keep(() =>
            {
                EnvelopedCms cms = new EnvelopedCms();
                cms.Decode(Convert.FromBase64String(envelope));
                cms.Decrypt(new X509Certificate2Collection(Selected()));
                return Encoding.UTF8.GetString(cms.ContentInfo.Content);
            });
        }

        public string GetLastErrorDesc()
        {
            return error;
        }

        private X509Certificate2 Selected()
        {
            if (cert == null)
            {
                error = "No certificate is selected.";
                throw new InvalidOperationException(error);
            }
            return cert;
        }

        private string Keep(Func<string> call)
        {
            try
            {
                return call();
            }
            catch (Exception e)
            {
                error = e.Message;
                throw;
            }
        }

        // The DN with CN first, as the key's agent gives it, whichever order the runtime lists it in.
        private static string Dn(X500DistinguishedName name)
        {
            string dn = name.Decode(X500DistinguishedNameFlags.None);
            return dn.StartsWith("CN=") ? dn : name.Decode(X500DistinguishedNameFlags.Reversed);
        }
    }
}
