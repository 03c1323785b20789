/*
 * Holds three public string fields, all null until assigned, with no behaviour.
 */
using System.Data.SqlClient;

namespace OrderService.Data
{
    public class xshtorderItem
    {
        public string xshth;
        public string orderno;
        public string fdbh;
    }

}
