using GGZYCrypt;
using HD_GETDEVID_JHLib;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Xunit;

namespace ZaldaTo.Tests
{
    /// <summary>
    /// 像网页一样向本地证书服务提交RequestModel；USBKEY_DIR 选择测试用的密钥目录
    /// </summary>
    public class ServiceTests
    {
        private const string Prefix = "http://127.0.0.1:18081/";
        private static readonly string Keys = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "keys");

        /// <summary>
        /// A static constructor runs once, before the first test, so the server starts only once
        /// and the empty key folder exists when it is first used.
        /// </summary>
        static ServiceTests()
        {
            // The empty folder exists but holds no .pfx file, so no certificate is found.
            Directory.CreateDirectory(Path.Combine(Keys, "empty"));
            // The entry point is the Main that serves forever. It runs on a background thread so
            // that it does not keep the test process alive.
            new Thread(() => typeof(ReturnModel).Assembly.EntryPoint.Invoke(null, new object[] { new[] { Prefix } })) { IsBackground = true }.Start();
        }

        private static JObject Call(string method, object param, string keyDir = null)
        {
            return Post(JsonConvert.SerializeObject(new RequestModel { method = method, param = param }), keyDir);
        }

        private static JObject Post(string body, string keyDir = null)
        {
            // The server runs in this process, so the variable set here applies to the request
            // that follows.
            Environment.SetEnvironmentVariable("USBKEY_DIR", keyDir == null ? null : Path.Combine(Keys, keyDir));
            // Attempts 0 to 49 that fail with WebException sleep 100 ms and retry. The 51st
            // failure propagates, which gives the server about 5 seconds to start.
            for (int i = 0; ; i++)
            {
                try
                {
                    using (WebClient client = new WebClient { Encoding = Encoding.UTF8 })
                    {
                        JObject answer = JObject.Parse(client.UploadString(Prefix, body));
                        // Every answer must carry the cross-origin header.
                        Assert.Equal("*", client.ResponseHeaders["Access-Control-Allow-Origin"]);
                        return answer;
                    }
                }
                catch (WebException) when (i < 50)
                {
                    Thread.Sleep(100);//服务尚未启动
                }
            }
        }

        [Fact]
        public void ReadsTheCertificate_CertreqLib()
        {
            // The expected fields are derived from the CN "1@91320100MA1N2B3C4X@江苏测试有限公司@0001".
            // OrgName is its third part, OrgCode is the credit code without its first character,
            // OrgType is that first character "9", and CertNo is the credit code, "@", and the
            // last part.
            JObject answer = Call("SOF_GetCertInfo", new { keyUsage = "32" });
            Assert.Equal(1, (int)answer["Status"]);
            JToken cert = answer["Result"];
            Assert.Equal("C = CN, O = JSHR, CN = 1@91320100MA1N2B3C4X@江苏测试有限公司@0001", (string)cert["Subject"]);
            Assert.Equal("江苏测试有限公司", (string)cert["OrgName"]);
            Assert.Equal("1320100MA1N2B3C4X", (string)cert["OrgCode"]);
            Assert.Equal("9", (string)cert["OrgType"]);
            Assert.Equal("91320100MA1N2B3C4X@0001", (string)cert["CertNo"]);
            Assert.Equal(new HDGetIDClass().HD_GetDeviceID(), (string)cert["DeviceSN"]);
            // Asking GetCertInfo about the returned Content must give an identical result.
            Assert.True(JToken.DeepEquals(cert, Call("GetCertInfo", new { cert = (string)cert["Content"] })["Result"]));
        }

        [Fact]
        public void ReadsTheCertificate_GGZYCrypt()
        {
            // In the GGZYCrypt path, OrgName is the credit code "91320100MA1N2B3C4X". OrgCode is
            // its 9 characters from index 8, "MA1N2B3C4".
            JObject answer = Call("SOF_GetCertInfoNew", new { keyUsage = "32" });
            Assert.Equal(1, (int)answer["Status"]);
            JToken cert = answer["Result"];
            Assert.Equal("91320100MA1N2B3C4X", (string)cert["OrgName"]);
            Assert.Equal("MA1N2B3C4", (string)cert["OrgCode"]);
            Assert.Equal((string)cert["SerialNumber"], (string)cert["CertNo"]);
            Assert.Equal(new CryptApi().GGZY_GetKeySN(), (string)cert["DeviceSN"]);
        }

        [Theory]
        [InlineData("SOF_Pkcs1String", "PKCS1Verify")]
        [InlineData("SOF_Pkcs1StringNew", "PKCS1VerifyNew")]
        public void SignsAndVerifies(string sign, string verify)
        {
            // The signer's answer also carries the certificate Content, so verification uses the
            // same certificate.
            JToken signed = Call(sign, new { data = "你好 hello" })["Result"];
            object model = new { singData = (string)signed["SignData"], srcData = "你好 hello", certData = (string)signed["Content"] };
            Assert.Equal(0, (int)Call(verify, model)["Result"]);
            // Changing one letter of the source must make verification fail with a non-zero
            // Result.
            model = new { singData = (string)signed["SignData"], srcData = "你好 hellO", certData = (string)signed["Content"] };
            Assert.NotEqual(0, (int)Call(verify, model)["Result"]);
        }

        [Theory]
        [InlineData("SOF_ExtSealFile", "SOF_ExtOpen")]
        [InlineData("SOF_ExtSealFileNew", "SOF_ExtOpenNew")]
        public void SealsAFileAndOpensTheEnvelope(string seal, string open)
        {
            string srcFile = Path.GetTempFileName();
            string dstFile = Path.GetTempFileName();
            File.WriteAllText(srcFile, "机密内容 secret");
            // The sealed envelope is written to dstFile as text, and that text is the ciphertext
            // passed to open.
            Assert.Equal(1, (int)Call(seal, new { srcFile, dstFile })["Status"]);
            Assert.Equal("机密内容 secret", (string)Call(open, new { data = File.ReadAllText(dstFile) })["Result"]);
        }

        [Fact]
        public void CertreqLibCountsOnlyValidJshrCertificates()
        {
            // Each call names its key folder, so the expected message depends on that folder's
            // certificates.
            Assert.Equal("未获取到证书！", (string)Call("SOF_GetCertInfo", new { keyUsage = "32" }, "bjca")["ErrorMsg"]);
            Assert.Equal("当前证书已经过期，请延期后再使用！", (string)Call("SOF_GetCertInfo", new { keyUsage = "32" }, "expired")["ErrorMsg"]);
            Assert.Equal("未获取到证书！", (string)Call("SOF_GetCertInfo", new { keyUsage = "32" }, "empty")["ErrorMsg"]);
        }

        [Fact]
        public void GgzyCountsBjcaCertificatesOnlyWithTheTypeExtension()
        {
            Assert.Equal("未获取到证书！", (string)Call("SOF_GetCertInfoNew", new { keyUsage = "32" }, "bjca")["ErrorMsg"]);
            // The two GGZYCrypt folders named here are accepted, unlike the plain bjca folder
            // above.
            Assert.Equal(1, (int)Call("SOF_GetCertInfoNew", new { keyUsage = "32" }, "bjca1050")["Status"]);
            Assert.Equal(1, (int)Call("SOF_GetCertInfoNew", new { keyUsage = "32" }, "bjca1001255")["Status"]);
            Assert.Equal("当前证书已经过期，请延期后再使用！", (string)Call("SOF_GetCertInfoNew", new { keyUsage = "32" }, "expired")["ErrorMsg"]);
            Assert.Equal("未获取到证书！", (string)Call("SOF_GetCertInfoNew", new { keyUsage = "32" }, "empty")["ErrorMsg"]);
        }

        [Fact]
        public void EmptyPathsAndCiphertextAnswerTheirMessages()
        {
            Assert.Equal("待加密文件和加密后文件路径不能为空！", (string)Call("SOF_ExtSealFile", new { srcFile = "", dstFile = "x" })["ErrorMsg"]);
            // A missing dstFile gets the same message as an empty one.
            Assert.Equal("待加密文件和加密后文件路径不能为空！", (string)Call("SOF_ExtSealFileNew", new { srcFile = "x" })["ErrorMsg"]);
            Assert.Equal("密文不能为空！", (string)Call("SOF_ExtOpen", new { data = "" })["ErrorMsg"]);
            // An empty object leaves data absent, which gets the same message as empty ciphertext.
            Assert.Equal("密文不能为空！", (string)Call("SOF_ExtOpenNew", new { })["ErrorMsg"]);
        }

        [Fact]
        public void UnknownMethodsAndBodiesThatAreNotJsonFail()
        {
            JObject answer = Call("NoSuchMethod", new { });
            Assert.Equal(404, (int)answer["ErrorCode"]);
            Assert.Equal(0, (int)answer["Status"]);
            // A body that is not JSON fails in deserialization, and the service catches the
            // exception and puts its message into ErrorMsg.
            answer = Post("not json");
            Assert.Equal(0, (int)answer["Status"]);
            Assert.NotEqual("", (string)answer["ErrorMsg"]);
        }
    }
}
