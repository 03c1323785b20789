/*
 * Holds one sort rule: field names plus a single ascending flag covering all of them; marked
 * serializable.
 */
namespace DataProvider
{
    /// <summary>
    /// 排序依据
    /// </summary>
    [System.Serializable]
    public class SortCondition
    {
        /// <summary>
        /// 字段
        /// </summary>
        private string[] _fields;

        /// <summary>
        /// 是否为升序
        /// </summary>
        private bool _isAsc;

        /// <summary>
        /// 字段
        /// </summary>
        public string[] Fields
        {
            get
            {
                // Returns the stored array itself, so element edits change this condition.
                return _fields;
            }
            set
            {
                // Stores the reference unchecked; null is accepted.
                _fields = value;
            }
        }

        /// <summary>
        /// 是否为升序
        /// </summary>
        public bool IsAsc
        {
            get
            {
                return _isAsc;
            }
            set
            {
                // Left unset, the flag stays false (not ascending).
                _isAsc = value;
            }
        }
    }
}
