// Stand-in for the bridge client's error blocks: every reply starts with one, made of the result (an int,
// below 0 when the server refused the request), the problem text and a count of group names with the names.
namespace PELMEDEX.ThinBridge
{
    public static class StreamErrorInformation
    {
        /// <summary>Reads the error block at the reader's position; the reader then stands after it.</summary>
        public static void ReadLastError(NotifierReader reader, out int result, out string problem, bool flag, out string[] groups)
        {
            result = reader.ReadInt32();
            problem = reader.ReadString();
            groups = new string[reader.ReadUInt32()];
            for (int i = 0; i < groups.Length; i++)
            {
                groups[i] = reader.ReadString();
            }
        }

        internal static void WriteError(NotifierWriter writer, int result, string problem, params string[] groups)
        {
            writer.Write(result);
            writer.Write(problem);
            writer.Write((uint)groups.Length);
            foreach (string group in groups)
            {
                writer.Write(group);
            }
        }
    }
}
