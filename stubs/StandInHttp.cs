// Shared by the stand-ins of remote HTTP servers (stubs/<Name>/<Name>.exe, started by run.sh): serves one prefix on
// 127.0.0.1 and answers each request on the thread pool.
using System;
using System.Net;
using System.Threading;

namespace StandInHttpServer
{
    public static class StandInHttp
    {
        public static void Serve(string prefix, string name, Action<HttpListenerContext> answer)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine(name + " stand-in listening on " + prefix);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => answer(context));
            }
        }
    }
}
