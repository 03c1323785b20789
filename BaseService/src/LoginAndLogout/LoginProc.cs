/*
 * Declares an empty login class in this namespace; it has no members.
 */
using System.Dynamic;

using CommonService;
using CommonService.PubData;
using CommonService.Utils.Common;
using CommonService.Utils.Db;
using BaseService.LoginAndLogout.DB;

namespace BaseService.LoginAndLogout
{
    public class LoginProc
    {
    }
}
