/*
 * Carries one SQL statement with its named parameter values and a count, and makes copies whose
 * value lists can change without touching the original. Clone copies the SQL text and Len, then
 * passes every dictionary value through CloneValue. A field descriptor gets a new object with a
 * fresh list. An ICloneable value is cloned. Any other value is shared between the copy and the
 * original.
 */
using System;
using System.Collections.Generic;

namespace DataProvider
{
    [Serializable]
    public class BatchDMLParameter
    {
        //SQL语句
        public string rSQL;
        //参数值列表
        public Dictionary<string, object> fieldValueInfoList;
        //参数值的个数
        public int Len;

        public BatchDMLParameter()
        {
            fieldValueInfoList = new Dictionary<string, object>();
        }
        public BatchDMLParameter Clone()
        {
            BatchDMLParameter copy = new BatchDMLParameter();
            copy.rSQL = this.rSQL;
            copy.Len = this.Len;
            // A null source dictionary gives the copy a null dictionary, replacing the empty one
            // the constructor created.
            if (this.fieldValueInfoList == null)
            {
                copy.fieldValueInfoList = null;
            }
            else
            {
                foreach (KeyValuePair<string, object> item in this.fieldValueInfoList)
                {
                    copy.fieldValueInfoList.Add(item.Key, CloneValue(item.Value));
                }
            }
            return copy;
        }

        //复制参数值
        private static object CloneValue(object value)
        {
            BatchDMLFieldInfo fieldInfo = value as BatchDMLFieldInfo;
            if (fieldInfo != null)
            {
                BatchDMLFieldInfo fieldCopy = new BatchDMLFieldInfo();
                fieldCopy.fieldName = fieldInfo.fieldName;
                // The new list holds the same element references, so adding or removing items is
                // independent but the elements themselves are shared.
                fieldCopy.fieldValueList = fieldInfo.fieldValueList == null ? null : new List<object>(fieldInfo.fieldValueList);
                fieldCopy.isPrimaryKey = fieldInfo.isPrimaryKey;
                return fieldCopy;
            }
            ICloneable cloneable = value as ICloneable;
            if (cloneable != null)
            {
                return cloneable.Clone();
            }
            // Values that are neither field descriptors nor ICloneable come back unchanged, so the
            // copy and the original point at the same object.
            return value;
        }
    }

    //类
    [Serializable]
    public class BatchDMLFieldInfo
    {
        public string fieldName;
        //日期列表
        public List<object> fieldValueList;
        //主键
        public bool isPrimaryKey = false;

        public BatchDMLFieldInfo()
        {
        }
    }
}
