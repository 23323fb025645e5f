using System.Windows;

namespace FennoLix.CA
{
    /// <summary>
    /// Plain holder of certificate details. Every field, including the validity times, is a string,
    /// so this class checks no date format, no required value and no order between CertTimeFrom and
    /// CertTimeOut.
    /// </summary>
    public class CaInfo
    {
        /// <summary>
        /// 使用者DN
        /// </summary>
        public string SubjectDN { get; set; }

        /// <summary>
        /// 使用者主体名
        /// </summary>
        public string SubjectCN { get; set; }

        /// <summary>
        /// 证书序列号
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// 颁发者DN
        /// </summary>
        public string IssuerDN { get; set; }

        /// <summary>
        /// 证书起始时间
        /// </summary>
        public string CertTimeFrom { get; set; }

        /// <summary>
        /// 证书截止时间
        /// </summary>
        public string CertTimeOut { get; set; }

        /// <summary>
        /// 证书内容
        /// </summary>
        public string CertContent { get; set; }

        /// <summary>
        /// CA证书类型
        /// </summary>
        public string CaType { get; set; }

        /// <summary>
        /// Ca证书编码
        /// </summary>
        public string CaCode { get; set; }

        /// <summary>
        /// Ca证书名称
        /// </summary>
        public string CaName { get; set; }
    }
}
