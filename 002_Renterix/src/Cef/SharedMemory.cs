using System.IO;
using System.IO.MemoryMappedFiles;

namespace Renterix.Cef
{
    /// <summary>
    /// Memory that both processes map: a file named after the id in the temp folder (a named map
    /// alone is not shared between processes under Mono).
    /// </summary>
    public static class SharedMemory
    {
        public static string PathOf(string id)
        {
            return Path.Combine(Path.GetTempPath(), id + ".shm");
        }

        public static MemoryMappedFile Open(string id, long capacity)
        {
            return MemoryMappedFile.CreateFromFile(PathOf(id), FileMode.OpenOrCreate, null, capacity);
        }
    }
}
