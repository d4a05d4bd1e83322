/*
 * Static helpers that write objects to XML strings or files, read them back, and load image files
 * as point-filtered textures. Serializing and deserializing use an XmlSerializer kept per runtime
 * root type in a static cache. Each serializer is built with extra known types so that derived
 * objects can be written and read. The aSync load path builds a fresh serializer every time and
 * never touches the cache. Files are written as UTF-8 text, fully replacing any earlier contents.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using System.Linq;

public class XmlParser {

    /// <summary>
    /// Keyed by the object's runtime type rather than by T, so a subclass gets its own serializer.
    /// Each entry is built on first use.
    /// </summary>
    static Dictionary<Type, XmlSerializer> xmlSerializers = new Dictionary<Type, XmlSerializer>();
	
    public static Texture2D LoadTexture(string path)
    {
        byte[] fileData = File.ReadAllBytes(path);
        Texture2D tex2d = new Texture2D(0, 0, TextureFormat.RGBA32, false); //use image resolution rather than this...
        tex2d.filterMode = FilterMode.Point; //pixel art style.
        tex2d.LoadImage(fileData); //..this will auto-resize the texture dimensions.
        return tex2d;
    }

    /// <summary>
    /// A null or empty string gives default(T), which is null for classes. Otherwise a throwaway
    /// instance of T, which needs a parameterless constructor, is made only to carry its type; the
    /// result is a new object from the serializer.
    /// </summary>
    public static T DeSerializeData<T>(string rawData)
    {
        if(string.IsNullOrEmpty(rawData) == false)
            {
            T valObj = (T)Activator.CreateInstance(typeof(T));
            return (T)DeserializeObject(rawData, valObj);
            }
        return default(T);
    }

    /// <summary>
    /// File.OpenText throws if the file does not exist; an empty file returns default(T).
    /// </summary>
    public static T LoadData<T>(string path, bool aSync = false )
    {
        string rawData = LoadXML(path);
        if(string.IsNullOrEmpty(rawData) == false)
            {
            T valObj = (T)Activator.CreateInstance(typeof(T));
            return (T)DeserializeObject(rawData, valObj, aSync);
            }
        return default(T);
    }
    
    /// <summary>
    /// Serializing null fails at GetType in SerializeObject.
    /// </summary>
    public static string SerializeData<T>(T data)
    {
        return SerializeObject(data);
    }
    
    public static void SaveData<T>(T data, string path)
    {
        string rawData = SerializeObject(data);
        CreateXML(path, rawData);
    }

    private static string UTF8ByteArrayToString(byte[] characters)
    {
        UTF8Encoding encoding = new UTF8Encoding();
        string constructedString = encoding.GetString(characters);
        return (constructedString);
    }
	
    private static byte[] StringToUTF8ByteArray(string pXmlString)
    {
        UTF8Encoding encoding = new UTF8Encoding();
        byte[] byteArray = encoding.GetBytes(pXmlString);
        return byteArray;
    }
    
    private static string SerializeObject( object pObject )
    {
        string XmlizedString = null;
        MemoryStream memoryStream = new MemoryStream();

        XmlSerializer xs = null;
        // The first call for a type scans the whole assembly; later calls reuse the cached
        // serializer.
        if(xmlSerializers.ContainsKey(pObject.GetType()) == true) {
            xs = xmlSerializers[pObject.GetType()];
        } else {
            List<Type> types = new List<Type>();
            // Extra known types are every public class in the "EventTreeSystem" namespace plus every type
            // assignable to the root type (the root itself included). This lets derived objects be
            // written without attributes on the base class.
            Type[] typesFirstPass = Assembly.GetExecutingAssembly().GetTypes().Where(type => type.IsClass == true && type.IsVisible && type.Namespace == "EventTreeSystem").ToArray();
            for(int i = 0; i < typesFirstPass.Length; i++) if(types.Contains(typesFirstPass[i]) == false) types.Add(typesFirstPass[i]);
            foreach (Type t in Assembly.GetExecutingAssembly().GetTypes()) if(pObject.GetType().IsAssignableFrom(t) == true && types.Contains(t) == false) { types.Add(t); }
            xs = new XmlSerializer(pObject.GetType(), types.ToArray());
            xmlSerializers.Add(pObject.GetType(), xs);
        }
        
        XmlTextWriter xmlTextWriter = new XmlTextWriter(memoryStream, Encoding.UTF8);
        xmlTextWriter.Formatting = Formatting.Indented;
        xs.Serialize( xmlTextWriter, pObject );
        // BaseStream is the same memory stream, and ToArray returns all bytes written to it
        // whatever its position.
        memoryStream = (MemoryStream)xmlTextWriter.BaseStream;
        XmlizedString = UTF8ByteArrayToString( memoryStream.ToArray() );
        return XmlizedString;
    }
    
    private static object DeserializeObject(string pXmlizedString, object pObject, bool aSync = false)
    {
        XmlSerializer xs = null;
        // With aSync the serializer is built on every call and never added to or read from the
        // cache, so each load pays for the full assembly scan.
        if(aSync == true) {
            List<Type> types = new List<Type>();
            Type[] typesFirstPass = Assembly.GetExecutingAssembly().GetTypes().Where(type => type.IsClass == true && type.IsVisible && type.Namespace == "EventTreeSystem").ToArray();
            for(int i = 0; i < typesFirstPass.Length; i++) if(types.Contains(typesFirstPass[i]) == false) types.Add(typesFirstPass[i]);
            foreach (Type t in Assembly.GetExecutingAssembly().GetTypes()) if(pObject.GetType().IsAssignableFrom(t) == true && types.Contains(t) == false) { types.Add(t); }
            xs = new XmlSerializer(pObject.GetType(), types.ToArray());
        } else {
            if(xmlSerializers.ContainsKey(pObject.GetType()) == true) {
                xs = xmlSerializers[pObject.GetType()];
            } else {
                List<Type> types = new List<Type>();
                Type[] typesFirstPass = Assembly.GetExecutingAssembly().GetTypes().Where(type => type.IsClass == true && type.IsVisible && type.Namespace == "EventTreeSystem").ToArray();
                for(int i = 0; i < typesFirstPass.Length; i++) if(types.Contains(typesFirstPass[i]) == false) types.Add(typesFirstPass[i]);
                foreach (Type t in Assembly.GetExecutingAssembly().GetTypes()) if(pObject.GetType().IsAssignableFrom(t) == true && types.Contains(t) == false) { types.Add(t); }
                 xs = new XmlSerializer(pObject.GetType(), types.ToArray());
                 xmlSerializers.Add(pObject.GetType(), xs);
                }
        }

        MemoryStream memoryStream = new MemoryStream(StringToUTF8ByteArray(pXmlizedString));
        XmlReaderSettings readerSettings = new XmlReaderSettings();
        // DTDs are skipped and no resolver is set, so external entities and schemas are never
        // fetched while reading.
        readerSettings.DtdProcessing = DtdProcessing.Ignore;
        readerSettings.XmlResolver = null;
        return xs.Deserialize(XmlReader.Create(memoryStream, readerSettings));
    }
    
    /// <summary>
    /// For each field of aBaseClass (static or instance, any visibility) whose type is
    /// List&lt;X&gt;, adds every assembly type assignable to X. Non-generic fields and other
    /// generic fields are skipped.
    /// </summary>
    public static List<Type> GetAllSubTypes(System.Type aBaseClass)
    {
    BindingFlags bindingFlags = BindingFlags.Static |
                                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
    var fields = aBaseClass.GetFields(bindingFlags);
    var tyyp = new List<System.Type>();
    foreach( var field in fields)
        {
        if(field.FieldType.IsGenericType == true) {
            if(field.FieldType.GetGenericTypeDefinition() != typeof(List<>)) continue;
            Type type = field.FieldType.GetGenericArguments()[0];
            foreach (Type t in Assembly.GetExecutingAssembly().GetTypes()) {
                // ToString gives the full type name, so this excludes only a type named Room in
                // the global namespace. A type is added once per matching field, so duplicates are
                // possible.
                if(type.IsAssignableFrom(t) == true && t.ToString() != "Room") {
                    tyyp.Add(t);
                    }
                }
            }
        }
        
        return tyyp;

    }
    
    private static void CreateXML(string filePath, string data)
    {
        if(Directory.Exists(Path.GetDirectoryName(filePath)) == false) Directory.CreateDirectory(Path.GetDirectoryName(filePath));
        StreamWriter writer;
        FileInfo fInfo = new FileInfo(filePath);
        // An existing file is deleted and recreated, so the new text replaces it completely;
        // CreateText writes UTF-8.
        if(fInfo.Exists == false)
        {
            writer = fInfo.CreateText();
        }
        else
        {
            fInfo.Delete();
            writer = fInfo.CreateText();
        }
        writer.Write(data);
        writer.Close();
    }
	
    private static string LoadXML(string filePath)
    {
        // Reads the whole file into one string before it is parsed.
        StreamReader r = File.OpenText(filePath);
        string _info = r.ReadToEnd();
        r.Close();
        return _info;
    }
}
