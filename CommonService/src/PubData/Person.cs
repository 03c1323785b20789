/*
 * Describes an operator as properties over private fields: identity, department, password, shop,
 * spare string and integer slots, and a list of ERP permission points. Nothing is validated or
 * derived, and each getter returns exactly the value last set. Compared with BasePerson, it
 * carries the same identity fields and adds the password, shop name, spare slots and permission
 * list.
 */
using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace CommonService.PubData
{
    public class Person
    {

        private int personId;
        /// <summary>
        /// StaffId
        /// </summary>
        public int PersonId
        {
            get { return personId; }
            set { personId = value; }
        }

        // EmployeeId
        private string personCode;

        /// <summary>
        /// A string code kept apart from the integer PersonId. The two are set independently and
        /// nothing keeps them consistent.
        /// </summary>
        public string PersonCode
        {
            get { return personCode; }
            set { personCode = value; }
        }



        private string personName;
        /// <summary>
        /// EmployeeCnName
        /// </summary>
        public string PersonName
        {
            get { return personName; }
            set { personName = value; }
        }
        private int personDeptId;
        /// <summary>
        ///DepartmentId 
        /// </summary>

        public int PersonDeptId
        {
            get { return personDeptId; }
            set { personDeptId = value; }
        }
        private string personDeptCode;
        /// <summary>
        /// Department Code
        /// </summary>

        public string PersonDeptCode
        {
            get { return personDeptCode; }
            set { personDeptCode = value; }
        }

        private string personDeptName;
        public string PersonDeptName
        {
            get { return personDeptName; }
            set { personDeptName = value; }
        }
        /// <summary>
        /// Holds whatever string is assigned; this class neither transforms nor compares it.
        /// </summary>
        private string password;
        /// <summary>
        /// PassWord
        /// </summary>
        public string Password
        {
            get { return password; }
            set { password = value; }
        }

        private int shopid;
        /// <summary>
        /// ShopID
        /// </summary>
        public int ShopID
        {
            get { return shopid; }
            set { shopid = value; }
        }

        private string shopName;
        /// <summary>
        /// ShopName
        /// </summary>
        public string ShopName
        {
            get { return shopName; }
            set { shopName = value; }
        }
        private string oTherStr2;
        /// <summary>
        /// OTherStr2
        /// </summary>

        public string OTherStr2
        {
            get { return oTherStr2; }
            set { oTherStr2 = value; }
        }
        private string oTherStr3;
        /// <summary>
        /// OTherStr3
        /// </summary>

        public string OTherStr3
        {
            get { return oTherStr3; }
            set { oTherStr3 = value; }
        }
        /// <summary>
        /// A plain int. How its values map to permissions is not defined in this class, only in the
        /// code that reads it.
        /// </summary>
        private int oTherInt1;
        /// <summary>
        /// 自定义权限 收款权限，退货权限等等
        /// </summary>

        public int OTherInt1
        {
            get { return oTherInt1; }
            set { oTherInt1 = value; }
        }
        private int oTherInt2;
        /// <summary>
        /// 操作员类别   1:出纳 2：店长 3：超级用户
        /// </summary>

        public int OTherInt2
        {
            get { return oTherInt2; }
            set { oTherInt2 = value; }
        }
        private int oTherInt3;
        /// <summary>
        /// 安检员	班组
        /// </summary>

        public int OTherInt3
        {
            get { return oTherInt3; }
            set { oTherInt3 = value; }
        }

        /// <summary>
        /// The class never creates this list, so PermissionsList is null until assigned. Check for
        /// null before iterating it.
        /// </summary>
        private List<permissionsItem> permissionsList;
        /// <summary>
        /// ERP 权限集合
        /// </summary>

        public List<permissionsItem> PermissionsList
        {
            get { return permissionsList; }
            set { permissionsList = value; }
        }

    }

    /// <summary>
    /// One permission point. Every field, including value, is a string, so any numeric or flag
    /// value has to be parsed by the reader.
    /// </summary>
    public class permissionsItem
    {
        public string msgId;   //         权限点ID        
        public string value;     //       权限点值
        public string caption;
        public string lx;

    }

}
