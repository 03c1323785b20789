/*
 * Declares shared enumerations for goods handling: sale and return modes, goods category levels,
 * query purposes and goods status codes. Every value is set explicitly, and GoodsType has no
 * member with value 3.
 */
using CommonService;
using CommonService.PubData;
using CommonService.Utils.Common;
using CommonService.Utils.Db;

namespace GoodsService.Bussiness
{
    public enum BackType
    {
        Sale = 0,  //销售
        BillBack = 1,//退单
        Back = 2,  //退货
    }

    public enum GoodsType
    {
        stPINZHONG = 0,
        stDALEI = 1,
        stXILEI = 2,
        stGOLD = 4,
    }

    public enum GoodsQueryType
    {

        Sale = 0,
        Back = 1,
        Query = 2,
    }

    public enum GoodsStatus
    {
        /// <summary>
        /// Special price is the only status below zero; normal is 0.
        /// </summary>
        SPXXZT_SPECIAL = -1, //特价
        SPXXZT_NORMAL = 0, //正常
        SPXXZT_WSH = 1, //未审核
        SPXXZT_TAOTAI = 2, //淘汰
        SPXXZT_XP = 3, //下跑
        SPXXZT_ZT = 4, //暂停
        SPXXZT_ZZ = 5, //停售
    }
}
