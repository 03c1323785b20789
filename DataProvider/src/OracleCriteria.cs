/*
 * Criteria class whose only change from CriteriaBase is the ":" prefix for named parameters, as in
 * ":id".
 */
namespace DataProvider
{
    /// <summary>
    /// 附加查询条件类
    /// </summary>
	public class OracleCriteria: CriteriaBase
	{
       protected override string PRE_PARAM
       {
           get { return ":"; }
       }
       /// <summary>
       /// 创建附件查询条件对象
       /// </summary>
       public OracleCriteria()
       {

       }
	}
}
