// Stand-in for the USB key that the vendor libraries drive: a folder of .pfx files (certificate with
// private key, empty password), named by USBKEY_DIR, else usbkey beside the program. Not vendor code.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Stubs
{
    internal static class UsbKey
    {
        public static X509Certificate2[] Load()
        {
            string dir = Environment.GetEnvironmentVariable("USBKEY_DIR");
            if (string.IsNullOrEmpty(dir))
            {
                dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "usbkey");
            }
            if (!Directory.Exists(dir))
            {
                return new X509Certificate2[0];
            }
            return Directory.GetFiles(dir, "*.pfx").OrderBy(f => f)
                .Select(f => new X509Certificate2(f, "", X509KeyStorageFlags.Exportable)).ToArray();
        }

        /// <summary>The certificate's key usage holds all of need (a certificate without the extension can do all).</summary>
        public static bool Can(X509Certificate2 cert, X509KeyUsageFlags need)
        {
            X509KeyUsageExtension usage = cert.Extensions.OfType<X509KeyUsageExtension>().FirstOrDefault();
            return usage == null || (usage.KeyUsages & need) == need;
        }

        /// <summary>The key's own certificate with its private key when it holds this one, else the public certificate.</summary>
        public static X509Certificate2 Find(string base64)
        {
            byte[] raw = Convert.FromBase64String(base64);
            return Load().FirstOrDefault(c => c.RawData.SequenceEqual(raw)) ?? new X509Certificate2(raw);
        }

        public static string Sign(X509Certificate2 cert, byte[] data, string digest)
        {
            RSA rsa = cert.GetRSAPrivateKey() ?? throw new CryptographicException("USB key holds no private key for this certificate");
            return Convert.ToBase64String(rsa.SignData(data, new HashAlgorithmName(digest.ToUpperInvariant()), RSASignaturePadding.Pkcs1));
        }

        public static void Verify(X509Certificate2 cert, byte[] data, string signature, string digest)
        {
            if (!cert.GetRSAPublicKey().VerifyData(data, Convert.FromBase64String(signature), new HashAlgorithmName(digest.ToUpperInvariant()), RSASignaturePadding.Pkcs1))
            {
                throw new CryptographicException("signature does not verify");
            }
        }

        /// <summary>Digital envelope of the file for the certificate, written to dst as Base64 text.</summary>
        public static void Seal(X509Certificate2 cert, string src, string dst)
        {
            EnvelopedCms envelope = new EnvelopedCms(new ContentInfo(File.ReadAllBytes(src)));
            envelope.Encrypt(new CmsRecipient(cert));
            File.WriteAllText(dst, Convert.ToBase64String(envelope.Encode()));
        }

        public static string Open(X509Certificate2 cert, string data)
        {
            EnvelopedCms envelope = new EnvelopedCms();
            envelope.Decode(Convert.FromBase64String(data));
            envelope.Decrypt(new X509Certificate2Collection(cert));
            return Encoding.UTF8.GetString(envelope.ContentInfo.Content);
        }

        /// <summary>A name in the form "C = CN, O = JSHR, CN = ...".</summary>
        public static string Name(X500DistinguishedName name)
        {
            return string.Join(", ", name.Name.Split(new[] { ", " }, StringSplitOptions.None).Reverse().Select(p => p.Replace("=", " = ")));
        }

        public static string Time(DateTime time)
        {
            return time.ToString("yyyy-MM-dd HH:mm:ss");
        }

        public static string Hash(HashAlgorithm algorithm, byte[] data)
        {
            return BitConverter.ToString(algorithm.ComputeHash(data)).Replace("-", "");
        }
    }
}
