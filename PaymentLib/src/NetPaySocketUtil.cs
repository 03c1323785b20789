/*
 * Sends a string to a signing service over TCP and returns the service's reply as text. The
 * request is GBK-encoded with CRLF appended to mark the end of the frame. The reply is gathered
 * chunk by chunk until a chunk ends in a newline byte or the peer closes, then decoded as GBK.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

public class NetPaySocketUtil
{
    public NetPaySocketUtil()
    { }

    /// <summary>
    /// 向IPAddr主机的port端口发送signStr进行签名，并返回签名结果
    /// </summary>
    /// <param name="IPAddr">主机IP地址</param>
    /// <param name="port">端口</param>
    /// <param name="signStr">要签名的数据字符串</param>
    /// <returns>签名之后结果字符串</returns>
    public string exeSign(string IPAddr, int port, string signStr)
    {
        Socket socket_dst = new Socket(AddressFamily.InterNetwork,
        SocketType.Stream, ProtocolType.Tcp);

        //获取服务器端的IP和端口
        IPEndPoint endPoint = new IPEndPoint(IPAddress.Parse(IPAddr), port);
        try
        {
            //与服务器端建立连接
            socket_dst.Connect(endPoint);
        }
        catch (SocketException)
        {
            // Only a failed Connect gives null; a malformed IPAddr throws from IPAddress.Parse
            // before the try.
            return null;
        }

        /*以回车换行符作为帧尾结束标志*/
        signStr += "\r\n";

        //向签名库发送请求签名
        socket_dst.Send(Encoding.GetEncoding("GBK").GetBytes(signStr));

        //定义缓冲区
        byte[] OutBuff = new byte[2048];

        //接收签名之后的数据，并保存到OutBuff缓冲区
        MemoryStream received = new MemoryStream();
        int iRtn;
        // Receive returning 0 means the peer closed, which also ends the loop.
        while ((iRtn = socket_dst.Receive(OutBuff)) > 0)
        {
            // Only the last byte of each chunk is checked; a 10-byte read ending in '\n' stops
            // reading.
            received.Write(OutBuff, 0, iRtn);
            /*以回车换行符作为帧尾结束标志*/
            if (OutBuff[iRtn - 1] == (byte)'\n')
            {
                break;
            }
        }

        //socket结束连接时执行以下代码
        socket_dst.Shutdown(SocketShutdown.Both);
        socket_dst.Close();

        //返回签名结果
        byte[] allBytes = received.ToArray();
        // The returned text keeps the trailing CRLF, and is empty if nothing arrived.
        return Encoding.GetEncoding("GBK").GetString(allBytes, 0, allBytes.Length);
    }
}
