using NetTopologySuite.Features;
using NetTopologySuite.IO;
using Braroro.Elvovia.Libs.IO;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Omnia.ValviRen.Config;
using System;
using System.Collections.Generic;
using System.IO;

namespace Braroro.Elvovia.TC.Omnia.ValviRen.Network
{
    /// <summary>
    /// Imports areas, nodes, links and turns from GeoJSON files and keys each collection by the
    /// feature's "id" attribute.
    /// </summary>
    public class DaltavanNetwork : IDaltavanNetwork
    {

        private readonly IFileHelper fileHelper;

        private readonly IValviRenConfig config;

        public DaltavanNetwork(IFileHelper fileHelper, IValviRenConfig config)
        {
            this.fileHelper = fileHelper ?? throw new ArgumentNullException(nameof(fileHelper));
            this.config = config ?? throw new ArgumentNullException(nameof(config));
        }

        /// <summary>
        /// Any missing file throws FileNotFoundException and aborts the whole import, while bad
        /// features inside a file are only logged and skipped.
        /// </summary>
        public DaltavanData Import()
        {
            DaltavanData network = new DaltavanData
            {
                Areas = ImportAreas(ImportFile(fileHelper.Combine(config.ImportFolder,config.ImportAreaFile))),
                Nodes = ImportNodes(ImportFile(fileHelper.Combine(config.ImportFolder, config.ImportNodeFile)))
            };
            // Links and turns are built after the object initializer because they validate against
            // the area, node and link dictionaries created just before; turns need the finished
            // link dictionary.
            network.Links = ImportLinks(ImportFile(fileHelper.Combine(config.ImportFolder, config.ImportLinkFile)), network.Areas, network.Nodes);
            network.Turns = ImportTurns(ImportFile(fileHelper.Combine(config.ImportFolder, config.ImportTurnFile)), network.Nodes, network.Links);
            return network;
        }

        /// <summary>
        /// A missing file throws rather than returning null; the null checks in the import methods
        /// only cover a reader that yields no collection or no features.
        /// </summary>
        private FeatureCollection ImportFile(string filePath)
        {
            if(!fileHelper.FileExists(filePath))
            {
                throw new FileNotFoundException(filePath);
            }
            // The whole file is read into one string before parsing.
            string file = fileHelper.LoadFile<string>(filePath);
            GeoJsonReader reader = new GeoJsonReader();
            return reader.Read<FeatureCollection>(file);
        }

        private Dictionary<long, DaltavanArea> ImportAreas(FeatureCollection areas)
        {
            var retVal = new Dictionary<long,DaltavanArea>();
            if (areas == null)
            {
                return retVal;
            }
            var count = 0;
            foreach (IFeature feat in areas)
            {
                try
                {
                    var area = new DaltavanArea(feat);
                    // A missing "id" attribute or a value Convert cannot turn into a long throws,
                    // so the catch below logs the feature and skips it.
                    var id = Convert.ToInt64(feat.Attributes["id"]);
                    if (retVal.ContainsKey(id))
                    {
                        Logger.Warn($"Area {id} duplicated");
                        continue;
                    }
                    retVal.Add(id, area);
                    count++;
                }
                catch (Exception e)
                {
                    // count is the number of features accepted so far, not the index of the
                    // failing one; with two accepted and the third failing, the message shows 2.
                    Logger.Warn($"Area Import - Feature counter {count}", e);
                }
            }
            // The total includes duplicates, invalid features and failures, so "Imported 3 / 5"
            // means two features were dropped.
            Logger.Debug($"Imported {count} / {areas.Count} Areas");
            return retVal;
        }

        private Dictionary<long, DaltavanNode> ImportNodes(FeatureCollection nodes)
        {
            var retVal = new Dictionary<long, DaltavanNode>();
            if (nodes == null)
            {
                return retVal;
            }
            var count = 0;
            foreach (IFeature feat in nodes)
            {
                try
                {
                    var node = new DaltavanNode(feat);
                    var id = Convert.ToInt64(feat.Attributes["id"]);
                    if (retVal.ContainsKey(id))
                    {
                        Logger.Warn($"Node {id} duplicated");
                        continue;
                    }
                    retVal.Add(id, node);
                    count++;
                }
                catch (Exception e)
                {
                    Logger.Warn($"Node Import - Feature counter {count}", e);
                }
            }
            Logger.Debug($"Imported {count} / {nodes.Count} Nodes");
            return retVal;
        }

        private Dictionary<long, DaltavanLink> ImportLinks(FeatureCollection links, Dictionary<long,DaltavanArea> areas, Dictionary<long, DaltavanNode> nodes)
        {
            var retVal = new Dictionary<long, DaltavanLink>();
            if (links == null)
            {
                return retVal;
            }
            // areaId is fixed at 1 and never changes, so every link gets Area 1 when the area
            // dictionary has that key; otherwise Area stays as the constructor set it.
            var areaId = 1;
            var count = 0;
            foreach (IFeature feat in links)
            {
                try
                {
                    var link = new DaltavanLink(feat);
                    var id = Convert.ToInt64(feat.Attributes["id"]);
                    // The first feature with a given id wins; later duplicates are skipped and not
                    // counted.
                    if (retVal.ContainsKey(id))
                    {
                        Logger.Warn($"Link {id} duplicated");
                        continue;
                    }
                    if(areas.ContainsKey(areaId))
                    {
                        link.Area = areaId;
                    }
                    // Node references are resolved only by key presence; a link is added only when
                    // both its from and to nodes exist, otherwise it is dropped with a warning.
                    var fromNodeId = Convert.ToInt64(feat.Attributes["fromnodeno"]);
                    if(!nodes.ContainsKey(fromNodeId))
                    {
                        Logger.Warn($"Link {id} From node {fromNodeId} not found");
                        continue;
                    }
                    link.From = fromNodeId;

                    var toNodeId = Convert.ToInt64(feat.Attributes["tonodeno"]);
                    if (!nodes.ContainsKey(toNodeId))
                    {
                        Logger.Warn($"Link {id} To node {toNodeId} not found");
                        continue;
                    }
                    link.To = toNodeId;
                    retVal.Add(id, link);
                    count++;
                }
                catch(Exception e)
                {
                    Logger.Warn($"Link Import - Feature counter {count}", e);
                }
            }
            Logger.Debug($"Imported {count} / {links.Count} Links");
            return retVal;
        }

        private Dictionary<long, DaltavanTurn> ImportTurns(FeatureCollection turns, Dictionary<long, DaltavanNode> nodes, Dictionary<long, DaltavanLink> links)
        {
            var retVal = new Dictionary<long, DaltavanTurn>();
            if (turns == null)
            {
                return retVal;
            }
            var count = 0;
            foreach (IFeature feat in turns)
            {
                try
                {
                    var turn = new DaltavanTurn(feat);
                    var id = Convert.ToInt64(feat.Attributes["id"]);
                    if (retVal.ContainsKey(id))
                    {
                        Logger.Warn($"Turn {id} duplicated");
                        continue;
                    }
                    // A turn is kept only if its from link, via node and to link all exist; the
                    // first missing reference stops the checks and drops the turn.
                    var fromLinkId = Convert.ToInt64(feat.Attributes["fromlinkno"]);
                    if (!links.ContainsKey(fromLinkId))
                    {
                        Logger.Warn($"Turn {id} From link {fromLinkId} not found");
                        continue;
                    }
                    turn.From = fromLinkId;

                    var viaNodeId = Convert.ToInt64(feat.Attributes["vianodeno"]);
                    if (!nodes.ContainsKey(viaNodeId))
                    {
                        Logger.Warn($"Turn {id} Via node {viaNodeId} not found");
                        continue;
                    }
                    turn.Via = viaNodeId;

                    var toLinkId = Convert.ToInt64(feat.Attributes["tolinkno"]);
                    if (!links.ContainsKey(toLinkId))
                    {
                        Logger.Warn($"Turn {id} To link {toLinkId} not found");
                        continue;
                    }
                    turn.To = toLinkId;
                    retVal.Add(id, turn);
                    count++;
                }
                catch (Exception e)
                {
                    Logger.Warn($"Turn Import - Feature counter {count}", e);
                }
            }
            Logger.Debug($"Imported {count} / {turns.Count} Turns");
            return retVal;
        }
    }
}
