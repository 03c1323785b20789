/*
 * Small helper types for HTTP work. One bundles cookies with a referer, one carries a file's bytes
 * and its form field name for upload, one reports download progress as fixed byte counts, and one
 * decides whether to accept a server certificate. The upload type either reads the whole file from
 * disk at construction or takes bytes the caller already has. The certificate type accepts a
 * certificate only when its reported problem code is zero, whatever its name suggests.
 */
using System;
using System.Net;
using System.IO;
using System.Web;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace PaymentLib.MChinaUms
{
    public class HttpClientContext
    {
        public CookieCollection Cookies { get; set; }
        public string Referer { get; set; }
    }

    public class HttpUploadingFile
    {
        public string FileName { get; set; }

        public string FieldName { get; set; }

        public byte[] Data { get; set; }

        public HttpUploadingFile(string fileName, string fieldName)
        {
            FileName = fileName;
            FieldName = fieldName;
            // FileMode.Open throws if the file does not exist; the buffer is sized from the stream
            // length before reading.
            using (FileStream fs = new FileStream(fileName, FileMode.Open))
            {
                byte[] buffer = new byte[fs.Length];
                fs.Read(buffer, 0, buffer.Length);
                Data = buffer;
            }
        }

        public HttpUploadingFile(byte[] data, string fileName, string fieldName)
        {
            // The caller's array reference is kept, so later changes to that array show through
            // Data.
            Data = data;
            FileName = fileName;
            FieldName = fieldName;
        }
    }

    public class StatusUpdateEventArgs : EventArgs
    {
        /// <summary>
        /// Both counts are readonly and set once in the constructor, so a handler sees a fixed
        /// snapshot.
        /// </summary>
        private readonly int _bytesGot;
        private readonly int _bytesTotal;
        public StatusUpdateEventArgs(int got, int total)
        {
            this._bytesGot = got;
            this._bytesTotal = total;
        }

        public int BytesGot
        {
            get
            {
                return _bytesGot;
            }
        }

        public int BytesTotal
        {
            get
            {
                return _bytesTotal;
            }
        }


    }

    /// <summary>
    /// 对web服务器提供的证书，仅接收校验无误的证书。
    /// </summary>
    class AcceptAllCertificatePolicy : ICertificatePolicy
    {
        public AcceptAllCertificatePolicy()
        {
        }


        public bool CheckValidationResult(ServicePoint sPoint,
           System.Security.Cryptography.X509Certificates.X509Certificate cert,
           WebRequest wRequest, int certProb)
        {
            // Returns true only for problem code zero; any nonzero code rejects the certificate.
            return certProb == 0;
        }
    }
}
