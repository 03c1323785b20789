using System;

namespace CommonService.PubData
{
    /// <summary>
    /// 接口请求监控记录（CheckAndSaveData.SaveRequest 写入 POSLOG）
    /// </summary>
    public class WebApiMonitorLog
    {
        public string ControllerName;                   //控制器名
        public DateTime ExecuteStartTime;               //开始时间
        public DateTime ExecuteEndTime;                 //结束时间
        public BaseParamInfo ActionParamsRequest;       //请求参数
        public string ActionParamsResponse;             //返回JSON
        /// <summary>
        /// Typed with an Object payload so results of any data type can be recorded in one log
        /// shape.
        /// </summary>
        public ResultInfo<Object> response;             //返回结果
    }
}
