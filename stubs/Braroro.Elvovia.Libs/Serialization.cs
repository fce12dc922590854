// Replacement of the maker's serialization and file libraries, over Newtonsoft.Json and System.IO.
using System.IO;
using Newtonsoft.Json;

namespace Braroro.Elvovia.Libs.Serialization
{
    public enum JsonFormat
    {
        Indented = Formatting.Indented,
    }

    public interface IJsonSerializer
    {
        string Serialize(object value);

        T Deserialize<T>(string json);

        T DeserializeFile<T>(string path);

        void SerializeFile(string path, object value, JsonFormat format);
    }

    public class JsonSerializer : IJsonSerializer
    {
        public string Serialize(object value) => JsonConvert.SerializeObject(value, Formatting.None);

        public T Deserialize<T>(string json) => JsonConvert.DeserializeObject<T>(json);

        public T DeserializeFile<T>(string path) => Deserialize<T>(File.ReadAllText(path));

        public void SerializeFile(string path, object value, JsonFormat format)
            => File.WriteAllText(path, JsonConvert.SerializeObject(value, (Formatting)format));
    }
}

namespace Braroro.Elvovia.Libs.IO
{
    public interface IFileHelper
    {
        string Combine(params string[] paths);

        void CreateDirectory(string path);

        bool FileExists(string path);

        T LoadFile<T>(string path);

        void WriteToFile(string path, string content);

        void MoveFile(string source, string destination);
    }

    public class FileHelper : IFileHelper
    {
        public string Combine(params string[] paths) => Path.Combine(paths);

        public void CreateDirectory(string path) => Directory.CreateDirectory(path);

        public bool FileExists(string path) => File.Exists(path);

        /// <summary>
        /// Reads the file as text; T is string.
        /// </summary>
        public T LoadFile<T>(string path) => (T)(object)File.ReadAllText(path);

        public void WriteToFile(string path, string content) => File.WriteAllText(path, content);

        public void MoveFile(string source, string destination) => File.Move(source, destination, true);
    }
}
