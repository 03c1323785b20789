
/*
 * Declares two compile-time integer constants identifying payment-method types.
 */
namespace CrmService.Data
{
	public class PubPaymentParam
	{
		
		//支付方式类型。为了发布给集群版前台，所以重新组织的一些常量的定义
		public const int skNormalId=1;
		public const int skMbdyType=11;

	}
}
