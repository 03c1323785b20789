// Stand-in for CYInterface_HNKAB's code lists (the HNKAB 离岛免税平台 connector): interface ids, delivery
// types and the order, payment and after-sale states that its callers send.
namespace CYInterface_HNKAB.Proc
{
    public enum HNKAB_InterfaceId
    {
        CYLD = 1
    }

    /// <summary>
    /// 提货方式
    /// </summary>
    public enum HNKAB_DeliveryType
    {
        自提 = 0,
        邮寄上门 = 1,
        门店 = 2,
        保税提货 = 3
    }

    public enum HNKAB_SaleOrderStatus
    {
        完成 = 1
    }

    public enum HNKAB_PayStatus
    {
        完成 = 1
    }

    public enum HNKAB_RetreatStatus
    {
        售后接受 = 1,
        海关已放行 = 2
    }
}
