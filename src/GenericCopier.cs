/*
 * Deep-copies an object by binary-serializing it into a memory stream, then deserializing that
 * stream and casting the result to T.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

public static class GenericCopier<T>
{
	public static T DeepCopy(object objectToCopy)
	{
		using (MemoryStream memoryStream = new MemoryStream())
		{
			BinaryFormatter binaryFormatter = new BinaryFormatter();
			binaryFormatter.Serialize(memoryStream, objectToCopy);
			// Rewind to the start so Deserialize reads what was just written.
			memoryStream.Seek(0L, SeekOrigin.Begin);
			return (T)((object)binaryFormatter.Deserialize(memoryStream));
		}
	}
}
