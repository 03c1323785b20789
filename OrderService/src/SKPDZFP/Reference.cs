namespace OrderService.SKPDZFP
{
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public class HelloWorldResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "HelloWorldResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public OrderService.SKPDZFP.HelloWorldResponseBody Body;

        public HelloWorldResponse()
        {
        }

        public HelloWorldResponse(OrderService.SKPDZFP.HelloWorldResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public class HelloWorldResponseBody
    {
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string HelloWorldResult;

        public HelloWorldResponseBody()
        {
        }

        public HelloWorldResponseBody(string HelloWorldResult)
        {
            this.HelloWorldResult = HelloWorldResult;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public class CancelPayRequest
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "CancelPay", Namespace = "http://tempuri.org/", Order = 0)]
        public OrderService.SKPDZFP.CancelPayRequestBody Body;

        public CancelPayRequest()
        {
        }

        public CancelPayRequest(OrderService.SKPDZFP.CancelPayRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public class CancelPayRequestBody
    {
        [System.Runtime.Serialization.DataMemberAttribute(Order = 0)]
        public double hsje;

        [System.Runtime.Serialization.DataMemberAttribute(Order = 1)]
        public double bhsje;

        [System.Runtime.Serialization.DataMemberAttribute(Order = 2)]
        public double se;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 3)]
        public string http_hc;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 4)]
        public string identity;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 5)]
        public string buyername;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 6)]
        public string phone;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 7)]
        public string orderno;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 8)]
        public string invoicedate;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 9)]
        public string clerk;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 10)]
        public string salephone;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 11)]
        public string saleaddress;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 12)]
        public string saletaxnum;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 13)]
        public string kptype;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 14)]
        public string fpdm;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 15)]
        public string fphm;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 16)]
        public OrderService.SKPDZFP.BillingDetail[] detail;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 17)]
        public string fpqqlsh;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 18)]
        public string message;

        public CancelPayRequestBody()
        {
        }

        public CancelPayRequestBody(double hsje, double bhsje, double se, string http_hc, string identity, string buyername, string phone, string orderno, string invoicedate, string clerk, string salephone, string saleaddress, string saletaxnum, string kptype, string fpdm, string fphm, OrderService.SKPDZFP.BillingDetail[] detail, string fpqqlsh, string message)
        {
            this.hsje = hsje;
            this.bhsje = bhsje;
            this.se = se;
            this.http_hc = http_hc;
            this.identity = identity;
            this.buyername = buyername;
            this.phone = phone;
            this.orderno = orderno;
            this.invoicedate = invoicedate;
            this.clerk = clerk;
            this.salephone = salephone;
            this.saleaddress = saleaddress;
            this.saletaxnum = saletaxnum;
            this.kptype = kptype;
            this.fpdm = fpdm;
            this.fphm = fphm;
            this.detail = detail;
            this.fpqqlsh = fpqqlsh;
            this.message = message;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public class CancelPayResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "CancelPayResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public OrderService.SKPDZFP.CancelPayResponseBody Body;

        public CancelPayResponse()
        {
        }

        public CancelPayResponse(OrderService.SKPDZFP.CancelPayResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public class CancelPayResponseBody
    {
        [System.Runtime.Serialization.DataMemberAttribute(Order = 0)]
        public int CancelPayResult;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string fpqqlsh;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 2)]
        public string message;

        public CancelPayResponseBody()
        {
        }

        public CancelPayResponseBody(int CancelPayResult, string fpqqlsh, string message)
        {
            this.CancelPayResult = CancelPayResult;
            this.fpqqlsh = fpqqlsh;
            this.message = message;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class WebService1SoapClient : System.ServiceModel.ClientBase<OrderService.SKPDZFP.WebService1Soap>, OrderService.SKPDZFP.WebService1Soap
    {
        public WebService1SoapClient()
        {
        }

        public WebService1SoapClient(string endpointConfigurationName) :
                base(endpointConfigurationName)
        {
        }

        public WebService1SoapClient(string endpointConfigurationName, string remoteAddress) :
                base(endpointConfigurationName, remoteAddress)
        {
        }

        public WebService1SoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) :
                base(endpointConfigurationName, remoteAddress)
        {
        }

        public WebService1SoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) :
                base(binding, remoteAddress)
        {
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        OrderService.SKPDZFP.HelloWorldResponse OrderService.SKPDZFP.WebService1Soap.HelloWorld(OrderService.SKPDZFP.HelloWorldRequest request)
        {
            return base.Channel.HelloWorld(request);
        }

        public string HelloWorld()
        {
            OrderService.SKPDZFP.HelloWorldRequest inValue = new OrderService.SKPDZFP.HelloWorldRequest();
            inValue.Body = new OrderService.SKPDZFP.HelloWorldRequestBody();
            OrderService.SKPDZFP.HelloWorldResponse retVal = ((OrderService.SKPDZFP.WebService1Soap)(this)).HelloWorld(inValue);
            return retVal.Body.HelloWorldResult;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<OrderService.SKPDZFP.HelloWorldResponse> OrderService.SKPDZFP.WebService1Soap.HelloWorldAsync(OrderService.SKPDZFP.HelloWorldRequest request)
        {
            return base.Channel.HelloWorldAsync(request);
        }

        public System.Threading.Tasks.Task<OrderService.SKPDZFP.HelloWorldResponse> HelloWorldAsync()
        {
            OrderService.SKPDZFP.HelloWorldRequest inValue = new OrderService.SKPDZFP.HelloWorldRequest();
            inValue.Body = new OrderService.SKPDZFP.HelloWorldRequestBody();
            return ((OrderService.SKPDZFP.WebService1Soap)(this)).HelloWorldAsync(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        OrderService.SKPDZFP.CancelPayResponse OrderService.SKPDZFP.WebService1Soap.CancelPay(OrderService.SKPDZFP.CancelPayRequest request)
        {
            return base.Channel.CancelPay(request);
        }

        public int CancelPay(double hsje, double bhsje, double se, string http_hc, string identity, string buyername, string phone, string orderno, string invoicedate, string clerk, string salephone, string saleaddress, string saletaxnum, string kptype, string fpdm, string fphm, OrderService.SKPDZFP.BillingDetail[] detail, ref string fpqqlsh, ref string message)
        {
            OrderService.SKPDZFP.CancelPayRequest inValue = new OrderService.SKPDZFP.CancelPayRequest();
            inValue.Body = new OrderService.SKPDZFP.CancelPayRequestBody();
            inValue.Body.hsje = hsje;
            inValue.Body.bhsje = bhsje;
            inValue.Body.se = se;
            inValue.Body.http_hc = http_hc;
            inValue.Body.identity = identity;
            inValue.Body.buyername = buyername;
            inValue.Body.phone = phone;
            inValue.Body.orderno = orderno;
            inValue.Body.invoicedate = invoicedate;
            inValue.Body.clerk = clerk;
            inValue.Body.salephone = salephone;
            inValue.Body.saleaddress = saleaddress;
            inValue.Body.saletaxnum = saletaxnum;
            inValue.Body.kptype = kptype;
            inValue.Body.fpdm = fpdm;
            inValue.Body.fphm = fphm;
            inValue.Body.detail = detail;
            inValue.Body.fpqqlsh = fpqqlsh;
            inValue.Body.message = message;
            OrderService.SKPDZFP.CancelPayResponse retVal = ((OrderService.SKPDZFP.WebService1Soap)(this)).CancelPay(inValue);
            fpqqlsh = retVal.Body.fpqqlsh;
            message = retVal.Body.message;
            return retVal.Body.CancelPayResult;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<OrderService.SKPDZFP.CancelPayResponse> OrderService.SKPDZFP.WebService1Soap.CancelPayAsync(OrderService.SKPDZFP.CancelPayRequest request)
        {
            return base.Channel.CancelPayAsync(request);
        }

        public System.Threading.Tasks.Task<OrderService.SKPDZFP.CancelPayResponse> CancelPayAsync(double hsje, double bhsje, double se, string http_hc, string identity, string buyername, string phone, string orderno, string invoicedate, string clerk, string salephone, string saleaddress, string saletaxnum, string kptype, string fpdm, string fphm, OrderService.SKPDZFP.BillingDetail[] detail, string fpqqlsh, string message)
        {
            OrderService.SKPDZFP.CancelPayRequest inValue = new OrderService.SKPDZFP.CancelPayRequest();
            inValue.Body = new OrderService.SKPDZFP.CancelPayRequestBody();
            inValue.Body.hsje = hsje;
            inValue.Body.bhsje = bhsje;
            inValue.Body.se = se;
            inValue.Body.http_hc = http_hc;
            inValue.Body.identity = identity;
            inValue.Body.buyername = buyername;
            inValue.Body.phone = phone;
            inValue.Body.orderno = orderno;
            inValue.Body.invoicedate = invoicedate;
            inValue.Body.clerk = clerk;
            inValue.Body.salephone = salephone;
            inValue.Body.saleaddress = saleaddress;
            inValue.Body.saletaxnum = saletaxnum;
            inValue.Body.kptype = kptype;
            inValue.Body.fpdm = fpdm;
            inValue.Body.fphm = fphm;
            inValue.Body.detail = detail;
            inValue.Body.fpqqlsh = fpqqlsh;
            inValue.Body.message = message;
            return ((OrderService.SKPDZFP.WebService1Soap)(this)).CancelPayAsync(inValue);
        }
    }
}
