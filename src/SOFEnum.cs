namespace ZaldaTo
{
    /// <summary>
    /// 错误代码
    /// </summary>
    public enum SOF_ERROR
    {
        /// <summary>
        /// 成功
        /// </summary>
        SOF_OK = 0
    }

    /// <summary>
    /// 证书类型（GGZY_GetCert的参数）
    /// </summary>
    public enum SOF_CERT_TYPE
    {
        /// <summary>
        /// 签名证书
        /// </summary>
        SOF_SIGNCERT = 0,
        /// <summary>
        /// 加密证书
        /// </summary>
        SOF_ENCCERT = 1,
        /// <summary>
        /// 签名和加密证书
        /// </summary>
        SOF_SIGNANDENCCERT = 2
    }

    /// <summary>
    /// 证书信息项（GGZY_GetCertInfo的参数）
    /// </summary>
    public enum SOF_CERT_FIELD
    {
        /// <summary>
        /// 证书主题
        /// </summary>
        SOF_SUBJECT = 1,
        /// <summary>
        /// 颁发者
        /// </summary>
        SOF_ISSUER = 2,
        /// <summary>
        /// 证书序列号
        /// </summary>
        SOF_CERTSN = 3,
        /// <summary>
        /// 有效期开始时间
        /// </summary>
        SOF_NOTBEFORESYSTEMTIME = 4,
        /// <summary>
        /// 有效期结束时间
        /// </summary>
        SOF_NOTAFTERSYSTEMTIME = 5,
        /// <summary>
        /// 统一社会信用代码
        /// </summary>
        SOF_UNIFIEDSOCIALCREDITCODE = 6,
        /// <summary>
        /// 组织机构代码
        /// </summary>
        SOF_ORGANIZATIONCODE = 7
    }
}
