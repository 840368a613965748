// Stand-in for ThoughtWorks.QRCode.Codec.QRCodeEncoder: encodes text as a QR code through the
// QRCoder package and draws it the way the ThoughtWorks encoder did: a System.Drawing bitmap with
// QRCodeScale pixels a module, black on white, without a quiet zone around it. The text goes in
// byte mode as UTF-8, at the version and error correction level set (version 0 = the smallest that
// fits); text too long for the version throws.
using System;
using System.Collections;
using System.Drawing;
using QRCoder;

namespace ThoughtWorks.QRCode.Codec
{
    public class QRCodeEncoder
    {
        public enum ENCODE_MODE
        {
            BYTE
        }

        public enum ERROR_CORRECTION
        {
            L,
            M,
            Q,
            H
        }

        public QRCodeEncoder()
        {
            QRCodeEncodeMode = ENCODE_MODE.BYTE;
            QRCodeErrorCorrect = ERROR_CORRECTION.M;
            QRCodeScale = 4;
            QRCodeVersion = 7;
        }

        public ENCODE_MODE QRCodeEncodeMode { get; set; }

        public ERROR_CORRECTION QRCodeErrorCorrect { get; set; }

        public int QRCodeScale { get; set; }

        public int QRCodeVersion { get; set; }

        public Bitmap Encode(string content)
        {
            QRCodeData data;
            using (var generator = new QRCodeGenerator())
                data = generator.CreateQrCode(content, Level(QRCodeErrorCorrect), true, false, QRCodeGenerator.EciMode.Default,
                    QRCodeVersion > 0 ? QRCodeVersion : -1);
            using (data)
            {
                const int quietZone = 4;
                int modules = data.ModuleMatrix.Count - 2 * quietZone;
                int scale = Math.Max(1, QRCodeScale);
                var image = new Bitmap(modules * scale + 1, modules * scale + 1);
                using (Graphics g = Graphics.FromImage(image))
                {
                    g.Clear(Color.White);
                    for (int y = 0; y < modules; y++)
                    {
                        BitArray row = data.ModuleMatrix[y + quietZone];
                        for (int x = 0; x < modules; x++)
                            if (row[x + quietZone])
                                g.FillRectangle(Brushes.Black, x * scale, y * scale, scale, scale);
                    }
                }
                return image;
            }
        }

        private static QRCodeGenerator.ECCLevel Level(ERROR_CORRECTION level)
        {
            switch (level)
            {
                case ERROR_CORRECTION.L: return QRCodeGenerator.ECCLevel.L;
                case ERROR_CORRECTION.Q: return QRCodeGenerator.ECCLevel.Q;
                case ERROR_CORRECTION.H: return QRCodeGenerator.ECCLevel.H;
                default: return QRCodeGenerator.ECCLevel.M;
            }
        }
    }
}
