// Stand-in for the CAdES library: the document types (a document held in memory, read through a
// stream) and the digest algorithm, named as BouncyCastle's DigestUtilities knows it.
using System.IO;

namespace EU.Europa.EC.Markt.Dss
{
    public interface Document
    {
        Stream OpenStream();
    }

    public class InMemoryDocument : Document
    {
        private readonly byte[] bytes;

        public InMemoryDocument(byte[] bytes)
        {
            this.bytes = bytes;
        }

        public Stream OpenStream()
        {
            return new MemoryStream(bytes, false);
        }
    }

    public enum DigestAlgorithm
    {
        SHA1,
        SHA256
    }

    internal static class DocumentBytes
    {
        internal static byte[] ReadAll(this Document document)
        {
            using (var stream = document.OpenStream())
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                return copy.ToArray();
            }
        }
    }
}
