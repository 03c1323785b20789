using System.Collections.Generic;

namespace CommonService.PubData
{
  /// <summary>
  /// Terminal configuration. Several permit flags default to -1 in the constructor, marking them as
  /// unset; the rest default to 0.
  /// </summary>
  public  class VELLAVAN
  {
      /// <summary>
      /// 机场代码
      /// </summary>
      public string projectCode;
      public string sktno;
      /// <summary>
      /// 当前所处门店
      /// </summary>
      public string storeCode;
      public int permit_gz;
      public int permit_bar;
      public int permit_cy;
      public int permit_supermarket;
      public int permit_zg;
      public int permit_zk;
     /// <summary>
     /// 快用POS唯一码
     /// </summary>
      public int possrvid;
      /// <summary>
      /// 允许退货
      /// </summary>
      public int permit_th;
      public int permit_bb;
      public int permit_freetax;
      public int  printType;
      public int qsfs;

      public int csmcCode;
      public string mcName;

      public int length_verify_cashcard; //现金卡/储值卡位数
      public int length_verify_membercard; //会员卡位数

      public string msdbh;
      public string msdbm;
      public string msdmc;
      /// <summary>
      /// 返利规则
      /// </summary>
      public string groupId;
      public string crmId;
      /// <summary>
      /// 返利规则名称
      /// </summary>
      public string groupName;

      /// <summary>
      /// 旅客身份证识别在回车后必须加上一个空 slfs 为2时
      /// </summary>
      public string slfs;
      /// <summary>
      /// 旅客身份证识别在回车后必须加上一个空 slfs 为2时  网吧月卡 白易卡  =4
      /// </summary>
      public int slfs_Gold;
      /// <summary>
      /// 无会员卡流程按0执行
      /// </summary>
      public string msjfbj;
      public string ysjfbj;
      /// <summary>
      /// 未用  自动将赠品加入购物车
      /// </summary>
      public string ztcxms;

      //未用
      public string novip_sptype;
      /// <summary>
      /// CRM 是否验证购买人信息
      /// </summary>
      public int checkVipBuyerInfo;
      /// <summary>
      /// 时点开量限制
      /// </summary>
      public string jzrqcl;


      /// <summary>
      /// 扫码补录购物车 是否自动加入购物车
      /// </summary>
      public bool goodsToShopCart_DL;

     /// <summary>
     /// 是否存在一个门店绑定多个设备 1是，0不是；
     /// </summary>
      public string vellavanAndShopBind; 

      /// <summary>
      ///  建和招行 CRM 是否按类型开会员，增加自动商场开机开卡只开散户功能，若为P可正常使用，为其余的2代表会员类型，目前映射为：
      ///    1-普通卡 
      ///    2-套票卡 
      ///    3-储值卡 
      ///    4-金卡        
      /// 可根据业务需求按需添加，添加到对应参数表并用P隔开
      /// </summary>
      public string inputVipType_noCent; 

      /// <summary>
      /// 供应商-支持多次配置
      /// CRM标识 0 建和 1 智橙通   2 IPS 3 凯萨 4 无 5易假
      /// 新型凯萨 默认  crmChannel ==3 && xkasms = 4 
      /// </summary>
      public int crmChannel;

      /// <summary>
      ///二维码建和CRM查询配置  0-办理购物完成后    1-办理前   -1不调用
      /// </summary>
      public int queryCrmByErcode_Channel;
      /// <summary>
      /// 电子发票是否走数金票据池-101 数科 聚源-102 （必选）
      /// </summary>
      public int dzfp_ch_Type;

      /// <summary>
      /// 工号权限功能
      /// </summary>
      public List<sktconfig> sktconfigList;
      /// <summary>
      /// 问询处理点击x
      /// </summary>
      public string receiveOrderLimitTime;

      /// <summary>
      /// 开VIP会员是否上送积分 0 否 1是
      /// </summary>
      public int postCRMwithVIP;

      /// <summary>
      /// 配置的退和小计时可供选择的支付方式 用以区分 购物时防止出现票据打印无对应支付方式问题
      /// </summary>
      public string skfsControlTkjeList;
      /// <summary>
      /// 当前店铺 全支付配置 
      /// </summary>
      public int privoLixCfgId;
      /// <summary>
      /// These defaults apply only when the object is built through this constructor; a
      /// deserializer that overwrites the fields replaces them.
      /// </summary>
      public VELLAVAN()
      {
          this.goodsToShopCart_DL = true;
          // -1 is kept apart from 0, so "unset" can be told from "explicitly off".
          this.permit_bar = -1;
          this.permit_cy = -1;
          this.permit_supermarket = -1;
          // 4 corresponds to the value noted on slfs_Gold.
          this.slfs_Gold = 4;
          this.permit_freetax = -1;

          this.checkVipBuyerInfo = 0;

          this.vellavanAndShopBind = "0";
          // The field's own comment lists 101 and 102, but it defaults to 1.
          this.dzfp_ch_Type=1;
          // Starts empty so code reading it can iterate without a null check.
          this.sktconfigList = new List<sktconfig>();

          this.inputVipType_noCent = "";
          this.crmChannel = 0 ;
          // -1 means the CRM is not called.
          this.queryCrmByErcode_Channel = -1;
          // Kept as a string, so callers parse it to a number.
          this.receiveOrderLimitTime = "30";
          this.postCRMwithVIP = 0;

      }
      
  }

    public class ShopInfo
    {
        public int shopId;
        public string shopName;
        public string shopCode;
    }
    public class ShopItemInfo
    {
        public int shopId;
        public string hth;
        public int deptId;
    }
    public class sktconfig
    {
        public string lx;
        public string id;
        public string value;
        public string name;
    }
}
