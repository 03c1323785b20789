/*
 * Holds one sub-ticket record in five private fields, each read and written straight through its
 * matching property with no checks. The int fields read 0 and the two string fields read null
 * until assigned.
 */
namespace OrderService.Data
{
    public class SubTicket
    {
        private int subTicktInx;
        private int personId;
        private string personCode;
        private string personDeptCode;
        private int mobileBillId;

        public int SubTicktInx
        {
            get
            {
                return subTicktInx;
            }

            set
            {
                subTicktInx = value;
            }
        }

        public int PersonId
        {
            get
            {
                return personId;
            }

            set
            {
                personId = value;
            }
        }

        public string PersonCode
        {
            get
            {
                return personCode;
            }

            set
            {
                personCode = value;
            }
        }

        public string PersonDeptCode
        {
            get
            {
                return personDeptCode;
            }

            set
            {
                personDeptCode = value;
            }
        }

        /// <summary>
        /// Being an int, an unset MobileBillId reads 0, so callers cannot tell an unassigned id
        /// from an explicit 0.
        /// </summary>
        public int MobileBillId
        {
            get
            {
                return mobileBillId;
            }

            set
            {
                mobileBillId = value;
            }
        }
    }
}
