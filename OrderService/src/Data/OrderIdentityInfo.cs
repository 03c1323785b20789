namespace OrderService.Data
{
    /// <summary>
    /// Traveller identity and departure details attached to an order. Property names are
    /// lowerCamel, which fixes the JSON keys. Renaming any of them changes the payload.
    /// </summary>
    public class OrderIdentityInfo
    {
        //取件方式
        //origin字段:undefined||true ==> 1  False ==> 2
        //isOnline = 1，buisinessType = 2 ==> 3  buisinessType = 3 ==> 4
        public int pickupType { get; set; }
        //取件号码
        public string pickupNo { get; set; }
        //取件分拣码-托运类型 isOnline = 1，buisinessType = 2/3
        public string sortNo { get; set; }
        //离境方式
        public int leaveType { get; set; }
        //旅客姓名
        public string passengerName { get; set; }
        //国籍 //台湾省:'49902', 香港特别行政区:'49901', 澳门特别行政区:'49903'
        public string nationality { get; set; }
        //生日，格式2023-05-08
        public string birthday { get; set; }
        //证件类型 6-大陆身份证,7-香港身份证,8-港澳通行证,9-台湾省居民居住证,10-其他,12 港澳居住证,13 台湾通行证,14外国人永久居留身份证
        public int idType { get; set; }
        //证件号: 从原接口人证识别解析
        public string idNo { get; set; }
        //证件号脱敏
        public string idNoSensitive { get; set; }
        //签发地
        public string permitplace { get; set; }
        //住址
        public string local { get; set; }
        //航班号
        public string flightNo { get; set; }
        //离境日期 格式2023-06-20
        public string leaveDate { get; set; }
        //承运部门 undefined
        public string chargeCustoms { get; set; }
        //口岸部门 defaultValue 默认上次选择的口岸部门
        public string portCustoms { get; set; }
        //离境口岸代码 undefined
        public string departureCustoms { get; set; }
        //离境口岸分拣码 undefined
        public string departureCustomsId { get; set; }
        //取件人姓名
        public string pickupName { get; set; }
        //是否线上订单
        public int isOnline { get; set; }
        //登机牌条码信息
        public string boardingPassInfo { get; set; }
        //手机号
        public string phone { get; set; }
        //手机号脱敏
        public string phoneSensitive { get; set; }
        //输入的证件输入方式 1、手动，2、OCR，3、人证识别,4、扫描港澳台证件  取消配送或补差价该字段置为null
        public string inputIdNoType { get; set; }
        //输入的航班号输入方式  1、手动  取消配送或补差价该字段置为null
        public string inputboardingPassType { get; set; }
        //销售小票号
        public string xsxph { get; set; }
        //是否为机组人员
        public int isAircrew { get; set; }
        //提货地点
        public string thdd { get; set; }
        //配送方式 1:送上飞机 2：送至各登机口 3：送至隔离区提货点 4：送至行李转盘,undefined(不传!)
        public int deliveryType { get; set; }
        //出发口岸
        public string depPort { get; set; }
        //到达口岸
        public string arrPort { get; set; }
        //客商端1s 2e
        public int ksed { get; set; }
        //机场端1s 2e
        public int jsed { get; set; }
        //前台国籍为New 离境人脸识别标识 1-人脸识别校验失败 2-人脸识别校验成功 3-未做人脸识别(未上传比对)
        public int idFaceConfirm { get; set; }
        //前台国籍为New 离境人脸识别唯一id
        public string idFaceConfirmid { get; set; }

    }
}
