// Stand-in for the vendor COM library certreqLib (certificates on the USB key): only the members
// that OneCertHelper calls, working on the stand-in key of UsbKey.cs. Not vendor code.
using Stubs;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace certreqLib
{
    public interface ICertificateCollectionX
    {
        /// <summary>32: can sign, 64: can encrypt, 16: both, 0: all.</summary>
        int CF_KeyUsage { get; set; }
        int CryptoInterface { get; set; }
        string SKFCSPNamesForFindCertificate { get; set; }
        int Size { get; }
        void Load();
        CertificateX GetAt(int index);
        CertificateX CreateCertificateBase64(string cert);
    }

    public class CertificateCollectionX : ICertificateCollectionX
    {
        private CertificateX[] certs = new CertificateX[0];

        public int CF_KeyUsage { get; set; }
        public int CryptoInterface { get; set; }
        public string SKFCSPNamesForFindCertificate { get; set; }
        public int Size => certs.Length;

        public void Load()
        {
            X509KeyUsageFlags need = X509KeyUsageFlags.None;
            if (CF_KeyUsage == 32 || CF_KeyUsage == 16)
            {
                need |= X509KeyUsageFlags.DigitalSignature;
            }
            if (CF_KeyUsage == 64 || CF_KeyUsage == 16)
            {
                need |= X509KeyUsageFlags.KeyEncipherment;
            }
            certs = UsbKey.Load().Where(c => UsbKey.Can(c, need)).Select(c => new CertificateX(c)).ToArray();
        }

        public CertificateX GetAt(int index) => certs[index];

        public CertificateX CreateCertificateBase64(string cert) => new CertificateX(UsbKey.Find(cert));
    }

    public class CertificateX
    {
        private readonly X509Certificate2 x509;

        public CertificateX(X509Certificate2 x509)
        {
            this.x509 = x509;
            DefaultP1Digest = "sha1";
        }

        public string DefaultP1Digest { get; set; }
        public string DefaultCipher { get; set; }
        public string errorstring { get; private set; }

        public string Subject => UsbKey.Name(x509.SubjectName);
        public string Issuer => UsbKey.Name(x509.IssuerName);
        public string SerialNumber => x509.SerialNumber;
        public string Content => Convert.ToBase64String(x509.RawData);
        public string DeviceSN => "";
        public string NotAfterSystemTime => UsbKey.Time(x509.NotAfter);
        public int NotAfterTimestamp => (int)new DateTimeOffset(x509.NotAfter).ToUnixTimeSeconds();
        public string NotBeforeSystemTime => UsbKey.Time(x509.NotBefore);
        public int NotBeforeTimestamp => (int)new DateTimeOffset(x509.NotBefore).ToUnixTimeSeconds();
        public string SignatureAlgorithm => x509.SignatureAlgorithm.FriendlyName;
        public string ThumbprintMD5 => UsbKey.Hash(MD5.Create(), x509.RawData);
        public string ThumbprintSHA1 => x509.Thumbprint;
        public string Algorithm => x509.PublicKey.Oid.FriendlyName;

        /// <summary>The stand-in key has no PIN.</summary>
        public void VerifyPINDialog()
        {
        }

        public string PKCS1String(string data) => Try(() => UsbKey.Sign(x509, Encoding.UTF8.GetBytes(data), DefaultP1Digest), "");

        /// <summary>0 when the signature of the Base64 source verifies.</summary>
        public int PKCS1Verify(string signature, string source) => Try(() =>
        {
            UsbKey.Verify(x509, Convert.FromBase64String(source), signature, DefaultP1Digest);
            return 0;
        }, -1);

        public int ExtSealFile(string srcFile, string dstFile) => Try(() =>
        {
            UsbKey.Seal(x509, srcFile, dstFile);
            return 0;
        }, -1);

        public string EnvOpen(string data) => Try(() => UsbKey.Open(x509, data), "");

        private T Try<T>(Func<T> call, T failed)
        {
            try
            {
                errorstring = "";
                return call();
            }
            catch (Exception ex)
            {
                errorstring = ex.Message;
                return failed;
            }
        }
    }
}
