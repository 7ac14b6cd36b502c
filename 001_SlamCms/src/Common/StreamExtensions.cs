using System.IO;

namespace SlamCms.Common
{
    public static class StreamExtensions
    {
        /// <summary>
        /// Copies from the current position of source to its end, bufferSize bytes at a time.
        /// </summary>
        public static void CopyTo(this Stream source, Stream destination, int bufferSize)
        {
            Ensure.ArgumentNotNull(source, "source");
            Ensure.ArgumentNotNull(destination, "destination");

            var buffer = new byte[bufferSize];
            int read;
            while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
            {
                destination.Write(buffer, 0, read);
            }
        }
    }
}
