// Stand-in for the LZMA SDK's C# coder (SevenZip.Compression.LZMA), which no registry serves.
// Only the members Resources/CompressString.cs calls; SharpCompress's LzmaStream does the work.
// Layout as the SDK writes it: 5 property bytes from WriteCoderProperties, then the raw stream.
using System.IO;
using SharpCompress.Compressors.LZMA;

namespace SevenZip
{
    public interface ICodeProgress
    {
        void SetProgress(long inSize, long outSize);
    }
}

namespace SevenZip.Compression.LZMA
{
    public class Encoder
    {
        private readonly LzmaEncoderProperties properties = new LzmaEncoderProperties();

        public void WriteCoderProperties(Stream outStream)
        {
            using (var probe = new LzmaStream(properties, false, new MemoryStream()))
            {
                outStream.Write(probe.Properties, 0, probe.Properties.Length);
            }
        }

        public void Code(Stream inStream, Stream outStream, long inSize, long outSize, ICodeProgress progress)
        {
            var lzma = new LzmaStream(properties, false, outStream);
            inStream.CopyTo(lzma);
            lzma.Dispose();
        }
    }

    public class Decoder
    {
        private byte[] properties;

        public void SetDecoderProperties(byte[] properties)
        {
            this.properties = properties;
        }

        // The SDK's decoder stops at outSize and reads only what it needs; inSize is not a bound.
        public void Code(Stream inStream, Stream outStream, long inSize, long outSize, ICodeProgress progress)
        {
            if (outSize == 0)
            {
                return;
            }
            using (var lzma = new LzmaStream(properties, inStream, -1, outSize))
            {
                lzma.CopyTo(outStream);
            }
        }
    }
}
