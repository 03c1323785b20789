using System;
using System.Runtime.Serialization;
using System.ServiceModel;




namespace OrderService.SKPDZFP
{
    /// <summary>
    /// BillingDetail
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name = "BillingDetail", Namespace = "http://tempuri.org/")]
    [System.SerializableAttribute()]
    public class BillingDetail : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged
    {

        [NonSerialized]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;

        [OptionalField()]
        private string goodsnameField;

        [OptionalField()]
        private string numField;

        [OptionalField()]
        private string hsbzField;

        [OptionalField()]
        private string priceField;

        [OptionalField()]
        private string taxrateField;

        [OptionalField()]
        private string specField;

        [OptionalField()]
        private string unitField;

        [OptionalField()]
        private string spbmField;

        [OptionalField()]
        private string zsbmField;

        [OptionalField()]
        private string fphxzField;

        [OptionalField()]
        private string yhzcbsField;

        [OptionalField()]
        private string zzstsglField;

        [OptionalField()]
        private string lslbsField;

        [OptionalField()]
        private string taxField;

        [OptionalField()]
        private string taxamtField;

        [OptionalField()]
        private string taxfreeamtField;

        private int tckt_inxField;

        private int inxField;

        private int sp_idField;

        private double xsslField;

        private double hsjeField;

        private double bhsjeField;

        private double seField;

        private double slField;

        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData
        {
            get
            {
                return this.extensionDataField;
            }
            set
            {
                this.extensionDataField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false)]
        public string goodsname
        {
            get
            {
                return this.goodsnameField;
            }
            set
            {
                if ((object.ReferenceEquals(this.goodsnameField, value) != true))
                {
                    this.goodsnameField = value;
                    this.RaisePropertyChanged("goodsname");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false)]
        public string num
        {
            get
            {
                return this.numField;
            }
            set
            {
                if ((object.ReferenceEquals(this.numField, value) != true))
                {
                    this.numField = value;
                    this.RaisePropertyChanged("num");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 2)]
        public string hsbz
        {
            get
            {
                return this.hsbzField;
            }
            set
            {
                if ((object.ReferenceEquals(this.hsbzField, value) != true))
                {
                    this.hsbzField = value;
                    this.RaisePropertyChanged("hsbz");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 3)]
        public string price
        {
            get
            {
                return this.priceField;
            }
            set
            {
                if ((object.ReferenceEquals(this.priceField, value) != true))
                {
                    this.priceField = value;
                    this.RaisePropertyChanged("price");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 4)]
        public string taxrate
        {
            get
            {
                return this.taxrateField;
            }
            set
            {
                if ((object.ReferenceEquals(this.taxrateField, value) != true))
                {
                    this.taxrateField = value;
                    this.RaisePropertyChanged("taxrate");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 5)]
        public string spec
        {
            get
            {
                return this.specField;
            }
            set
            {
                if ((object.ReferenceEquals(this.specField, value) != true))
                {
                    this.specField = value;
                    this.RaisePropertyChanged("spec");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 6)]
        public string unit
        {
            get
            {
                return this.unitField;
            }
            set
            {
                if ((object.ReferenceEquals(this.unitField, value) != true))
                {
                    this.unitField = value;
                    this.RaisePropertyChanged("unit");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 7)]
        public string spbm
        {
            get
            {
                return this.spbmField;
            }
            set
            {
                if ((object.ReferenceEquals(this.spbmField, value) != true))
                {
                    this.spbmField = value;
                    this.RaisePropertyChanged("spbm");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 8)]
        public string zsbm
        {
            get
            {
                return this.zsbmField;
            }
            set
            {
                if ((object.ReferenceEquals(this.zsbmField, value) != true))
                {
                    this.zsbmField = value;
                    this.RaisePropertyChanged("zsbm");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 9)]
        public string fphxz
        {
            get
            {
                return this.fphxzField;
            }
            set
            {
                if ((object.ReferenceEquals(this.fphxzField, value) != true))
                {
                    this.fphxzField = value;
                    this.RaisePropertyChanged("fphxz");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 10)]
        public string yhzcbs
        {
            get
            {
                return this.yhzcbsField;
            }
            set
            {
                if ((object.ReferenceEquals(this.yhzcbsField, value) != true))
                {
                    this.yhzcbsField = value;
                    this.RaisePropertyChanged("yhzcbs");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 11)]
        public string zzstsgl
        {
            get
            {
                return this.zzstsglField;
            }
            set
            {
                if ((object.ReferenceEquals(this.zzstsglField, value) != true))
                {
                    this.zzstsglField = value;
                    this.RaisePropertyChanged("zzstsgl");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 12)]
        public string lslbs
        {
            get
            {
                return this.lslbsField;
            }
            set
            {
                if ((object.ReferenceEquals(this.lslbsField, value) != true))
                {
                    this.lslbsField = value;
                    this.RaisePropertyChanged("lslbs");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 13)]
        public string tax
        {
            get
            {
                return this.taxField;
            }
            set
            {
                if ((object.ReferenceEquals(this.taxField, value) != true))
                {
                    this.taxField = value;
                    this.RaisePropertyChanged("tax");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 14)]
        public string taxamt
        {
            get
            {
                return this.taxamtField;
            }
            set
            {
                if ((object.ReferenceEquals(this.taxamtField, value) != true))
                {
                    this.taxamtField = value;
                    this.RaisePropertyChanged("taxamt");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 15)]
        public string taxfreeamt
        {
            get
            {
                return this.taxfreeamtField;
            }
            set
            {
                if ((object.ReferenceEquals(this.taxfreeamtField, value) != true))
                {
                    this.taxfreeamtField = value;
                    this.RaisePropertyChanged("taxfreeamt");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true, Order = 16)]
        public int tckt_inx
        {
            get
            {
                return this.tckt_inxField;
            }
            set
            {
                if ((this.tckt_inxField.Equals(value) != true))
                {
                    this.tckt_inxField = value;
                    this.RaisePropertyChanged("tckt_inx");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true, Order = 17)]
        public int inx
        {
            get
            {
                return this.inxField;
            }
            set
            {
                if ((this.inxField.Equals(value) != true))
                {
                    this.inxField = value;
                    this.RaisePropertyChanged("inx");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true, Order = 18)]
        public int sp_id
        {
            get
            {
                return this.sp_idField;
            }
            set
            {
                if ((this.sp_idField.Equals(value) != true))
                {
                    this.sp_idField = value;
                    this.RaisePropertyChanged("sp_id");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true, Order = 19)]
        public double xssl
        {
            get
            {
                return this.xsslField;
            }
            set
            {
                if ((this.xsslField.Equals(value) != true))
                {
                    this.xsslField = value;
                    this.RaisePropertyChanged("xssl");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true, Order = 20)]
        public double hsje
        {
            get
            {
                return this.hsjeField;
            }
            set
            {
                if ((this.hsjeField.Equals(value) != true))
                {
                    this.hsjeField = value;
                    this.RaisePropertyChanged("hsje");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true, Order = 21)]
        public double bhsje
        {
            get
            {
                return this.bhsjeField;
            }
            set
            {
                if ((this.bhsjeField.Equals(value) != true))
                {
                    this.bhsjeField = value;
                    this.RaisePropertyChanged("bhsje");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true, Order = 22)]
        public double se
        {
            get
            {
                return this.seField;
            }
            set
            {
                if ((this.seField.Equals(value) != true))
                {
                    this.seField = value;
                    this.RaisePropertyChanged("se");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true, Order = 23)]
        public double sl
        {
            get
            {
                return this.slField;
            }
            set
            {
                if ((this.slField.Equals(value) != true))
                {
                    this.slField = value;
                    this.RaisePropertyChanged("sl");
                }
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null))
            {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public class HelloWorldRequest
    {

        [System.ServiceModel.MessageBodyMemberAttribute(Name = "HelloWorld", Namespace = "http://tempuri.org/", Order = 0)]
        public OrderService.SKPDZFP.HelloWorldRequestBody Body;

        public HelloWorldRequest()
        {
        }

        public HelloWorldRequest(OrderService.SKPDZFP.HelloWorldRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute()]
    public class HelloWorldRequestBody
    {

        public HelloWorldRequestBody()
        {
        }
    }
}
