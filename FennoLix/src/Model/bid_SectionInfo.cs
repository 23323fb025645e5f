namespace EvriRen.bidding
{
    /// <summary>
    /// 标段信息: the fields of a section that BidInterface.getSectionModel fills by name.
    /// </summary>
    public class bid_SectionInfo
    {
        public string id { get; set; }
        public string bidSectionCode { get; set; }
        public string bidSectionName { get; set; }
        public string projectType { get; set; }
        public string checkType { get; set; }
        public string bidType { get; set; }
        public string bidderPriceType { get; set; }
        public string tenderProjectType { get; set; }
        public string tenderProjectClassifyCode { get; set; }
    }
}
