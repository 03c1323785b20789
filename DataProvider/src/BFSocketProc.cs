/*
 * Sends one text message to a TCP endpoint on a new thread for each call, without waiting for the
 * result. SendThread appends the end marker to the content and puts a fixed-size header in front
 * of it, made of the start marker and the payload's byte count. It pads the frame to an even
 * length, writes it with a single Send, then shuts down and closes the socket. The optional
 * callback reports the outcome: the original content with a null exception when the send path
 * finishes, or the exception message and the exception on failure. The end marker is always passed
 * as the second argument.
 */
using System.Net;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System;
using System.Collections.Generic;

namespace DataProvider
{
    internal class BFSocketProc
    {
        static string EndFlag = "<EOF>";
        static string StartFlag = "<BFSYSTEM>";
        /// <summary>
        /// Header size in bytes: the marker, "#" and the length digits are zero-padded up to it.
        /// The marker and "#" take 11 bytes, so the payload length can have at most nine digits
        /// before the pad size would turn negative.
        /// </summary>
        static int verifyLength = 20;

        /// <summary>
        /// 发送请求
        /// </summary>
        public static void SendThread(string IP, string port, string content, Action<string, string, Exception> action)
        {
            Thread thread = new Thread(() =>
            {
                string msgReqOrg = content + EndFlag;
                try
                {
                    //ip Add class
                    IPAddress serverIpAdd = IPAddress.Parse(IP);
                    int serverPort = int.Parse(port);
                    IPEndPoint serverNode = new IPEndPoint(serverIpAdd, serverPort);
                    //需要一个客户端的socket  使用tcp协议
                    Socket client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    // A send timeout of zero means Send waits without limit.
                    client.SendTimeout = 0;
                    try
                    {
                        //链接对应的服务器
                        client.Connect(serverNode);
                        if (client.Connected)
                        {
                            byte[] buffer = Encoding.Default.GetBytes(msgReqOrg);
                            //添加验证头
                            byte[] verifyByte = Encoding.Default.GetBytes(StartFlag + "#" + buffer.Length);
                            var head = new List<Byte>(verifyByte);
                            head.InsertRange(verifyByte.Length, new byte[verifyLength - verifyByte.Length]);
                            verifyByte = head.ToArray();

                            var verify = new List<Byte>(buffer);
                            verify.InsertRange(0, verifyByte);

                            //奇数长度时补0
                            if ((verify.Count) % 2 != 0)
                            {
                                verify.Insert(verify.Count, (byte)0);
                            }

                            byte[] frame = verify.ToArray();

                            //开始发送
                            int byteNum =client.Send(frame);

                            //关闭
                            client.Shutdown(SocketShutdown.Both);
                        }
                        // Reached whether or not Connected was true, so the callback reports
                        // success with the original content even when nothing was written.
                        client.Close();
                        if (action != null)
                        {
                            action(content, EndFlag, null);
                        }
                    }
                    catch (System.ArgumentNullException ae)
                    {
                        if (action != null)
                        {
                            action(ae.Message,EndFlag, ae);
                        }
                    }
                    catch (SocketException se)
                    {
                        if (action != null)
                        {
                            action(se.Message, EndFlag, se);
                        }
                    }
                    catch (Exception ex)
                    {
                        if (action != null)
                        {
                            action(ex.Message, EndFlag, ex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (action != null)
                    {
                        action(ex.Message, EndFlag, ex);
                    }
                }
            });
            thread.Start();
        }
    }
}
