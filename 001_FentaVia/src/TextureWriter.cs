using System;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using Renterix.Cef;

namespace FentaVia
{
    /// <summary>
    /// Copies each painted frame into the shared memory named by the id, where the plugin reads it.
    /// </summary>
    public class TextureWriter : IDisposable
    {
        readonly MemoryMappedFile file;
        readonly MemoryMappedViewAccessor view;
        readonly byte[] frame;

        public TextureWriter(string memoryFileID, int size)
        {
            file = SharedMemory.Open(memoryFileID, size);
            view = file.CreateViewAccessor();
            frame = new byte[size];
        }

        /// <summary>
        /// A frame larger than the memory is cut to its size.
        /// </summary>
        public void WriteTexture(IntPtr buffer, int sizeInBytes)
        {
            int size = Math.Min(sizeInBytes, frame.Length);
            Marshal.Copy(buffer, frame, 0, size);
            view.WriteArray(0, frame, 0, size);
        }

        public void Dispose()
        {
            view.Dispose();
            file.Dispose();
        }
    }
}
