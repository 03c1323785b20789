/*
 * Plain goods record with public fields; price is a string and goodsType an int, and neither is
 * checked.
 */
namespace CommonService.PubData
{
   public class BaseGoods
    {
        public string name; //商品名称
        public string code; //商品编码
        public string barcode; //商品条码
        public string price;
        public string classType ;//商品分类
        public string classTypeName ;//商品分类名称
        public int goodsType  ;//商品类型
    }
}
