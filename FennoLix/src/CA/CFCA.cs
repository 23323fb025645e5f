/*
 * Signs, decrypts and reads certificate details through a CryptoKitLib agent bound to a fixed CSP
 * name, and encrypts or decrypts files with 3DES. Each method that uses the agent creates its own
 * agent and selects either the signing or the encryption certificate with the PIN read from the
 * "CaPin" configuration entry, so no state carries over between calls. Certificate fields are
 * copied into a CaInfo, and CaType, CaCode and CaName are cut out of the subject DN and CN.
 * Encrypt makes a random 3DES key, wraps it in a CMS envelope for the encryption certificate and
 * encrypts a file with it. Decrypt opens that envelope to get the key back and decrypts the file.
 */
using FennoLix.http;
using System;
using System.IO;
using System.Security.Cryptography;

namespace FennoLix.CA
{
    public class CFCA
    {
        /// <summary>
        /// Selects the signing certificate, fills info from it and returns a PKCS#7 signature of
        /// strSourceMessage through strMessageSignature. It returns false with err set when
        /// selection fails or the agent throws, and returns false with err left unchanged when the
        /// subject DN is empty.
        /// </summary>
        public static bool SignText(string strSourceMessage,ref string strMessageSignature,ref string err,ref CaInfo info)
        {
            CryptoKitLib.ICryptoAgent cryptoAgent = new CryptoKitLib.CryptoAgent();
            try
            {
                bool isSelectOk = false;
                string strCSPName = "CFCA FOR UKEY CSP v1.1.0";
                string strCardNo = string.Empty;
                string strPin = ConfigData.getServiceUrl("CaPin");
                string strKeyID = string.Empty;
                // Card number and key ID are passed empty, so only the PIN and the CSP name narrow
                // the selection.
                isSelectOk = cryptoAgent.SelectSignCert(strCardNo, strPin, strKeyID, strCSPName);
                if (isSelectOk)
                {
                    info.SubjectDN = cryptoAgent.GetSignCertInfo("SubjectDN");
                    // This early return leaves err untouched, and only SubjectDN has been written
                    // into info at this point.
                    if (info.SubjectDN == null || info.SubjectDN == "")
                        return false;
                    info.SubjectCN = cryptoAgent.GetSignCertInfo("SubjectCN");
                    info.SerialNumber = cryptoAgent.GetSignCertInfo("SerialNumber");
                    info.IssuerDN = cryptoAgent.GetSignCertInfo("IssuerDN");
                    info.CertTimeFrom = cryptoAgent.GetSignCertInfo("CertTimeFrom");
                    info.CertTimeOut = cryptoAgent.GetSignCertInfo("CertTimeOut");
                    info.CertContent = cryptoAgent.GetSignCertInfo("CertContent");
                    // The second comma-separated part of the DN is compared with its leading space
                    // kept, so "CN=x, OU=Individual-2, ..." gives "P". If neither value matches,
                    // CaType keeps whatever info already held. A DN with no comma makes the index
                    // throw, and the catch handles it.
                    if (info.SubjectDN.Split(',')[1] == " OU=Organizational-2")
                        info.CaType = "E";
                    else if (info.SubjectDN.Split(',')[1] == " OU=Individual-2")
                        info.CaType = "P";
                    // The CN is split on '@'. The third part, with its first character dropped,
                    // becomes CaCode, and the second part becomes CaName. For "a@Name@Z123@b" this
                    // gives CaCode "123" and CaName "Name". A CN with fewer than three parts, or
                    // an empty third part, throws and ends in the catch.
                    info.CaCode = info.SubjectCN.Split('@')[2];
                    info.CaCode = info.CaCode.Substring(1,info.CaCode.Length-1);
                    info.CaName = info.SubjectCN.Split('@')[1];
                    strMessageSignature = cryptoAgent.SignMsgPKCS7(strSourceMessage, "SHA-1", false);
                    return true;
                }
                else
                {
                    err = "证书信息读取失败！";
                    return false;
                }
            }
            catch (Exception)
            {
                // Only the first line of the agent's last error description is kept.
                err = cryptoAgent.GetLastErrorDesc().Split('\n')[0];
                return false;
            }
        }

        /// <summary>
        /// Overload that ignores the incoming message text. It replaces strSourceMessage with a
        /// freshly generated Base64 token and signs that token, so the caller gets back both the
        /// text and its signature.
        /// </summary>
        public static bool SignText(ref string strSourceMessage, ref string strMessageSignature, ref string err, ref CaInfo info)
        {
            CryptoKitLib.ICryptoAgent cryptoAgent = new CryptoKitLib.CryptoAgent();
            try
            {
                bool isSelectOk = false;
                string strCSPName = "CFCA FOR UKEY CSP v1.1.0";
                string strCardNo = string.Empty;
                string strPin = ConfigData.getServiceUrl("CaPin");
                string strKeyID = string.Empty;
                isSelectOk = cryptoAgent.SelectSignCert(strCardNo, strPin, strKeyID, strCSPName);
                if (isSelectOk)
                {
                    info.SubjectDN = cryptoAgent.GetSignCertInfo("SubjectDN");
                    if (info.SubjectDN == null || info.SubjectDN == "")
                        return false;
                    info.SubjectCN = cryptoAgent.GetSignCertInfo("SubjectCN");
                    info.SerialNumber = cryptoAgent.GetSignCertInfo("SerialNumber");
                    info.IssuerDN = cryptoAgent.GetSignCertInfo("IssuerDN");
                    info.CertTimeFrom = cryptoAgent.GetSignCertInfo("CertTimeFrom");
                    info.CertTimeOut = cryptoAgent.GetSignCertInfo("CertTimeOut");
                    info.CertContent = cryptoAgent.GetSignCertInfo("CertContent");
                    if (info.SubjectDN.Split(',')[1] == " OU=Organizational-2")
                        info.CaType = "E";
                    else if (info.SubjectDN.Split(',')[1] == " OU=Individual-2")
                        info.CaType = "P";
                    info.CaCode = info.SubjectCN.Split('@')[2];
                    info.CaCode = info.CaCode.Substring(1, info.CaCode.Length - 1);
                    info.CaName = info.SubjectCN.Split('@')[1];

                    // Three two-digit random numbers, a 14-digit timestamp and two more two-digit
                    // numbers make 24 ASCII digit characters. Their 24 bytes Base64-encode to
                    // exactly 32 characters with no padding.
                    byte[] btKey = System.Text.Encoding.Default.GetBytes(NextKeyNumber().ToString() + NextKeyNumber().ToString() + NextKeyNumber().ToString()
                        + DateTime.Now.ToString("yyyyMMddHHmmss") + NextKeyNumber().ToString() + NextKeyNumber().ToString());
                    strSourceMessage = Convert.ToBase64String(btKey);

                    strMessageSignature = cryptoAgent.SignMsgPKCS7(strSourceMessage, "SHA-1", false);
                    return true;
                }
                else
                {
                    err = "证书信息读取失败！";
                    return false;
                }
            }
            catch (Exception)
            {
                err = cryptoAgent.GetLastErrorDesc().Split('\n')[0];
                return false;
            }
        }

        /// <summary>
        /// Opens a CMS envelope from strSourceMessage after selecting the signing certificate, not
        /// the encryption one, and returns the plaintext through strMessageSignature. An empty or
        /// null result gives false without setting err.
        /// </summary>
        public static bool unSignText(string strSourceMessage, ref string strMessageSignature, ref string err,ref CaInfo info)
        {
            CryptoKitLib.ICryptoAgent cryptoAgent = new CryptoKitLib.CryptoAgent();
            try
            {
                bool isSelectOk = false;
                string strCSPName = "CFCA FOR UKEY CSP v1.1.0";
                string strCardNo = string.Empty;
                string strPin = ConfigData.getServiceUrl("CaPin");
                string strKeyID = string.Empty;
                isSelectOk = cryptoAgent.SelectSignCert(strCardNo, strPin, strKeyID, strCSPName);
                if (isSelectOk)
                {
                    info.SubjectDN = cryptoAgent.GetSignCertInfo("SubjectDN");
                    if (info.SubjectDN == null || info.SubjectDN == "")
                        return false;
                    info.SubjectCN = cryptoAgent.GetSignCertInfo("SubjectCN");
                    info.SerialNumber = cryptoAgent.GetSignCertInfo("SerialNumber");
                    info.IssuerDN = cryptoAgent.GetSignCertInfo("IssuerDN");
                    info.CertTimeFrom = cryptoAgent.GetSignCertInfo("CertTimeFrom");
                    info.CertTimeOut = cryptoAgent.GetSignCertInfo("CertTimeOut");
                    info.CertContent = cryptoAgent.GetSignCertInfo("CertContent");
                    if (info.SubjectDN.Split(',')[1] == " OU=Organizational-2")
                        info.CaType = "E";
                    else if (info.SubjectDN.Split(',')[1] == " OU=Individual-2")
                        info.CaType = "P";
                    info.CaCode = info.SubjectCN.Split('@')[2];
                    info.CaCode = info.CaCode.Substring(1, info.CaCode.Length - 1);
                    info.CaName = info.SubjectCN.Split('@')[1];
                    strMessageSignature = cryptoAgent.DecryptMsgCMSEnvelope(strSourceMessage, strCSPName);
                    if (strMessageSignature != null && strMessageSignature != "")
                        return true;
                    else
                        return false;
                }
                else
                {
                    err = "证书信息读取失败！";
                    return false;
                }
            }
            catch (Exception)
            {
                err = cryptoAgent.GetLastErrorDesc().Split('\n')[0];
                return false;
            }
        }

        /// <summary>
        /// Returns a new CaInfo for the signing certificate, or null. A failed selection or an
        /// empty DN returns null without touching err; only an exception sets err.
        /// </summary>
        public static CaInfo GetSignCertInfo(ref string err)
        {
            CryptoKitLib.ICryptoAgent cryptoAgent = new CryptoKitLib.CryptoAgent();
            try
            {
                bool isSelectOk = false;
                string strCSPName = "CFCA FOR UKEY CSP v1.1.0";
                string strCardNo = string.Empty;
                string strPin = ConfigData.getServiceUrl("CaPin");
                string strKeyID = string.Empty;
                isSelectOk = cryptoAgent.SelectSignCert(strCardNo, strPin, strKeyID, strCSPName);
                if (isSelectOk)
                {
                    CaInfo info = new CaInfo();
                    info.SubjectDN = cryptoAgent.GetSignCertInfo("SubjectDN");
                    if (info.SubjectDN == null || info.SubjectDN == "")
                        return null;
                    info.SubjectCN = cryptoAgent.GetSignCertInfo("SubjectCN");
                    info.SerialNumber = cryptoAgent.GetSignCertInfo("SerialNumber");
                    info.IssuerDN = cryptoAgent.GetSignCertInfo("IssuerDN");
                    info.CertTimeFrom = cryptoAgent.GetSignCertInfo("CertTimeFrom");
                    info.CertTimeOut = cryptoAgent.GetSignCertInfo("CertTimeOut");
                    info.CertContent = cryptoAgent.GetSignCertInfo("CertContent");
                    if (info.SubjectDN.Split(',')[1] == " OU=Organizational-2")
                        info.CaType = "E";
                    else if (info.SubjectDN.Split(',')[1] == " OU=Individual-2")
                        info.CaType = "P";
                    info.CaCode = info.SubjectCN.Split('@')[2];
                    info.CaCode = info.CaCode.Substring(1, info.CaCode.Length - 1);
                    info.CaName = info.SubjectCN.Split('@')[1];
                    return info;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception)
            {
                err = cryptoAgent.GetLastErrorDesc().Split('\n')[0];
                return null;
            }
        }

        /// <summary>
        /// Generates a 3DES key and hands it back Base64-encoded through strKey, along with a CMS
        /// envelope of that string through sealmessage, then encrypts the source file into the
        /// destination file with the raw key. Any failure returns false. strKey may already be set
        /// even when false is returned.
        /// </summary>
        public static bool Encrypt(string strSymSourceFile, string strSymEncryptFile,ref string strKey,ref string sealmessage)
        {
            try
            {
                CryptoKitLib.ICryptoAgent cryptoAgent = new CryptoKitLib.CryptoAgent();
                bool isSelectOk = false;
                string strCSPName = "CFCA FOR UKEY CSP v1.1.0";
                string strCardNo = string.Empty;
                string strPin = ConfigData.getServiceUrl("CaPin");
                string strKeyID = string.Empty;
                byte[] btKey;
                using (TripleDESCryptoServiceProvider keyProvider = new TripleDESCryptoServiceProvider())
                {
                    // 192 bits gives a three-key 3DES key of 24 bytes.
                    keyProvider.KeySize = 192;
                    keyProvider.GenerateKey();
                    btKey = keyProvider.Key;
                }
                strKey = Convert.ToBase64String(btKey);
                string strHashAlg = "SHA-256";
                // The selection result is overwritten before it is read. Whether this step
                // succeeded is judged only by the signature that follows.
                isSelectOk = cryptoAgent.SelectSignCert(strCardNo, strPin, strKeyID, strCSPName);
                sealmessage = cryptoAgent.SignMsgPKCS7(strKey, strHashAlg, false);
                if (sealmessage != null && sealmessage != string.Empty && sealmessage != "")
                {
                    isSelectOk = cryptoAgent.SelectEncryptCert(strCardNo, strPin, strKeyID, strCSPName);
                    if (isSelectOk)
                    {
                        // Envelopes the Base64 key text, not the raw bytes, for the selected
                        // encryption certificate. Decrypt expects exactly this value as its
                        // sealmessage.
                        sealmessage = cryptoAgent.EncryptMsgCMSEnvelope(strKey, "3DES");
                        if (sealmessage != null && sealmessage != string.Empty && sealmessage != "")
                            return EncryptFile(btKey, strSymSourceFile, strSymEncryptFile);
                        else
                            return false;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                // There is no error output, so the cause of any failure is lost to the caller.
                return false;
            }
        }

        /// <summary>
        /// Returns a cryptographically random value from 10 to 98, so it always has two digits. For
        /// example, a random uint of 100 gives 100 % 89 = 11, and the method returns 21.
        /// </summary>
        private static int NextKeyNumber()
        {
            byte[] buffer = new byte[4];
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
                rng.GetBytes(buffer);
            return 10 + (int)(BitConverter.ToUInt32(buffer, 0) % 89);
        }

        /// <summary>
        /// Reverses Encrypt. It selects the encryption certificate, opens sealmessage to recover
        /// the Base64 key text, decodes it and decrypts the file. Text that is not valid Base64
        /// throws a FormatException, which is caught and returned as false.
        /// </summary>
        public static bool Decrypt(string sealmessage, string strSymSourceFile, string strSymDecryptFile)
        {
            try
            {
                CryptoKitLib.ICryptoAgent cryptoAgent = new CryptoKitLib.CryptoAgent();
                bool isSelectOk = false;
                string strCSPName = "CFCA FOR UKEY CSP v1.1.0";
                string strCardNo = string.Empty;
                string strPin = ConfigData.getServiceUrl("CaPin");
                string strKeyID = string.Empty;
                // The envelope was made for the encryption certificate, so that certificate is the
                // one selected here.
                isSelectOk = cryptoAgent.SelectEncryptCert(strCardNo, strPin, strKeyID, strCSPName);
                if (isSelectOk)
                {
                    string strKey = cryptoAgent.DecryptMsgCMSEnvelope(sealmessage, strCSPName);
                    if (strKey != null && strKey != "")
                    {
                        byte[] btKey = Convert.FromBase64String(strKey);
                        return DecryptFile(btKey, strSymSourceFile, strSymDecryptFile);
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Encrypts sourceFile into destFile with 3DES in ECB mode and PKCS7 padding; ECB uses no
        /// IV, so only the key is needed to decrypt. A missing source throws FileNotFoundException
        /// from outside the try, which Encrypt's own catch turns into false. Other failures return
        /// false after destFile has already been created or truncated.
        /// </summary>
        public static bool EncryptFile(byte[] btKey, string sourceFile, string destFile)
        {
            if (!File.Exists(sourceFile))
                throw new FileNotFoundException("指定的文件路径不存在！", sourceFile);
            TripleDESCryptoServiceProvider desProvider = new TripleDESCryptoServiceProvider();
            desProvider.Key = btKey;
            desProvider.Mode = CipherMode.ECB;
            desProvider.Padding = PaddingMode.PKCS7;

            // FileMode.Create truncates an existing destination before anything is read.
            using (FileStream dest = new FileStream(destFile, FileMode.Create, FileAccess.Write))
            {
                try
                {
                    using (CryptoStream cryStream = new CryptoStream(dest, desProvider.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        FileStream source = new FileStream(sourceFile, FileMode.Open);
                        byte[] btBuffer = new byte[2048];
                        while (source.Position < source.Length)
                        {
                            // A tail of exactly 2048 bytes falls to the else branch, which writes
                            // the same bytes. A 5000-byte file is written as 2048, then 2048, then
                            // 904 bytes.
                            if (source.Length - source.Position > btBuffer.Length)
                            {
                                source.Read(btBuffer, 0, btBuffer.Length);
                                cryStream.Write(btBuffer, 0, btBuffer.Length);
                            }

                            else
                            {
                                int lastRead = Convert.ToInt32(source.Length - source.Position);
                                source.Read(btBuffer, 0, lastRead);
                                cryStream.Write(btBuffer, 0, lastRead);
                            }
                        }
                        // Padding is added here, which rounds the output up to the next multiple
                        // of 8. A length that is already a multiple of 8 gains one full block, so
                        // 5000 bytes become 5008.
                        cryStream.FlushFinalBlock();
                        source.Close();
                        return true;
                    }
                }
                catch (Exception)
                {
                    return false;
                }
                finally
                {
                    // dest is also disposed by the using block and by the CryptoStream; closing it
                    // again has no further effect.
                    dest.Close();
                }
            }
        }

        /// <summary>
        /// Mirrors EncryptFile with the decryptor and the same key, mode and padding. A wrong key
        /// or corrupt input usually fails the padding check at FlushFinalBlock, which returns false
        /// and leaves a partly written decryFile behind.
        /// </summary>
        public static bool DecryptFile(byte[] btKey, string sourceFile, string decryFile)
        {
            if (!File.Exists(sourceFile))
                throw new FileNotFoundException("指定的文件路径不存在！", sourceFile);
            TripleDESCryptoServiceProvider desProvider = new TripleDESCryptoServiceProvider();
            desProvider.Key = btKey;
            desProvider.Mode = CipherMode.ECB;
            desProvider.Padding = PaddingMode.PKCS7;

            // The output file is created or truncated before any decryption is attempted.
            using (FileStream dest = new FileStream(decryFile, FileMode.Create, FileAccess.Write))
            {
                try
                {
                    using (CryptoStream cryStream = new CryptoStream(dest, desProvider.CreateDecryptor(), CryptoStreamMode.Write))
                    using (FileStream source = new FileStream(sourceFile, FileMode.Open))
                    {
                        byte[] btBuffer = new byte[2048];
                        while (source.Position < source.Length)
                        {
                            // Unlike EncryptFile, a tail of exactly 2048 bytes takes this branch.
                            // The bytes written are the same either way.
                            if (source.Length - source.Position >= btBuffer.Length)
                            {
                                source.Read(btBuffer, 0, btBuffer.Length);
                                cryStream.Write(btBuffer, 0, btBuffer.Length);
                            }

                            else
                            {
                                int lastRead = Convert.ToInt32(source.Length - source.Position);
                                source.Read(btBuffer, 0, lastRead);
                                cryStream.Write(btBuffer, 0, lastRead);
                            }
                        }

                        // Strips the PKCS7 padding, so a 5008-byte ciphertext yields 5000 bytes. A
                        // ciphertext whose length is not a multiple of 8 throws here and ends in
                        // the catch.
                        cryStream.FlushFinalBlock();
                        cryStream.Close();
                        return true;
                    }
                }
                catch (Exception)
                {
                    return false;
                }
                finally
                {
                    dest.Close();
                }
            }
        }
    }
}
