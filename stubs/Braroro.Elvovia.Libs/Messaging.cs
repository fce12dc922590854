// Stand-ins for the message broker and the status map, which can't be had here: the broker appends each message
// to a file per topic, the status map reads its assets from a JSON file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.DataModels;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Braroro.Elvovia.TC.Libs.Messaging
{
    public interface IMessageBroker
    {
        bool Send(string topic, object message);
    }

    /// <summary>
    /// Appends each message as one JSON line to Folder/topic.jsonl (Folder from the "MessageBroker" section).
    /// </summary>
    public class FileMessageBroker : IMessageBroker
    {
        private readonly string folder;

        public FileMessageBroker(IConfiguration configuration)
        {
            folder = configuration["MessageBroker:Folder"];
        }

        public bool Send(string topic, object message)
        {
            try
            {
                var line = JsonConvert.SerializeObject(message, Formatting.None, new StringEnumConverter());
                lock (this)
                {
                    Directory.CreateDirectory(folder);
                    File.AppendAllText(Path.Combine(folder, topic + ".jsonl"), line + Environment.NewLine);
                }
                return true;
            }
            catch (Exception e)
            {
                Logger.Warn($"Message on topic {topic} not written", e);
                return false;
            }
        }
    }
}

namespace Braroro.Elvovia.TC.Libs.StatusMap
{
    public interface IStatusMap
    {
        IAssetMap Asset { get; }
    }

    public interface IAssetMap
    {
        Asset Get(AssetExternalKey key);
    }

    /// <summary>
    /// Reads the assets once, from the JSON list in the file that "StatusMap:AssetFile" names.
    /// </summary>
    public class FileStatusMap : IStatusMap, IAssetMap
    {
        private readonly List<Asset> assets;

        public FileStatusMap(IConfiguration configuration)
        {
            var file = configuration["StatusMap:AssetFile"];
            assets = File.Exists(file) ? JsonConvert.DeserializeObject<List<Asset>>(File.ReadAllText(file)) : new List<Asset>();
            Logger.Info($"Status map: {assets.Count} assets from {file}");
        }

        public IAssetMap Asset => this;

        public Asset Get(AssetExternalKey key) => assets.FirstOrDefault(x => x.ExternalId == key.ExternalId && x.Type == key.Type
            && (key.SystemUid == null || x.SystemUid == key.SystemUid));
    }
}
