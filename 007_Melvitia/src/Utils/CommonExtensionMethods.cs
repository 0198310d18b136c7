/*
 * Deep-copies a data contract object by serializing it to memory and reading it back.
 */
using System.IO;
using System.Runtime.Serialization;

namespace Melvitia.Utils.CommonExtensionMethods
{
    public static class SerializableObjectExtensions
    {
        /// <summary>
        /// Deep copy through a DataContractSerializer round trip; null gives null.
        /// </summary>
        public static T DeepCloneForSerializableObjects<T>(this T obj)
        {
            if (obj == null)
            {
                return default(T);
            }
            // The serializer is built for the static type T. A runtime subclass must therefore be
            // a known type, as with ConnectionIdent's KnownType list, or WriteObject throws.
            var serializer = new DataContractSerializer(typeof(T));
            using (var ms = new MemoryStream())
            {
                serializer.WriteObject(ms, obj);
                ms.Position = 0;
                return (T)serializer.ReadObject(ms);
            }
        }
    }
}
