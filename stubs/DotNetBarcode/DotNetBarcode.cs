// Stand-in for the DotNetBarcode library (class System.DotNetBarcode): draws a QR code (modules made by the served
// QRCoder package) into the given rectangle of a Graphics. Other barcode types are not drawn here.
using System.Collections;
using System.Drawing;
using QRCoder;

namespace System
{
    public class DotNetBarcode
    {
        public enum Types
        {
            JAPANPOST, QRCode, Code128
        }

        public Types Type { get; set; } = Types.QRCode;

        /// <summary>在 (X, Y, Width, Height) 内画出条码</summary>
        public void WriteBar(string Data, float X, float Y, float Width, float Height, Graphics g)
        {
            if (Type != Types.QRCode)
            {
                throw new NotSupportedException("DotNetBarcode stand-in draws QR codes only: " + Type);
            }
            using (QRCodeGenerator generator = new QRCodeGenerator())
            using (QRCodeData data = generator.CreateQrCode(Data, QRCodeGenerator.ECCLevel.M))
            {
                int n = data.ModuleMatrix.Count;
                float cellW = Width / n, cellH = Height / n;
                g.FillRectangle(Brushes.White, X, Y, Width, Height);
                for (int row = 0; row < n; row++)
                {
                    BitArray line = data.ModuleMatrix[row];
                    for (int col = 0; col < n; col++)
                    {
                        if (line[col])
                        {
                            g.FillRectangle(Brushes.Black, X + col * cellW, Y + row * cellH, cellW, cellH);
                        }
                    }
                }
            }
        }
    }
}
