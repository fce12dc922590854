/*
 * Converts a parsed Daltavan network into the shared asset model. Areas, nodes and links become
 * administrative areas, intersections and carriageways, then links are converted again into roads
 * and turns into turnings. Every asset from one run shares one freshly made system uid and gets
 * its own new uid. Roads and turnings are linked to other assets by looking up Daltavan ids in the
 * ConversionData maps, so areas, intersections and carriageways must exist before roads, and roads
 * before turnings. Records whose references cannot be resolved are logged and left out, and the
 * result is re-keyed by asset uid.
 */
using NetTopologySuite.Features;
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.DataModels;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Braroro.Elvovia.TC.Omnia.ValviRen.Network
{
    public class DaltavanNetworkConverter : IDaltavanNetworkConverter
    {
        /// <summary>
        /// Builds the uid-keyed InternalData for one network. The input maps are already keyed by
        /// long ids, so the first ToDictionary calls cannot meet duplicate keys, and each asset
        /// converter runs once per entry.
        /// </summary>
        public InternalData Convert(DaltavanData inputData)
        {
            // This one system uid is shared by every asset produced in this call and is also
            // passed to InternalData.
            string systemUid = UidGenerator.New;

            ConversionData converted = new ConversionData
            {
                Areas = inputData.Areas.ToDictionary(
                    area => area.Key,
                    area => DaltavanAreaToAssetAdministrativeArea(systemUid, area.Value)),
                Intersections = inputData.Nodes.ToDictionary(
                    node => node.Key,
                    node => DaltavanNodeToAssetIntersection(systemUid, node.Value)),
                Carriageways = inputData.Links.ToDictionary(
                    link => link.Key,
                    link => DaltavanLinkToAssetCarriageway(systemUid, link.Value))
            };

            // These pairs of counts always match, because the three dictionaries above keep every
            // entry; losses only show in the road and turn counts.
            Logger.Debug($"Converted {converted.Areas.Count} / {inputData.Areas.Count} Areas");
            Logger.Debug($"Converted {converted.Intersections.Count} / {inputData.Nodes.Count} Nodes");
            Logger.Debug($"Converted {converted.Carriageways.Count} / {inputData.Links.Count} Carriageway");

            // Order matters because ConvertRoads reads Areas, Intersections and Carriageways, and
            // ConvertTurns reads the Roads set here. A link left out of the roads still keeps its
            // carriageway, and any turn that refers to it is then left out too.
            converted.Roads = ConvertRoads(inputData.Links, converted, systemUid);
            converted.Turns = ConvertTurns(inputData.Turns, converted, systemUid);

            // Re-keys every collection from Daltavan ids to asset uids; ToDictionary throws if two
            // assets share a uid.
            return new InternalData(systemUid, "DALTAVAN")
            {
                Areas = converted.Areas.ToDictionary(n => n.Value.Uid, n => n.Value),
                Nodes = converted.Intersections.ToDictionary(n => n.Value.Uid, n => n.Value),
                Roads = converted.Roads.ToDictionary(n => n.Value.Uid, n => n.Value),
                Carriageways = converted.Carriageways.ToDictionary(n => n.Value.Uid, n => n.Value),
                Turns = converted.Turns.ToDictionary(n => n.Value.Uid, n => n.Value)
            };
        }

        /// <summary>
        /// Maps an area feature's id and description to an administrative asset with no
        /// classification. Geometry is stored as WKB when present and left null otherwise.
        /// </summary>
        public static Asset DaltavanAreaToAssetAdministrativeArea(string systemUId, DaltavanArea inputArea)
        {
            Asset newArea = new Asset()
            {
                Uid = UidGenerator.New,
                Category = AssetCategoryType.ADMINISTRATIVE,
                Type = AssetType.ADMINISTRATIVE_UNIT,
                ExternalId = System.Convert.ToString(inputArea.Feature.Attributes["id"]),
                Description = System.Convert.ToString(inputArea.Feature.Attributes["description"]),
                SystemUid = systemUId,
                Classification = AssetClassificationType.NONE,

                Geometry = inputArea.Feature.Geometry == null
                ? null
                : new GeoInfo()
                {
                    WKB = inputArea.Feature.Geometry.AsBinary()
                },
            };

            newArea.LastUpdate = Clock.Now;

            return newArea;
        }
        /// <summary>
        /// Maps a node the same way. Nodes built through the DaltavanNode constructor have passed
        /// Validate, which requires the id and description keys and a geometry.
        /// </summary>
        public static Asset DaltavanNodeToAssetIntersection(string systemUId, DaltavanNode inputNode)
        {
            Asset newInter = new Asset()
            {
                Uid = UidGenerator.New,
                Category = AssetCategoryType.INTERSECTION,
                Type = AssetType.INTERSECTION_2D,
                ExternalId = System.Convert.ToString(inputNode.Feature.Attributes["id"]),
                Description = System.Convert.ToString(inputNode.Feature.Attributes["description"]),
                SystemUid = systemUId,
                Geometry = inputNode.Feature.Geometry == null
                                    ? null
                                    : new GeoInfo()
                                    {
                                        WKB = inputNode.Feature.Geometry.AsBinary()
                                    },


            };

            newInter.LastUpdate = Clock.Now;

            return newInter;
        }
        /// <summary>
        /// Builds the road view of a link, taking its description from the name attribute and its
        /// classification from GetClassification. ConvertRoads calls this once per link, so each
        /// link yields both a road and a carriageway, each with its own uid.
        /// </summary>
        public static Asset DaltavanLinkToAssetRoad(string systemUId, DaltavanLink inputLink)
        {
            Asset newRoad = new Asset()
            {
                Uid = UidGenerator.New,
                Category = AssetCategoryType.INTERSECTION,
                Type = AssetType.ROAD,
                ExternalId = System.Convert.ToString(inputLink.Feature.Attributes["id"]),
                Description = System.Convert.ToString(inputLink.Feature.Attributes["name"]),
                SystemUid = systemUId,
                Classification = GetClassification(inputLink),
                Geometry = inputLink.Feature.Geometry == null
                    ? null
                    : new GeoInfo()
                    {
                        WKB = inputLink.Feature.Geometry.AsBinary()
                    }
            };

            newRoad.LastUpdate = Clock.Now;

            return newRoad;
        }
        /// <summary>
        /// Builds the carriageway view of a link, which matches the road apart from Type and the
        /// parameter list below.
        /// </summary>
        public static Asset DaltavanLinkToAssetCarriageway(string systemUId, DaltavanLink inputLink)
        {
            Asset newCarriageway = new Asset()
            {
                Uid = UidGenerator.New,
                Category = AssetCategoryType.INTERSECTION,
                Type = AssetType.CARRIAGEWAY,
                ExternalId = System.Convert.ToString(inputLink.Feature.Attributes["id"]),
                Description = System.Convert.ToString(inputLink.Feature.Attributes["name"]),
                SystemUid = systemUId,
                
                Classification = GetClassification(inputLink),
                Geometry = inputLink.Feature.Geometry == null
                    ? null
                    : new GeoInfo()
                    {
                        WKB = inputLink.Feature.Geometry.AsBinary()
                    },
            };
            newCarriageway.LastUpdate = Clock.Now;
            // Raw attribute values are passed on unconverted, so each parameter value keeps
            // whatever type the feature stored, including null.
            newCarriageway.Parameters = new List<AssetParameter>
            {
                new AssetParameter("NUMBER_LANES", inputLink.Feature.Attributes["numberoflanes"]),
                new AssetParameter("LENGTH", inputLink.Feature.Attributes["length"]),
                new AssetParameter("SPEED_LIMIT", inputLink.Feature.Attributes["speedlimit"])
            };

            return newCarriageway;
        }
        /// <summary>
        /// A turning carries only an id, the system uid and a timestamp, with no description,
        /// classification or geometry, and is always marked ALLOWED; ConvertTurns adds its
        /// associations afterwards.
        /// </summary>
        public static Asset DaltavanTurnToAssetTurn(string systemUId, DaltavanTurn inputTurn)
        {
            Asset newTurn = new Asset()
            {
                Uid = UidGenerator.New,
                Category = AssetCategoryType.INTERSECTION,
                Type = AssetType.TURNING,
                ExternalId = System.Convert.ToString(inputTurn.Feature.Attributes["id"]),
                SystemUid = systemUId,
                LastUpdate = Clock.Now,

                Parameters = new List<AssetParameter>
                {
                    new AssetParameter("RESTRICTION", "ALLOWED")
                }
            };
            return newTurn;
        }

        /// <summary>
        /// Maps the four link hierarchy levels to road classes; any other level makes
        /// GetClassification throw KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<DaltavanLink.LinkHierarchyIds, AssetClassificationType> LinkClassesConversion =
            new Dictionary<DaltavanLink.LinkHierarchyIds, AssetClassificationType>
            {
                { DaltavanLink.LinkHierarchyIds.Primary, AssetClassificationType.MAIN_ROAD_1 },
                { DaltavanLink.LinkHierarchyIds.Secondary, AssetClassificationType.MAIN_ROAD_2 },
                { DaltavanLink.LinkHierarchyIds.Tertiary, AssetClassificationType.MAIN_ROAD_3 },
                { DaltavanLink.LinkHierarchyIds.Local, AssetClassificationType.LOCAL_STREET_NETWORK}
            };

        /// <summary>
        /// Working maps for one call, keyed by Daltavan id, used to resolve references between
        /// records before the final re-keying by uid.
        /// </summary>
        private class ConversionData
        {
            public Dictionary<long, Asset> Areas { get; set; }
            public Dictionary<long, Asset> Intersections { get; set; }
            public Dictionary<long, Asset> Roads { get; set; }
            public Dictionary<long, Asset> Carriageways { get; set; }
            public Dictionary<long, Asset> Turns { get; set; }
        }
        /// <summary>
        /// Creates a road for each link and associates it with its area, from node, to node and
        /// carriageway. The checks run in that order, and the first unresolved reference logs a
        /// warning and skips the link, so a skipped road is never added. Example: link 7 has Area
        /// 1, From 3 and To 4; if node 4 is absent, the warning names To 4 and key 7 is missing
        /// from the result, while carriageway 7 remains.
        /// </summary>
        private static Dictionary<long, Asset> ConvertRoads(
            Dictionary<long, DaltavanLink> links,
            ConversionData converted,
            string systemUId)
        {
            Dictionary<long, Asset> roads = new Dictionary<long, Asset>();

            foreach (var link in links)
            {
                Asset newRoad = DaltavanLinkToAssetRoad(systemUId, link.Value);
                if (!converted.Areas.ContainsKey(link.Value.Area))
                {
                    Logger.Warn($"Link {link.Key}, Area {link.Value.Area} not contained");
                    continue;
                }
                newRoad.AddAssociatedAsset("ADMINISTRATIVE_AREA", converted.Areas[link.Value.Area].Uid);

                if (!converted.Intersections.ContainsKey(link.Value.From))
                {
                    Logger.Warn($"Link {link.Key}, From {link.Value.From} not contained");
                    continue;
                }
                newRoad.AddAssociatedAsset("FROM", converted.Intersections[link.Value.From].Uid);

                if (!converted.Intersections.ContainsKey(link.Value.To))
                {
                    Logger.Warn($"Link {link.Key}, To {link.Value.To} not contained");
                    continue;
                }
                newRoad.AddAssociatedAsset("TO", converted.Intersections[link.Value.To].Uid);

                // No check is needed here, because Carriageways was built from the same links map
                // and so holds every link key.
                newRoad.AddAssociatedAsset("POSITIVE_CARRIAGEWAY", converted.Carriageways[link.Key].Uid);

                roads.Add(link.Key, newRoad);
            }

            Logger.Debug($"Converted {roads.Count} / {links.Count} Roads");

            return roads;
        }

        /// <summary>
        /// Creates a turning for each turn and associates it with the from road, the via
        /// intersection and the to road. From and To are link ids looked up in the road map, so a
        /// turn whose link produced no road is logged and skipped. The same happens to an id left
        /// at -1, unless something is keyed -1.
        /// </summary>
        private static Dictionary<long, Asset> ConvertTurns(
            Dictionary<long, DaltavanTurn> turns,
            ConversionData converted,
            string systemUId)
        {
            Dictionary<long, Asset> turnings = new Dictionary<long, Asset>();

            foreach (var turn in turns)
            {
                Asset newTurn = DaltavanTurnToAssetTurn(systemUId, turn.Value);
                if (!converted.Roads.ContainsKey(turn.Value.From))
                {
                    Logger.Warn($"Turn {turn.Key}, From {turn.Value.From} not contained");
                    continue;
                }
                newTurn.AddAssociatedAsset("FROM", converted.Roads[turn.Value.From].Uid);

                if (!converted.Intersections.ContainsKey(turn.Value.Via))
                {
                    Logger.Warn($"Turn {turn.Key}, Via {turn.Value.Via} not contained");
                    continue;
                }
                newTurn.AddAssociatedAsset("VIA", converted.Intersections[turn.Value.Via].Uid);

                if (!converted.Roads.ContainsKey(turn.Value.To))
                {
                    Logger.Warn($"Turn {turn.Key}, To {turn.Value.To} not contained");
                    continue;
                }
                newTurn.AddAssociatedAsset("TO", converted.Roads[turn.Value.To].Uid);

                turnings.Add(turn.Key, newTurn);
            }

            Logger.Debug($"Converted {turnings.Count} / {turns.Count} Turns");

            return turnings;
        }

        /// <summary>
        /// Reads link_hierarchy_id as a 16-bit integer and casts it to the hierarchy enum before
        /// the table lookup; Convert.ToInt16 throws OverflowException for values outside the Int16
        /// range.
        /// </summary>
        private static AssetClassificationType GetClassification(DaltavanLink inputLink)
        {
            return LinkClassesConversion[(DaltavanLink.LinkHierarchyIds)System.Convert.ToInt16(inputLink.Feature.Attributes["link_hierarchy_id"])];
        }
    }
}
