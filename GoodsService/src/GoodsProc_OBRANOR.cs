/*
 * Declares an internal goods-processing class that has no members yet.
 */
using CommonService;
using CommonService.PubData;
using CommonService.Utils.Db;
using System.Data.Common;
using System.Collections.Concurrent;
using System.Net.NetworkInformation;

namespace GoodsService.Bussiness
{
    class GoodsProc_OBRANOR
    {
    }
}
