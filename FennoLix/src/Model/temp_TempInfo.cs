namespace HDModel.temp
{
    /// <summary>
    /// 模板信息: id is the local id (sent as webId), serviceId the service's id (sent as id).
    /// </summary>
    public class temp_TempInfo
    {
        public string id { get; set; }
        public string serviceId { get; set; }
        public string tempName { get; set; }
        public string projectType { get; set; }
        public string examType { get; set; }
        public string checkType { get; set; }
        public string bidType { get; set; }
        public string bidderPriceType { get; set; }
    }
}
