using System;

namespace ZaldaTo
{
    /// <summary>
    /// Envelope returned by every SOF_ call. A new instance already reads as failure (Status 0,
    /// ErrorCode 404), so early exits and caught exceptions only need to set ErrorMsg.
    /// </summary>
    public class ReturnModel
    {
        /// <summary>
        /// 初始化方法
        /// </summary>
        public ReturnModel()
        {
            // 404 stays as the failure code; handlers overwrite it only on success, with SOF_OK.
            this.ErrorCode = 404;
            // Callers should test this flag; it becomes 1 only after the operation has fully
            // completed.
            this.Status = 0;
            // Empty rather than null, so a result with no message set still serializes a string.
            this.ErrorMsg = "";
        }
        /// <summary>
        /// 错误代码
        /// </summary>
        public int ErrorCode { get; set; }
        /// <summary>
        /// 错误信息
        /// </summary>
        public string ErrorMsg { get; set; }
        /// <summary>
        /// 返回结果
        /// </summary>
        public object Result { get; set; }
        /// <summary>
        /// 访问状态：0-失败，1-成功
        /// </summary>
        public int Status { get; set; }
    }

    /// <summary>
    /// One incoming call: method names the operation and param carries the arguments for it.
    /// </summary>
    public class RequestModel
    {
        /// <summary>
        /// 待调用的方法名
        /// </summary>
        public string method { get; set; }
        /// <summary>
        /// 方法调用的参数
        /// </summary>
        public object param { get; set; }
    }

    /// <summary>
    /// 三种特征之一，保留其他特征查找证书，如果只有一张证书，直接获取第一个查找的数据，
    /// 如果有多张证书，则弹出证书选择框，让用户选择证书。
    /// </summary>
    public class SOF_GetCertInfoParam
    {
        /// <summary>
        /// A non-empty cert makes lookups build the certificate directly from this Base64 text.
        /// That skips the device scan, the subject filter, the selection dialog and the expiry
        /// check. keyUsage, when set, must be numeric text because GetCertX parses it with
        /// int.Parse.
        /// </summary>
        public string cert { get; set; }
        public string finger { get; set; }
        public string subjectContains { get; set; }
        public string issuerContains { get; set; }

        /// <summary>
        /// 同时存在签名证书和加密证书，既"KeyUsage"设置为 "null" 
        /// 16:签名和加密证书 keyUsage=16 用于数字信封加密解密加签验签
        /// 32:签名证书 keyUsage =32 用于登录和数字签名验证签名(推荐）
        /// 64:加解密证书keyUsage=64 用于数字信封加密解密
        /// </summary>
        public string keyUsage { get; set; }

        /// <summary>
        /// 密码设别卡的类型
        /// </summary>
        public string cryptoInterface { get; set; }
        /// <summary>
        /// 默认选择
        /// </summary>
        public string defaultSelect { get; set; }
        /// <summary>
        /// 无证书是否显示警告
        /// </summary>
        public string noCertErr { get; set; }
    }

    /// <summary>
    /// 数字信封证书参数模型
    /// </summary>
    public class SOF_ExtSealFileParam
    {
        /// <summary>
        /// 原文件目录
        /// </summary>
        public string srcFile { get; set; }
        /// <summary>
        /// 加密后的目录
        /// </summary>
        public string dstFile { get; set; }
        /// <summary>
        /// 数字信封证书
        /// </summary>
        public string encCertData { get; set; }
    }

    /// <summary>
    /// 数字信封证书参数模型
    /// </summary>
    public class SOF_EnvOpenParam
    {
        /// <summary>
        /// 待解密的数据
        /// </summary>
        public string data { get; set; }
        /// <summary>
        /// 数字信封证书
        /// </summary>
        public string encCertData { get; set; }
    }
    /// <summary>
    /// 数字签名模型
    /// </summary>
    public class SOF_Pkcs1StringParam
    {
        /// <summary>
        /// 签名的数据
        /// </summary>
        public string data { get; set; }
        /// <summary>
        /// 数字签名证书
        /// </summary>
        public string cert { get; set; }
        /// <summary>
        /// 指纹
        /// </summary>
        public string finger { get; set; }
        /// <summary>
        /// 签名方法：未用到
        /// </summary>
        public string alg { get; set; }
        /// <summary>
        /// 密码设备的类型
        /// </summary>
        public string cryptoInterface { get; set; }
        /// <summary>
        /// 默认选择
        /// </summary>
        public string defaultSelect { get; set; }
        /// <summary>
        /// 无证书是否显示警告
        /// </summary>
        public string noCertErr { get; set; }
    }

    /// <summary>
    /// 签名验证参数
    /// </summary>
    public class Pkcs1InfoModel
    {
        /// <summary>
        /// 签名数据
        /// </summary>
        public string singData { get; set; }
        /// <summary>
        /// 源始数据
        /// </summary>
        public string srcData { get; set; }
        /// <summary>
        /// 数字证书
        /// </summary>
        public string certData { get; set; }
    }

    /// <summary>
    /// 数字证书信息模型
    /// </summary>
    public class CertInfoModel
    {
        /// <summary>
        /// 单位名称
        /// </summary>
        public string OrgName { get; set; }

        /// <summary>
        /// 单位编码
        /// </summary>
        public string OrgCode { get; set; }
        /// <summary>
        /// 证书类型
        /// </summary>
        public string CertType { get; set; }

        /// <summary>
        /// 公钥证书
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// 设备号
        /// </summary>
        public string DeviceSN { get; set; }

        /// <summary>
        /// 颁发者DN信息
        /// </summary>
        public string Issuer { get; set; }

        /// <summary>
        /// 证书有效期结束时间
        /// </summary>
        public string NotAfterSystemTime { get; set; }

        /// <summary>
        /// 证书有效期结束时间戳
        /// </summary>
        public int NotAfterTimestamp { get; set; }

        /// <summary>
        /// 证书有效期开始时间
        /// </summary>
        public string NotBeforeSystemTime { get; set; }

        /// <summary>
        /// 证书有效期开始时间戳
        /// </summary>
        public int NotBeforeTimestamp { get; set; }

        /// <summary>
        /// 证书序列号
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// 证书签名算法
        /// </summary>
        public string SignatureAlgorithm { get; set; }

        /// <summary>
        /// 证书主题
        /// </summary>
        public string Subject { get; set; }

        /// <summary>
        /// 证书指纹MD5
        /// </summary>
        public string ThumbprintMD5 { get; set; }

        /// <summary>
        /// 证书指纹SHA1
        /// </summary>
        public string ThumbprintSHA1 { get; set; }

        /// <summary>
        /// 版本
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        ///签名值
        /// </summary>
        public string SignData { get; set; }

        /// <summary>
        /// 证书编号
        /// </summary>
        public string CertNo { get; set; }

        /// <summary>
        /// 单位类型
        /// </summary>
        public string OrgType { get; set; }
    }


    /// <summary>
    /// 对称密钥协商
    /// </summary>
    public class DecryptSessionKeyInitParam
    {
        /// <summary>
        /// 被协商的对称加密密钥，
        /// 数据格式说明： 
        /// =Base64 (加密后的对称密钥+私钥类型+对称算法类型)。
        /// 私钥类型指示加密该对称密钥使用的私钥为签名密钥还是加密密钥，
        /// 签名密钥为”SIGN”， 加密密钥为”ENC ”长度定长为4 ；
        /// 对称算法标识为”SM4 ”。
        /// </summary>
        public string bs64encsessionkey { get; set; }
        /// <summary>
        /// 手机在网真实号码，手机应用服务类型需要传递本参数
        /// </summary>
        public string bstrphonenum { get; set; }
    }

}
