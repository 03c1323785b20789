namespace CommonService.PubData
{
    /// <summary>
    /// 商品图片（SPXX_IMGURL 一行）：附件类型与图片地址
    /// </summary>
    public class imageUrl
    {
        public string fjlx;
        public string fileurl;
    }
}
