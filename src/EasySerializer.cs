/*
 * Saves an object graph to a file and loads it back with BinaryFormatter. Both directions first
 * set the MONO_REFLECTION_SERIALIZER environment variable and attach a
 * VersionDeserializationBinder. On load, that binder resolves each stored type name against the
 * currently executing assembly. A missing file loads as null.
 */
using UnityEngine;
using System.IO; 
using System.Runtime.Serialization; 
using System.Runtime.Serialization.Formatters; 
using System.Runtime.Serialization.Formatters.Binary; 

public class EasySerializer
{
	/// <summary>
	/// Serializes an object into a file.
	/// </summary> 
	public static void SerializeObjectToFile(object serializableObject, string filePath) 
	{ 
		SetEnvironmentVariables();
		// FileMode.Create truncates an existing file, so each save fully replaces the previous
		// contents.
		Stream stream = File.Open(filePath, FileMode.Create);
		BinaryFormatter bFormatter = new BinaryFormatter();
		bFormatter.Binder = new VersionDeserializationBinder();
		bFormatter.Serialize(stream, serializableObject);
		stream.Close();
	} 

	/// <summary> 
	/// Deserializes a file into an object. 
	/// </summary> 
	public static object DeserializeObjectFromFile(string filePath) 
	{ 
		// A missing file returns null before any formatter work; callers must treat null as "no
		// saved data".
		if(!File.Exists(filePath)) return null;
		SetEnvironmentVariables();

		Stream stream = null;
		try
		{
			stream = File.Open(filePath, FileMode.Open);
		}
		catch(FileNotFoundException e)
		{
			Debug.Log(e);
			return null;
		}
		BinaryFormatter bFormatter = new BinaryFormatter();
		bFormatter.Binder = new VersionDeserializationBinder();
		
		object obj = (object)bFormatter.Deserialize(stream);
		stream.Close(); 
		return obj; 
	}
	
	private static void SetEnvironmentVariables()
	{
		System.Environment.SetEnvironmentVariable("MONO_REFLECTION_SERIALIZER", "yes");
	}
}

public sealed class VersionDeserializationBinder : SerializationBinder 
{ 
	public override System.Type BindToType( string assemblyName, string typeName )
	{ 
		// Returning null for empty names leaves the formatter to use its default type resolution.
		if ( !string.IsNullOrEmpty(assemblyName) && !string.IsNullOrEmpty(typeName) ) 
		{ 
			System.Type typeToDeserialize = null; 
			
			// Whatever assembly name the file recorded is discarded. The type is looked up by its
			// full name in this assembly instead, and GetType returns null if no such type exists
			// here.
			assemblyName = System.Reflection.Assembly.GetExecutingAssembly().FullName; 
			
			// The following line of code returns the type.
			typeToDeserialize = System.Type.GetType(string.Format("{0}, {1}", typeName, assemblyName)); 
			
			return typeToDeserialize; 
		} 
		
		return null; 
	} 
}
