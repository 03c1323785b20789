/*
 * Plain public fields for an operator's id, name, code, department and shop, with no logic.
 */
namespace CommonService.PubData
{
    public class BasePerson
    {
        public int personId;
        public string personName;
        public int personDeptId;
        public string personDeptCode;
        public string personDeptName;
        public string personCode;
        public int shopId;

    }
}
