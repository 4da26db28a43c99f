/*
 * Deep-copies any value by serializing it with BinaryFormatter into a memory stream and
 * deserializing the result. Every object in the graph must be marked serializable, or Serialize
 * throws, and DeepCloneForDataControl creates a new processor on each call.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization.Json;

using Norvirex.DataControl;

namespace Norvirex.DataControl
{
    static class BrDeepCopyUtil
    {
        public static T DeepCloneForDataControl<T>(this T origin) 
        {
            return CreateDeepCopyProcessor().DeepCopyProcess(origin);
        }

        private static IBrDeepCopyProcessor CreateDeepCopyProcessor()
        {
            return new DeepCopyProcessorImpl();
        }
    }

    class DeepCopyProcessorImpl : IBrDeepCopyProcessor
    {
        public T DeepCopyProcess<T>(T origin) 
        {
            using (var stream = new MemoryStream())
            {
                var formatter = new BinaryFormatter();
                formatter.Serialize(stream, origin);
                // Rewinds the stream to its start; otherwise Deserialize would begin reading at
                // the end of the written data.
                stream.Position = 0;

                return (T)formatter.Deserialize(stream);
            }
        }
    }
}
