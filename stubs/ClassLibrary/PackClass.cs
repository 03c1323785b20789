// Stand-in for the maker's ClassLibrary: PackClass.ParamObject holds SQL parameter values in the order
// of the statement's placeholders (Value1 for the first, Value2 for the second, ...).
namespace ClassLibrary
{
    public class PackClass
    {
        public class ParamObject<T1>
        {
            public ParamObject(T1 value1)
            {
                Value1 = value1;
            }
            public T1 Value1 { get; set; }
        }
        public class ParamObject<T1, T2>
        {
            public ParamObject(T1 value1, T2 value2)
            {
                Value1 = value1;
                Value2 = value2;
            }
            public T1 Value1 { get; set; }
            public T2 Value2 { get; set; }
        }
        public class ParamObject<T1, T2, T3, T4, T5>
        {
            public ParamObject(T1 value1, T2 value2, T3 value3, T4 value4, T5 value5)
            {
                Value1 = value1;
                Value2 = value2;
                Value3 = value3;
                Value4 = value4;
                Value5 = value5;
            }
            public T1 Value1 { get; set; }
            public T2 Value2 { get; set; }
            public T3 Value3 { get; set; }
            public T4 Value4 { get; set; }
            public T5 Value5 { get; set; }
        }
        public class ParamObject<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10>
        {
            public ParamObject(T1 value1, T2 value2, T3 value3, T4 value4, T5 value5, T6 value6, T7 value7, T8 value8, T9 value9, T10 value10)
            {
                Value1 = value1;
                Value2 = value2;
                Value3 = value3;
                Value4 = value4;
                Value5 = value5;
                Value6 = value6;
                Value7 = value7;
                Value8 = value8;
                Value9 = value9;
                Value10 = value10;
            }
            public T1 Value1 { get; set; }
            public T2 Value2 { get; set; }
            public T3 Value3 { get; set; }
            public T4 Value4 { get; set; }
            public T5 Value5 { get; set; }
            public T6 Value6 { get; set; }
            public T7 Value7 { get; set; }
            public T8 Value8 { get; set; }
            public T9 Value9 { get; set; }
            public T10 Value10 { get; set; }
        }
        public class ParamObject<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11>
        {
            public ParamObject(T1 value1, T2 value2, T3 value3, T4 value4, T5 value5, T6 value6, T7 value7, T8 value8, T9 value9, T10 value10, T11 value11)
            {
                Value1 = value1;
                Value2 = value2;
                Value3 = value3;
                Value4 = value4;
                Value5 = value5;
                Value6 = value6;
                Value7 = value7;
                Value8 = value8;
                Value9 = value9;
                Value10 = value10;
                Value11 = value11;
            }
            public T1 Value1 { get; set; }
            public T2 Value2 { get; set; }
            public T3 Value3 { get; set; }
            public T4 Value4 { get; set; }
            public T5 Value5 { get; set; }
            public T6 Value6 { get; set; }
            public T7 Value7 { get; set; }
            public T8 Value8 { get; set; }
            public T9 Value9 { get; set; }
            public T10 Value10 { get; set; }
            public T11 Value11 { get; set; }
        }
        public class ParamObject<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13>
        {
            public ParamObject(T1 value1, T2 value2, T3 value3, T4 value4, T5 value5, T6 value6, T7 value7, T8 value8, T9 value9, T10 value10, T11 value11, T12 value12, T13 value13)
            {
                Value1 = value1;
                Value2 = value2;
                Value3 = value3;
                Value4 = value4;
                Value5 = value5;
                Value6 = value6;
                Value7 = value7;
                Value8 = value8;
                Value9 = value9;
                Value10 = value10;
                Value11 = value11;
                Value12 = value12;
                Value13 = value13;
            }
            public T1 Value1 { get; set; }
            public T2 Value2 { get; set; }
            public T3 Value3 { get; set; }
            public T4 Value4 { get; set; }
            public T5 Value5 { get; set; }
            public T6 Value6 { get; set; }
            public T7 Value7 { get; set; }
            public T8 Value8 { get; set; }
            public T9 Value9 { get; set; }
            public T10 Value10 { get; set; }
            public T11 Value11 { get; set; }
            public T12 Value12 { get; set; }
            public T13 Value13 { get; set; }
        }
    }
}
