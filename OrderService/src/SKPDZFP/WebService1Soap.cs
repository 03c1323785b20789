namespace OrderService.SKPDZFP
{
    /// <summary>
    /// SKP 电子发票 Web 服务（http://tempuri.org/ WebService1）的服务契约，WebService1SoapClient 按它调用
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName = "SKPDZFP.WebService1Soap")]
    public interface WebService1Soap
    {
        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/HelloWorld", ReplyAction = "*")]
        OrderService.SKPDZFP.HelloWorldResponse HelloWorld(OrderService.SKPDZFP.HelloWorldRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/HelloWorld", ReplyAction = "*")]
        System.Threading.Tasks.Task<OrderService.SKPDZFP.HelloWorldResponse> HelloWorldAsync(OrderService.SKPDZFP.HelloWorldRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/CancelPay", ReplyAction = "*")]
        OrderService.SKPDZFP.CancelPayResponse CancelPay(OrderService.SKPDZFP.CancelPayRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/CancelPay", ReplyAction = "*")]
        System.Threading.Tasks.Task<OrderService.SKPDZFP.CancelPayResponse> CancelPayAsync(OrderService.SKPDZFP.CancelPayRequest request);
    }
}
