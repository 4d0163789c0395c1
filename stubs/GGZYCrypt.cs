// Stand-in for the vendor library GGZYCrypt (certificates on the USB key): only the members
// that OneCertHelper calls, working on the stand-in key of UsbKey.cs. Not vendor code.
using Stubs;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace GGZYCrypt
{
    public class CryptApi
    {
        /// <summary>0: the key's signing certificate, 1: its encryption certificate; Base64 DER, "" when none.</summary>
        public string GGZY_GetCert(int type)
        {
            X509Certificate2 cert = Cert(type);
            return cert == null ? "" : Convert.ToBase64String(cert.RawData);
        }

        public string GGZY_SignData(string data) => Try(() => UsbKey.Sign(Cert(0), Encoding.UTF8.GetBytes(data), "sha1"), "");

        public bool GGZY_VerifySignData(string cert, string srcData, string signData) => Try(() =>
        {
            UsbKey.Verify(string.IsNullOrEmpty(cert) ? Cert(0) : UsbKey.Find(cert), Encoding.UTF8.GetBytes(srcData), signData, "sha1");
            return true;
        }, false);

        public bool GGZY_EncryptFile(string cert, string srcFile, string dstFile) => Try(() =>
        {
            UsbKey.Seal(UsbKey.Find(cert), srcFile, dstFile);
            return true;
        }, false);

        public string GGZY_DecryptData(string data) => Try(() => UsbKey.Open(Cert(1), data), "");

        /// <summary>The key's serial, computed from its certificates.</summary>
        public string GGZY_GetKeySN()
        {
            return UsbKey.Hash(SHA1.Create(), UsbKey.Load().SelectMany(c => c.RawData).ToArray()).Substring(0, 16);
        }

        /// <summary>field: 1 subject, 2 issuer, 3 serial number, 4 start, 5 end, 6 unified social credit code, 7 organisation code.</summary>
        public string GGZY_GetCertInfo(string cert, int field)
        {
            X509Certificate2 x509 = new X509Certificate2(Convert.FromBase64String(cert));
            string[] cn = x509.GetNameInfo(X509NameType.SimpleName, false).Split('@');
            string creditCode = cn.Length > 1 ? cn[1] : "";
            switch (field)
            {
                case 1: return UsbKey.Name(x509.SubjectName);
                case 2: return UsbKey.Name(x509.IssuerName);
                case 3: return x509.SerialNumber;
                case 4: return UsbKey.Time(x509.NotBefore);
                case 5: return UsbKey.Time(x509.NotAfter);
                case 6: return creditCode;
                case 7: return creditCode.Length > 16 ? creditCode.Substring(8, 9) : "";
                default: return "";
            }
        }

        private static X509Certificate2 Cert(int type)
        {
            X509KeyUsageFlags need = type == 0 ? X509KeyUsageFlags.DigitalSignature : X509KeyUsageFlags.KeyEncipherment;
            return UsbKey.Load().FirstOrDefault(c => UsbKey.Can(c, need));
        }

        private static T Try<T>(Func<T> call, T failed)
        {
            try
            {
                return call();
            }
            catch (Exception)
            {
                return failed;
            }
        }
    }
}
