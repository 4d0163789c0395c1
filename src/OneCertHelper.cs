/*
 * Signs, verifies, seals and opens digital envelopes, and reads certificate details through two
 * certificate back ends: the methods ending in New call GGZYCrypt.CryptApi directly, while the
 * others find a certreqLib.CertificateX through GetCertX and call its methods. The SOF_ methods
 * report the outcome in a ReturnModel (Status, ErrorCode, ErrorMsg, Result); the plain ones return
 * a bare string or int and turn any exception into a default value. Certificate lookup either
 * wraps a Base64 certificate supplied by the caller, or loads certificates from the device and
 * filters them. When more than one certificate remains it shows a selection dialog, and it refuses
 * a certificate whose expiry time has passed. GetCertInfoModel and GetCertInfoModelNew turn the
 * chosen certificate into the CertInfoModel returned to callers, and no state is kept between
 * calls.
 */
using HD_GETDEVID_JHLib;
using Newtonsoft.Json;
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace ZaldaTo
{
    internal static class OneCertHelper
    {
        /// <summary>
        /// Supplies the owner window handle for the certificate selection dialogs in GetCertXNew
        /// and GetCertX, so each dialog is owned by whichever window has focus when it opens.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        /// <summary>
        /// 使用数据电文证书进行签名
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static string PKCS1StringNew(SOF_Pkcs1StringParam model)
        {
            // Signs model.data with the crypto API's own key; no other field of the model is read.
            // An empty string means the API returned nothing or an exception was thrown.
            string signdata = "";
            try
            {
                GGZYCrypt.CryptApi ggzyApi = new GGZYCrypt.CryptApi();
                signdata = ggzyApi.GGZY_SignData(model.data);//数字签名
            }
            catch (Exception ex)
            {

            }
            return signdata;
        }

        /// <summary>
        /// 数字签名
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static string PKCS1String(SOF_Pkcs1StringParam model)
        {
            // Asks GetCertX for a signing certificate (keyUsage 32), either from model.cert or by
            // scanning the device, then signs model.data with a SHA-1 digest. No certificate, a
            // cancelled selection, an expired certificate or any exception all return an empty
            // string.
            string signdata = "";
            try
            {
                SOF_GetCertInfoParam certModel = new SOF_GetCertInfoParam();
                if (!string.IsNullOrEmpty(model.cert))
                {
                    certModel.cert = model.cert;
                }
                //keyUsage = null: 任意证书
                //keyUsage = '16': 签名和加密证书
                //keyUsage = '32': 签名证书
                //keyUsage = '64': 加解密证书
                certModel.keyUsage = "32";
                string message = "";
                certreqLib.CertificateX certX = GetCertX(certModel, ref message);
                if (certX != null)
                {
                    CertInfoModel certInfoModel = GetCertInfoModel(certX);
                    certX.DefaultP1Digest = "sha1";
                    signdata = certX.PKCS1String(model.data);//数字签名
                }
            }
            catch (Exception ex)
            {

            }
            return signdata;
        }

        /// <summary>
        /// 信封加密（保密性）,返回信封
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static int ExtSealFileNew(SOF_ExtSealFileParam model)
        {
            // Returns 0 only when GGZY_EncryptFile reports true; empty paths, a false result or an
            // exception all return -1, so the caller cannot tell the failures apart.
            int result = -1;
            try
            {
                if (!string.IsNullOrEmpty(model.srcFile) && !string.IsNullOrEmpty(model.dstFile))
                {
                    GGZYCrypt.CryptApi ggzyApi = new GGZYCrypt.CryptApi();

                    SOF_GetCertInfoParam certModel = new SOF_GetCertInfoParam();
                    if (!string.IsNullOrEmpty(model.encCertData))
                    {
                        certModel.cert = model.encCertData;//数字信封
                    }
                    else
                    {
                        // Without a caller-supplied envelope certificate, the encryption
                        // certificate read from the key is used as the recipient.
                        certModel.cert = ggzyApi.GGZY_GetCert((int)SOF_CERT_TYPE.SOF_ENCCERT);
                    }

                    bool resultB = ggzyApi.GGZY_EncryptFile(certModel.cert, model.srcFile, model.dstFile);
                    if (resultB)
                    {
                        result = 0;
                    }
                }
            }
            catch (Exception ex)
            {

            }

            return result;
        }

        /// <summary>
        /// 信封加密（保密性）,返回信封
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static int ExtSealFile(SOF_ExtSealFileParam model)
        {
            // Returns the raw code from certX.ExtSealFile when a certificate is found, so values
            // other than 0 and -1 can reach the caller. -1 is kept for empty paths, no certificate
            // or an exception.
            int result = -1;
            try
            {
                if (!string.IsNullOrEmpty(model.srcFile) && !string.IsNullOrEmpty(model.dstFile))
                {
                    SOF_GetCertInfoParam certModel = new SOF_GetCertInfoParam();
                    if (!string.IsNullOrEmpty(model.encCertData))
                    {
                        certModel.cert = model.encCertData;//数字信封
                    }
                    //keyUsage = null: 任意证书
                    //keyUsage = '16': 签名和加密证书
                    //keyUsage = '32': 签名证书
                    //keyUsage = '64': 加解密证书
                    certModel.keyUsage = "16";
                    string message = "";
                    // keyUsage 16 makes GetCertX scan for a certificate that both signs and
                    // encrypts. When encCertData is supplied it is wrapped directly, with no
                    // device scan, no filter and no expiry check.
                    certreqLib.CertificateX certX = GetCertX(certModel, ref message);

                    if (certX != null)
                    {
                        CertInfoModel certInfoModel = GetCertInfoModel(certX);
                        //使用国密算法生成数字信封
                        certX.DefaultCipher = "sm4-cbc";
                        result = certX.ExtSealFile(model.srcFile, model.dstFile);
                    }
                }
            }
            catch (Exception ex)
            {

            }

            return result;
        }

        /// <summary>
        /// 信封解密（保密性）
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static string EnvOpenNew(SOF_EnvOpenParam model)
        {
            // Returns whatever GGZY_DecryptData returns for model.data. Empty data or an exception
            // gives an empty string, and encCertData is never read.
            string result = "";
            try
            {
                if (!string.IsNullOrEmpty(model.data))
                {
                    GGZYCrypt.CryptApi ggzyApi = new GGZYCrypt.CryptApi();
                    result = ggzyApi.GGZY_DecryptData(model.data);
                }
            }
            catch (Exception ex)
            {

            }
            return result;
        }

        /// <summary>
        /// 信封解密（保密性）
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static string EnvOpen(SOF_EnvOpenParam model)
        {
            // Finds a keyUsage 16 certificate through GetCertX and returns the output of
            // certX.EnvOpen. Empty data, no certificate, a cancelled selection or an exception all
            // give an empty string. Unlike SOF_ExtOpen, no DefaultCipher is assigned before
            // opening.
            string result = "";
            try
            {
                if (!string.IsNullOrEmpty(model.data))
                {
                    SOF_GetCertInfoParam certModel = new SOF_GetCertInfoParam();
                    if (!string.IsNullOrEmpty(model.encCertData))
                    {
                        certModel.cert = model.encCertData;//数字信封
                    }
                    //keyUsage = null: 任意证书
                    //keyUsage = '16': 签名和加密证书
                    //keyUsage = '32': 签名证书
                    //keyUsage = '64': 加解密证书
                    certModel.keyUsage = "16";
                    string message = "";
                    certreqLib.CertificateX certX = GetCertX(certModel, ref message);
                    if (certX != null)
                    {
                        CertInfoModel certInfoModel = GetCertInfoModel(certX);
                        result = certX.EnvOpen(model.data);
                    }

                }

            }
            catch (Exception ex)
            {

            }
            return result;
        }

        /// <summary>
        /// 文件加密,数字信封国标，支持同时包含2.0和3.0的证书
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static ReturnModel SOF_ExtSealFileNew(SOF_ExtSealFileParam model)
        {
            // The new ReturnModel starts with Status 0, ErrorCode 404 and an empty ErrorMsg, so
            // every early exit below reports failure with those defaults plus a message.
            ReturnModel xmlResult = new ReturnModel();
            try
            {
                // Both paths are required. A missing path skips encryption altogether and only
                // sets the message.
                if (!string.IsNullOrEmpty(model.srcFile) && !string.IsNullOrEmpty(model.dstFile))
                {
                    GGZYCrypt.CryptApi ggzyApi = new GGZYCrypt.CryptApi();

                    SOF_GetCertInfoParam certModel = new SOF_GetCertInfoParam();
                    if (!string.IsNullOrEmpty(model.encCertData))
                    {
                        certModel.cert = model.encCertData;//数字信封
                    }
                    else
                    {
                        certModel.cert = ggzyApi.GGZY_GetCert((int)SOF_CERT_TYPE.SOF_ENCCERT);
                    }

                    bool result = ggzyApi.GGZY_EncryptFile(certModel.cert, model.srcFile, model.dstFile);
                    if (!result)
                    {
                        xmlResult.ErrorMsg = "加密失败";
                    }
                    else
                    {
                        xmlResult.Status = 1;
                        xmlResult.ErrorCode = (int)SOF_ERROR.SOF_OK;
                        // On success Result carries the Base64 certificate the file was sealed
                        // with, whether the caller supplied it or it was read from the key.
                        xmlResult.Result = certModel.cert;
                    }
                }
                else
                {
                    xmlResult.ErrorMsg = "待加密文件和加密后文件路径不能为空！";
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("SOF_ExtSealFile:{0}", ex.Message);
                xmlResult.ErrorMsg = ex.Message;
            }

            return xmlResult;
        }

        /// <summary>
        /// 文件加密,数字信封国标，支持同时包含2.0和3.0的证书
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static ReturnModel SOF_ExtSealFile(SOF_ExtSealFileParam model)
        {
            ReturnModel xmlResult = new ReturnModel();
            try
            {
                // Same path check as SOF_ExtSealFileNew, but the certificate comes from GetCertX
                // rather than from the crypto API.
                if (!string.IsNullOrEmpty(model.srcFile) && !string.IsNullOrEmpty(model.dstFile))
                {
                    SOF_GetCertInfoParam certModel = new SOF_GetCertInfoParam();
                    if (!string.IsNullOrEmpty(model.encCertData))
                    {
                        certModel.cert = model.encCertData;//数字信封
                    }
                    //keyUsage = null: 任意证书
                    //keyUsage = '16': 签名和加密证书
                    //keyUsage = '32': 签名证书
                    //keyUsage = '64': 加解密证书
                    certModel.keyUsage = "16";
                    string message = "";
                    certreqLib.CertificateX certX = GetCertX(certModel, ref message);
                    // The lookup message is copied before the null check. When no certificate is
                    // found, ErrorMsg says why (none found, expired, not selected, or the
                    // exception text) while Status stays 0.
                    xmlResult.ErrorMsg = message;
                    if (certX != null)
                    {
                        CertInfoModel certInfoModel = GetCertInfoModel(certX);
                        //使用国密算法生成数字信封
                        certX.DefaultCipher = "sm4-cbc";
                        int result = certX.ExtSealFile(model.srcFile, model.dstFile);

                        // Any code other than SOF_OK counts as failure, and the certificate
                        // object's errorstring replaces the lookup message.
                        if (result != (int)SOF_ERROR.SOF_OK)
                        {
                            xmlResult.ErrorMsg = certX.errorstring;
                        }
                        else
                        {
                            xmlResult.Status = 1;
                            xmlResult.ErrorCode = (int)SOF_ERROR.SOF_OK;
                            // Result is the Content of the sealing certificate, taken from the
                            // CertInfoModel built before sealing, not the sealed file.
                            xmlResult.Result = certInfoModel.Content;
                        }
                    }
                }
                else
                {
                    xmlResult.ErrorMsg = "待加密文件和加密后文件路径不能为空！";
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("SOF_ExtSealFile:{0}", ex.Message);
                xmlResult.ErrorMsg = ex.Message;
            }

            return xmlResult;
        }
        /// <summary>
        /// 信封解密,数字信封国标
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static ReturnModel SOF_ExtOpen(SOF_EnvOpenParam model)
        {
            ReturnModel xmlResult = new ReturnModel();
            try
            {
                // Empty cipher text is rejected before any certificate lookup, so no dialog is
                // shown for it.
                if (!string.IsNullOrEmpty(model.data))
                {
                    SOF_GetCertInfoParam certModel = new SOF_GetCertInfoParam();
                    if (!string.IsNullOrEmpty(model.encCertData))
                    {
                        certModel.cert = model.encCertData;//数字信封
                    }
                    //keyUsage = null: 任意证书
                    //keyUsage = '16': 签名和加密证书
                    //keyUsage = '32': 签名证书
                    //keyUsage = '64': 加解密证书
                    certModel.keyUsage = "16";
                    string message = "";
                    certreqLib.CertificateX certX = GetCertX(certModel, ref message);
                    xmlResult.ErrorMsg = message;
                    if (certX != null)
                    {

                        CertInfoModel certInfoModel = GetCertInfoModel(certX);
                        certX.DefaultCipher = "sm4-cbc";
                        // The string returned by EnvOpen is the result. An empty string counts as
                        // failure and errorstring is reported; anything else becomes Result with
                        // Status 1.
                        string filepath = certX.EnvOpen(model.data);
                        if (string.IsNullOrEmpty(filepath))
                        {
                            xmlResult.ErrorMsg = certX.errorstring;
                        }
                        else
                        {
                            xmlResult.Status = 1;
                            xmlResult.ErrorCode = (int)SOF_ERROR.SOF_OK;
                            xmlResult.Result = filepath;
                        }
                    }
                }
                else
                {
                    xmlResult.ErrorMsg = "密文不能为空！";
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("SOF_ExtSealFile:{0}", ex.Message);
                xmlResult.ErrorMsg = ex.Message;
            }

            return xmlResult;
        }

        /// <summary>
        /// 信封解密,数字信封国标
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static ReturnModel SOF_ExtOpenNew(SOF_EnvOpenParam model)
        {
            ReturnModel xmlResult = new ReturnModel();
            try
            {
                if (!string.IsNullOrEmpty(model.data))
                {
                    GGZYCrypt.CryptApi ggzyApi = new GGZYCrypt.CryptApi();
                    // The crypto API signals failure only with an empty string, so the message is
                    // fixed text rather than a library error.
                    string filepath = ggzyApi.GGZY_DecryptData(model.data);
                    if (string.IsNullOrEmpty(filepath))
                    {
                        xmlResult.ErrorMsg = "解密失败";
                    }
                    else
                    {
                        xmlResult.Status = 1;
                        xmlResult.ErrorCode = (int)SOF_ERROR.SOF_OK;
                        xmlResult.Result = filepath;
                    }
                }
                else
                {
                    xmlResult.ErrorMsg = "密文不能为空！";
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("SOF_ExtSealFile:{0}", ex.Message);
                xmlResult.ErrorMsg = ex.Message;
            }
            return xmlResult;
        }

        /// <summary>
        /// Base64编码
        /// </summary>
        /// <param name="code_type">编码类型</param>
        /// <param name="code">编码内容</param>
        /// <returns></returns>
        private static string EncodeBase64(string code_type, string code)
        {
            string encode = "";
            // The encoding lookup and GetBytes run outside the try, so an unknown encoding name or
            // null input throws to the caller; the fallback to the raw text covers only the Base64
            // step. Example: ("utf-8", "ab") gives the bytes 0x61 0x62 and returns "YWI=".
            byte[] bytes = Encoding.GetEncoding(code_type).GetBytes(code);
            try
            {
                encode = Convert.ToBase64String(bytes);
            }
            catch
            {
                encode = code;
            }
            return encode;
        }

        /// <summary>
        /// 验证pkcs1格式数字签名
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static int PKCS1VerifyNew(Pkcs1InfoModel model)
        {
            //验证签名 0-验签成功其他-验签失败。
            int verifyResult = -1;
            try
            {
                SOF_GetCertInfoParam certModel = new SOF_GetCertInfoParam();
                // An empty certData leaves cert null, and that null is passed on to the crypto API
                // unchanged.
                if (!string.IsNullOrEmpty(model.certData))
                {
                    certModel.cert = model.certData;
                }
                GGZYCrypt.CryptApi ggzyApi = new GGZYCrypt.CryptApi();
                // Arguments go in the order certificate, original text, signature; the model's
                // singData field holds the signature. srcData is passed as given, with none of the
                // Base64 step used in PKCS1Verify.
                bool result = ggzyApi.GGZY_VerifySignData(certModel.cert, model.srcData, model.singData);
                if (result)
                {
                    // Returns 0 only for a true result; a false result or an exception keeps -1.
                    verifyResult = 0;
                }
            }
            catch (Exception ex)
            {

            }

            return verifyResult;
        }

        /// <summary>
        /// 验证pkcs1格式数字签名取消
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static int PKCS1Verify(Pkcs1InfoModel model)
        {
            //验证签名 0-验签成功其他-验签失败。
            int verifyResult = -1;
            try
            {
                SOF_GetCertInfoParam certModel = new SOF_GetCertInfoParam();
                if (!string.IsNullOrEmpty(model.certData))
                {
                    certModel.cert = model.certData;
                }
                //keyUsage = null: 任意证书
                //keyUsage = '16': 签名和加密证书
                //keyUsage = '32': 签名证书
                //keyUsage = '64': 加解密证书
                certModel.keyUsage = "32";
                string message = "";
                // A model without certData makes GetCertX scan the device for a signing
                // certificate. Verification then uses the local key's certificate and may show the
                // selection dialog.
                certreqLib.CertificateX certX = GetCertX(certModel, ref message);
                if (certX != null)
                {
                    // certX.PKCS1Verify receives Base64 of the UTF-8 bytes of srcData, not the
                    // text itself; for example, "ab" is passed as "YWI=". Its code is returned as
                    // is, and -1 is kept for no certificate or an exception.
                    string srcData = EncodeBase64("utf-8", model.srcData);
                    verifyResult = certX.PKCS1Verify(model.singData, srcData);
                }
            }
            catch (Exception ex)
            {
            }

            return verifyResult;
        }

        /// <summary>
        /// 数字签名-签名的数据不需要网页再之前进行base64编码
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static ReturnModel SOF_Pkcs1StringNew(SOF_Pkcs1StringParam model)
        {
            ReturnModel xmlResult = new ReturnModel();
            try
            {
                // ErrorMsg already starts empty from the constructor, so this assignment changes
                // nothing on a new model.
                xmlResult.ErrorMsg = "";
                GGZYCrypt.CryptApi ggzyApi = new GGZYCrypt.CryptApi();

                //数字签名（通过ggzyApi.GGZY_GetCert(0)获取的证书）
                string signData = ggzyApi.GGZY_SignData(model.data);
                // An empty signature is the only failure signal from GGZY_SignData, and it is
                // reported with a fixed message.
                if (string.IsNullOrEmpty(signData))
                {
                    xmlResult.ErrorMsg = "签名失败";
                }
                else
                {
                    // After a successful signature, the signing certificate and the key serial are
                    // read from the key. The returned CertInfoModel describes that certificate and
                    // carries the signature in SignData.
                    string sCert = ggzyApi.GGZY_GetCert((int)SOF_CERT_TYPE.SOF_SIGNCERT);
                    string sDeviceSN = ggzyApi.GGZY_GetKeySN();
                    CertInfoModel signCertModel = GetCertInfoModelNew(sCert, sDeviceSN);
                    signCertModel.SignData = signData;
                    xmlResult.Status = 1;
                    xmlResult.ErrorCode = (int)SOF_ERROR.SOF_OK;
                    xmlResult.Result = signCertModel;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("SOF_Pkcs1String:{0}", ex.Message);
                xmlResult.ErrorMsg = ex.Message;
            }

            return xmlResult;
        }

        /// <summary>
        /// 数字签名-签名的数据不需要网页再之前进行base64编码
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static ReturnModel SOF_Pkcs1String(SOF_Pkcs1StringParam model)
        {
            ReturnModel xmlResult = new ReturnModel();
            try
            {
                SOF_GetCertInfoParam certModel = new SOF_GetCertInfoParam();
                if (!string.IsNullOrEmpty(model.cert))
                {
                    certModel.cert = model.cert;
                }
                //keyUsage = null: 任意证书
                //keyUsage = '16': 签名和加密证书
                //keyUsage = '32': 签名证书
                //keyUsage = '64': 加解密证书
                certModel.keyUsage = "32";
                string message = "";
                certreqLib.CertificateX certX = GetCertX(certModel, ref message);
                if (certX != null)
                {
                    // The PIN dialog runs after the lookup and before signing, and only when a
                    // certificate was found; its return value is not read.
                    certX.VerifyPINDialog();
                }
                xmlResult.ErrorMsg = message;
                if (certX != null)
                {
                    // The CertInfoModel is built before signing and then receives the signature in
                    // SignData, so Result holds the certificate details and the signature
                    // together.
                    CertInfoModel certInfoModel = GetCertInfoModel(certX);
                    certX.DefaultP1Digest = "sha1";
                    string certInfo = certX.PKCS1String(model.data);//数字签名
                    if (string.IsNullOrEmpty(certInfo))
                    {
                        xmlResult.ErrorMsg = certX.errorstring;
                    }
                    else
                    {
                        certInfoModel.SignData = certInfo;
                        xmlResult.Status = 1;
                        xmlResult.ErrorCode = (int)SOF_ERROR.SOF_OK;
                        xmlResult.Result = certInfoModel;
                    }

                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("SOF_Pkcs1String:{0}", ex.Message);
                xmlResult.ErrorMsg = ex.Message;
            }

            return xmlResult;
        }

        /// <summary>
        /// Wraps GetCertXNew in a ReturnModel. A non-null model means success; otherwise ErrorMsg
        /// holds the lookup message, and exception text becomes the message.
        /// </summary>
        public static ReturnModel SOF_GetCertInfoNew(SOF_GetCertInfoParam model)
        {
            ReturnModel xmlResult = new ReturnModel();
            try
            {
                string message = "";
                CertInfoModel certInfoModel = GetCertXNew(model, ref message);
                if (certInfoModel != null)
                {
                    xmlResult.Status = 1;
                    xmlResult.ErrorCode = (int)SOF_ERROR.SOF_OK;
                    xmlResult.Result = certInfoModel;
                }
                else
                {
                    xmlResult.ErrorMsg = message;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("SOF_GetCertInfo:{0}", ex.Message);
                xmlResult.ErrorMsg = ex.Message;
            }

            return xmlResult;
        }

        /// <summary>
        /// Wraps GetCertX. ErrorMsg always receives the lookup message, even on success, and a
        /// found certificate is converted with GetCertInfoModel.
        /// </summary>
        public static ReturnModel SOF_GetCertInfo(SOF_GetCertInfoParam model)
        {
            ReturnModel xmlResult = new ReturnModel();
            try
            {
                string message = "";
                certreqLib.CertificateX cert = GetCertX(model, ref message);
                xmlResult.ErrorMsg = message;
                if (cert != null)
                {
                    CertInfoModel certInfoModel = GetCertInfoModel(cert);
                    xmlResult.Status = 1;
                    xmlResult.ErrorCode = (int)SOF_ERROR.SOF_OK;
                    xmlResult.Result = certInfoModel;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("SOF_GetCertInfo:{0}", ex.Message);
                xmlResult.ErrorMsg = ex.Message;
            }

            return xmlResult;
        }

        /// <summary>
        /// Returns the result of GetCertXNew directly, which is null when the lookup fails; the
        /// lookup message is discarded.
        /// </summary>
        public static CertInfoModel GetCertInfoNew(SOF_GetCertInfoParam model)
        {
            CertInfoModel certInfoModel = new CertInfoModel();
            try
            {
                string message = "";
                certInfoModel = GetCertXNew(model, ref message);
            }
            catch (Exception ex)
            {

            }



            return certInfoModel;
        }

        /// <summary>
        /// Returns null when GetCertX finds no certificate. An exception from GetCertInfoModel
        /// leaves the empty model created first, so callers can get an instance with every field
        /// unset.
        /// </summary>
        public static CertInfoModel GetCertInfo(SOF_GetCertInfoParam model)
        {
            CertInfoModel certInfoModel = new CertInfoModel();
            try
            {
                string message = "";
                certreqLib.CertificateX cert = GetCertX(model, ref message);
                if (cert != null)
                {
                    certInfoModel = GetCertInfoModel(cert);
                }
                else
                {
                    certInfoModel = null;
                }
            }
            catch (Exception ex)
            {

            }



            return certInfoModel;
        }

        /// <summary>
        /// Returns the element at index, or an empty string when index is past the end. A negative
        /// index or a null array throws inside the try and also gives "". Example: for ["a","b"],
        /// index 1 gives "b" and index 2 gives "".
        /// </summary>
        private static string GetArrAt(string[] strArr, int index)
        {
            string result = "";
            try
            {
                if (strArr.Length - 1 < index)
                {
                    return "";
                }

                result = strArr[index];
            }
            catch (Exception er)
            {

                result = "";
            }

            return result;
        }

        /// <summary>
        /// Returns inStr from begin, taking length characters when length is positive and the rest
        /// otherwise. Null or empty input gives "", a begin past the end returns the whole input,
        /// and a range running past the end throws and gives "". Example: ("X123", 1, 0) gives
        /// "123" and ("X123", 0, 1) gives "X".
        /// </summary>
        private static string GetSubStr(string inStr, int begin, int length)
        {
            string result = "";
            try
            {
                if (string.IsNullOrEmpty(inStr))
                {
                    return "";
                }

                if (inStr.Length - 1 < begin)
                {
                    return inStr;
                }

                if (length > 0)
                {
                    return inStr.Substring(begin, length);
                }
                else
                {
                    return inStr.Substring(begin);
                }
            }
            catch (Exception er)
            {
                result = "";
            }

            return result;
        }

        /// <summary>
        /// 获取证书序列号
        /// </summary>
        /// <param name="subject"></param>
        /// <returns></returns>
        private static string GetCertNo(string subject)
        {
            string result = "";
            try
            {
                // Takes the text after the first "CN =" (the space before '=' must match) up to
                // the next comma, splits it on '@' and joins parts 1 and 3. Example: "C = CN, CN =
                // a@b@c@d, O = x" gives "b@d". With no marker or fewer than four parts, the index
                // exception is caught and "" returned.
                string[] subjectStr = subject.Split(new string[] { "CN =" }, StringSplitOptions.None)[1].Split(new char[] { ',' })[0].Trim().Split(new char[] { '@' });
                result = subjectStr[1] + "@" + subjectStr[3];
            }
            catch (Exception er)
            {
                result = "";
            }

            return result;
        }

        private static CertInfoModel GetCertInfoModelNew(string sCert, string sDeviceSN)
        {
            CertInfoModel certInfoModel = new CertInfoModel();
            GGZYCrypt.CryptApi ggzyApi = new GGZYCrypt.CryptApi();
            // There is no try here. A string that is not valid Base64 or not a certificate throws
            // to the caller, whose catch reports it.
            byte[] bytes = Convert.FromBase64String(sCert);
            X509Certificate2 x509Cert = new X509Certificate2(bytes);
            // The OID of the public key algorithm chooses the SignatureAlgorithm label; any other
            // OID leaves it null.
            if (x509Cert.GetKeyAlgorithm() == "1.2.840.113549.1.1.1")
            {
                certInfoModel.SignatureAlgorithm = "sha1WithRSAEncryption";
            }
            else if (x509Cert.GetKeyAlgorithm() == "1.2.840.10045.2.1")
            {
                certInfoModel.SignatureAlgorithm = "sm2-sm3-sign";
            }
            // Each field is read from the crypto API by field id. OrgName is filled from the
            // SOF_UNIFIEDSOCIALCREDITCODE field, not from a name field.
            certInfoModel.OrgName = ggzyApi.GGZY_GetCertInfo(sCert, (int)SOF_CERT_FIELD.SOF_UNIFIEDSOCIALCREDITCODE);
            certInfoModel.OrgCode = ggzyApi.GGZY_GetCertInfo(sCert, (int)SOF_CERT_FIELD.SOF_ORGANIZATIONCODE);
            certInfoModel.Content = sCert;
            certInfoModel.DeviceSN = sDeviceSN;
            certInfoModel.Issuer = ggzyApi.GGZY_GetCertInfo(sCert, (int)SOF_CERT_FIELD.SOF_ISSUER);
            certInfoModel.NotAfterSystemTime = ggzyApi.GGZY_GetCertInfo(sCert, (int)SOF_CERT_FIELD.SOF_NOTAFTERSYSTEMTIME);
            // Both timestamps are fixed at 0, so only the system-time strings carry the validity
            // period.
            certInfoModel.NotAfterTimestamp = 0;
            certInfoModel.NotBeforeSystemTime = ggzyApi.GGZY_GetCertInfo(sCert, (int)SOF_CERT_FIELD.SOF_NOTBEFORESYSTEMTIME);
            certInfoModel.NotBeforeTimestamp = 0;
            certInfoModel.SerialNumber = ggzyApi.GGZY_GetCertInfo(sCert, (int)SOF_CERT_FIELD.SOF_CERTSN);
            // Here CertNo repeats the serial number, while GetCertInfoModel derives it from the
            // subject with GetCertNo.
            certInfoModel.CertNo =certInfoModel.SerialNumber;
            certInfoModel.Subject = ggzyApi.GGZY_GetCertInfo(sCert, (int)SOF_CERT_FIELD.SOF_SUBJECT);
            // Thumbprints, version, certificate type and organisation type are left empty for
            // certificates described through the crypto API.
            certInfoModel.ThumbprintMD5 = "";
            certInfoModel.ThumbprintSHA1 = "";
            certInfoModel.Version ="";
            certInfoModel.CertType = "";
            certInfoModel.OrgType = "";
            return certInfoModel;
        }

        private static CertInfoModel GetCertInfoModel(certreqLib.CertificateX cer)
        {
            // The subject is split on '@' and parts 1 and 2 are read. Example: "p@X123@Org@q"
            // gives OrgName "Org", OrgType "X" (first character of part 1) and OrgCode "123" (the
            // rest). Missing parts become empty strings through GetArrAt and GetSubStr.
            string[] subjectArr = cer.Subject.Split(new char[] { '@' });
            string OrgName = GetArrAt(subjectArr, 2);
            string OrgCode = GetSubStr(GetArrAt(subjectArr, 1), 1, 0);
            string OrgType = GetSubStr(GetArrAt(subjectArr, 1), 0, 1);
            CertInfoModel certInfo = new CertInfoModel();
            certInfo.OrgName = OrgName;
            certInfo.OrgCode = OrgCode;
            certInfo.CertNo = GetCertNo(cer.Subject);
            certInfo.Content = cer.Content;
            certInfo.DeviceSN = cer.DeviceSN;
            certInfo.Issuer = cer.Issuer;
            certInfo.NotAfterSystemTime = cer.NotAfterSystemTime;
            certInfo.NotAfterTimestamp = cer.NotAfterTimestamp;
            certInfo.NotBeforeSystemTime = cer.NotBeforeSystemTime;
            certInfo.NotBeforeTimestamp = cer.NotBeforeTimestamp;
            certInfo.SerialNumber = cer.SerialNumber;
            certInfo.SignatureAlgorithm = cer.SignatureAlgorithm;
            certInfo.Subject = cer.Subject;
            certInfo.ThumbprintMD5 = cer.ThumbprintMD5;
            certInfo.ThumbprintSHA1 = cer.ThumbprintSHA1;
            certInfo.Version = "";
            // CertType takes the certificate object's Algorithm value, and Version is always
            // empty.
            certInfo.CertType = cer.Algorithm;
            certInfo.OrgType = OrgType;

            if (string.IsNullOrEmpty(certInfo.DeviceSN))//如果证书未获取设备编号：需要通过电脑相关硬件信息获取，保证唯一 
            {
                // A new HDGetIDClass is created on each call that needs it; the result is not kept
                // between calls.
                HD_GETDEVID_JHLib.HDGetIDClass idClass = new HD_GETDEVID_JHLib.HDGetIDClass();
                certInfo.DeviceSN = idClass.HD_GetDeviceID();
            }

            return certInfo;
        }

        //x.509证书扩展项
        private static string GetCertOidV(X509Certificate2 x509, string oid)
        {
            try
            {
                string result = "";
                // Only the first extension whose OID equals oid is decoded; the loop stops there.
                X509ExtensionEnumerator enumerator = x509.Extensions.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    X509Extension extension = enumerator.Current;
                    string extensionOid = extension.Oid.Value;
                    if (extensionOid == oid)
                    {
                       result= Encoding.GetEncoding("GBK").GetString(extension.RawData).Replace("\f" + (char)(extension.RawData.Length - 2), "");
                       break;
                    }
                }
                return result;
            }
            catch (Exception er)
            {
                return "";
            }
        }

        private static X509Certificate2 GetX509Certificate2(string sCert, string oid)
        {
            // Returns the parsed certificate, or null when parsing or the issuer check fails, so
            // callers only test for null.
            X509Certificate2 x509Cert = null;
            try
            {
                byte[] bytes = Convert.FromBase64String(sCert);
                x509Cert = new X509Certificate2(bytes);
                // The issuer check is case-insensitive because the issuer is upper-cased before
                // searching for the fixed marker. Issuers without the marker pass with no
                // extension check.
                if (x509Cert.Issuer.ToUpper().IndexOf("BJCA") > -1)
                {
                    //BJCA证书，检查证书类型扩展项
                    string typeV = GetCertOidV(x509Cert, oid);
                    if (string.IsNullOrEmpty(typeV))
                    {
                        return null;
                    }
                    // For marked issuers, the extension value must be one of the three listed
                    // strings; a missing extension or any other value drops the certificate.
                    if (typeV != "1050" && typeV != "1001255" && typeV != "1001256")
                    {
                        return null;
                    }
                }
                return x509Cert;
            }
            catch (Exception er)
            {
                return null;
            }
        }

        public static CertInfoModel GetCertXNew(SOF_GetCertInfoParam model, ref string msg)
        {
            // Returns a CertInfoModel for the certificate to use, or null with msg set. It never
            // throws, because every exception is caught and becomes msg.
            CertInfoModel certInfoModel = null;
            try
            {
                //keyUsage = null: 任意证书
                //keyUsage = '16': 签名和加密证书
                //keyUsage = '32': 签名证书
                //keyUsage = '64': 加解密证书
                int certType = (int)SOF_CERT_TYPE.SOF_SIGNANDENCCERT;//任意;

                // Any non-empty keyUsage other than "32" selects SOF_ENCCERT, so "16" and "64"
                // both read the encryption certificate. certType is not read when keyUsage is
                // empty, because that branch fetches both certificate types separately.
                if (!string.IsNullOrEmpty(model.keyUsage))
                {
                    certType = model.keyUsage == "32" ? (int)SOF_CERT_TYPE.SOF_SIGNCERT : (int)SOF_CERT_TYPE.SOF_ENCCERT;
                }

                GGZYCrypt.CryptApi ggzyApi = new GGZYCrypt.CryptApi();
                // A supplied certificate skips the filter, the selection dialog and the expiry
                // check, and is described directly.
                if (string.IsNullOrEmpty(model.cert))
                {
                    X509Certificate2Collection certs = new X509Certificate2Collection();
                    string signCert = "";
                    string encCert = "";
                    X509Certificate2 tempCert2 = null;
                    if (!string.IsNullOrEmpty(model.keyUsage))
                    {
                        // With a keyUsage set, one certificate of the chosen type is fetched and
                        // held in signCert, even when it is the encryption certificate; the
                        // one-candidate branch below reads signCert.
                        signCert = ggzyApi.GGZY_GetCert(certType);
                        tempCert2 = GetX509Certificate2(signCert, "1.2.156.112562.2.1.1.30");
                        if (tempCert2!= null)
                        {
                            certs.Add(tempCert2);
                        }
                    }
                    else
                    {
                        // With no keyUsage, the signing and the encryption certificate are each
                        // fetched and filtered, so zero, one or two candidates can result.
                        signCert = ggzyApi.GGZY_GetCert((int)SOF_CERT_TYPE.SOF_SIGNCERT);
                        tempCert2 = GetX509Certificate2(signCert, "1.2.156.112562.2.1.1.30");
                        if (tempCert2 != null)
                        {
                            certs.Add(tempCert2);
                        }
                        encCert = ggzyApi.GGZY_GetCert((int)SOF_CERT_TYPE.SOF_ENCCERT);
                        tempCert2 = GetX509Certificate2(encCert, "1.2.156.112562.2.1.1.30");
                        if (tempCert2 != null)
                        {
                            certs.Add(tempCert2);
                        }
                    }
                    // The key serial is read once and attached to whichever model is built.
                    string sDeviceSN = ggzyApi.GGZY_GetKeySN();
                    if (certs.Count > 0)
                    {
                        if (certs.Count == 1)
                        {
                            //只有一个证书，取有效期内的展示
                            //签名证书
                            string notaftext = ggzyApi.GGZY_GetCertInfo(signCert, (int)SOF_CERT_FIELD.SOF_NOTAFTERSYSTEMTIME);
                            // The expiry check parses signCert's not-after text. A date that has
                            // passed sets the expiry message and leaves the result null, and text
                            // DateTime.Parse cannot read throws into the catch, ending up in msg.
                            if (DateTime.Parse(notaftext) > DateTime.Now)
                            {
                                certInfoModel = GetCertInfoModelNew(signCert, sDeviceSN);
                            }
                            else
                            {
                                msg = "当前证书已经过期，请延期后再使用！";
                            }
                        }
                        else
                        {
                            // Two candidates only arise when keyUsage is empty. The user's pick is
                            // matched back by serial number, trying the signing certificate first.
                            // If neither serial string matches, the result stays null and msg is
                            // left unchanged.
                            X509Certificate2Collection whichCertCol = X509Certificate2UI.SelectFromCollection(certs, "选择证书", "", X509SelectionFlag.SingleSelection, GetForegroundWindow());
                            if (whichCertCol.Count > 0)
                            {
                                X509Certificate2 x509Cert2 = whichCertCol[0];
                                //优先展示签名证书
                                if (ggzyApi.GGZY_GetCertInfo(signCert, (int)SOF_CERT_FIELD.SOF_CERTSN) == x509Cert2.SerialNumber)
                                {
                                    //签名证书
                                    string notaftext = ggzyApi.GGZY_GetCertInfo(signCert, (int)SOF_CERT_FIELD.SOF_NOTAFTERSYSTEMTIME);
                                    if (DateTime.Parse(notaftext) > DateTime.Now)
                                    {
                                        certInfoModel = GetCertInfoModelNew(signCert, sDeviceSN);
                                    }
                                    else
                                    {
                                        msg = "当前证书已经过期，请延期后再使用！";
                                    }
                                }
                                else if (ggzyApi.GGZY_GetCertInfo(encCert, (int)SOF_CERT_FIELD.SOF_CERTSN) == x509Cert2.SerialNumber)
                                {
                                    //加密证书
                                    string notaftext = ggzyApi.GGZY_GetCertInfo(encCert, (int)SOF_CERT_FIELD.SOF_NOTAFTERSYSTEMTIME);
                                    if (DateTime.Parse(notaftext) > DateTime.Now)
                                    {
                                        certInfoModel = GetCertInfoModelNew(encCert, sDeviceSN);
                                    }
                                    else
                                    {
                                        msg = "当前证书已经过期，请延期后再使用！";
                                    }
                                }
                            }
                            else
                            {
                                msg = "请选择证书！";
                            }
                        }
                    }
                    else
                    {
                        msg = "未获取到证书！";
                    }
                }
                else
                {
                    string sDeviceSN = ggzyApi.GGZY_GetKeySN();
                    // Only the key serial comes from the device here; the certificate fields all
                    // come from model.cert.
                    certInfoModel = GetCertInfoModelNew(model.cert, sDeviceSN);
                }
            }
            catch (Exception ex)
            {
                msg = ex.Message;
            }
            return certInfoModel;
        }

        //扫描JHCertReq一证通
        public static certreqLib.CertificateX GetCertX(SOF_GetCertInfoParam model, ref string msg)
        {
            // Returns the certreqLib certificate to use, or null with msg set. Exceptions,
            // including int.Parse on a non-numeric keyUsage, become msg and never escape.
            certreqLib.CertificateX cert = null;
            try
            {
                certreqLib.ICertificateCollectionX certreqX = new certreqLib.CertificateCollectionX();


                if (!string.IsNullOrEmpty(model.keyUsage))
                {
                    //keyUsage = null: 任意证书
                    //keyUsage = '16': 签名和加密证书
                    //keyUsage = '32': 签名证书
                    //keyUsage = '64': 加解密证书
                    certreqX.CF_KeyUsage = int.Parse(model.keyUsage);
                }
                // CryptoInterface 1 is tried first with a fixed comma-separated list of provider
                // names. Only when that loads nothing is a fresh collection loaded through
                // CryptoInterface 2.
                certreqX.CryptoInterface = 1;
                if (string.IsNullOrEmpty(model.cert))
                {
                    certreqX.SKFCSPNamesForFindCertificate = "HSIC SKF CSP For HD Provider,HaiTai Cryptographic Service Provider 30686";
                    certreqX.Load();
                    int counts = certreqX.Size;
                    if (counts == 0)
                    {
                        // A new collection object replaces the first, so keyUsage has to be
                        // applied again before the second Load.
                        certreqX = new certreqLib.CertificateCollectionX();
                        //keyUsage = null: 任意证书
                        //keyUsage = '16': 签名和加密证书
                        //keyUsage = '32': 签名证书
                        //keyUsage = '64': 加解密证书
                        if (!string.IsNullOrEmpty(model.keyUsage))
                        {
                            certreqX.CF_KeyUsage = int.Parse(model.keyUsage);
                        }
                        certreqX.CryptoInterface = 2;
                        certreqX.Load();
                        counts = certreqX.Size;
                    }
                    X509Certificate2Collection certs =new X509Certificate2Collection();
                    for (int i = 0; i < counts; i++)
                    {
                        certreqLib.CertificateX certTempX = certreqX.GetAt(i);
                        // A certificate is kept when IndexOf of either of two fixed markers in its
                        // lower-cased subject is above 0. Each kept certificate is converted to
                        // X509Certificate2 only so it can be shown in the dialog.
                        if (certTempX.Subject.ToLower().IndexOf("jshr") > 0 || certTempX.Subject.ToLower().IndexOf("hrca") > 0)
                        {
                            byte[] bytes = Convert.FromBase64String(certTempX.Content);
                            X509Certificate2 x509Cert = new X509Certificate2(bytes);
                            certs.Add(x509Cert);
                        }
                    }


                    if (certs.Count > 0)
                    {
                        if (certs.Count == 1)
                        {
                            // The X509 list serves only for display, so the chosen certificate is
                            // found again in the certreqLib collection by serial number. The loop
                            // stops at the first serial match whether or not that certificate is
                            // still valid.
                            for (int i = 0; i < counts; i++)
                            {
                                certreqLib.CertificateX certTempX = certreqX.GetAt(i);
                                if (certTempX.SerialNumber == certs[0].SerialNumber)
                                {
                                    // A not-after time at or before now leaves cert null and
                                    // reports expiry. Text DateTime.Parse cannot read throws into
                                    // the outer catch.
                                    if (DateTime.Parse(certTempX.NotAfterSystemTime) > DateTime.Now)
                                    {
                                        cert = certTempX;
                                    }
                                    else
                                    {
                                        msg = "当前证书已经过期，请延期后再使用！";
                                    }
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // Cancelling the dialog returns an empty collection, which leads to
                            // the message asking the user to choose a certificate.
                            X509Certificate2Collection whichCertCol = X509Certificate2UI.SelectFromCollection(certs, "选择证书", "", X509SelectionFlag.SingleSelection, GetForegroundWindow());
                            if (whichCertCol.Count > 0)
                            {
                                X509Certificate2 x509Cert2 = whichCertCol[0];

                                for (int i = 0; i < counts; i++)
                                {
                                    certreqLib.CertificateX certTempX = certreqX.GetAt(i);
                                    if (certTempX.SerialNumber == x509Cert2.SerialNumber)
                                    {
                                        if (DateTime.Parse(certTempX.NotAfterSystemTime) > DateTime.Now)
                                        {
                                            cert = certTempX;
                                        }
                                        else
                                        {
                                            msg = "当前证书已经过期，请延期后再使用！";
                                        }
                                        break;
                                    }
                                }

                            }
                            else
                            {
                                msg = "请选择证书！";
                            }
                        }

                    }
                    else
                    {
                        msg = "未获取到证书！";
                    }
                }
                else
                {
                    // A supplied Base64 certificate is wrapped without loading the device,
                    // filtering or checking expiry.
                    cert = certreqX.CreateCertificateBase64(model.cert);

                }
            }
            catch (Exception ex)
            {
                msg = ex.Message;
            }

            return cert;
        }



    }
}
