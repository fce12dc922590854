/*
 * Converts the in-memory asset model into four GeoJSON feature collections (areas, nodes, roads
 * and turns) and writes each to its own file in the configured export folder. Export drives the
 * sequence. Each builder walks one asset dictionary, maps classifications and parameters to flat
 * attribute tables, decodes WKB geometry, and skips any asset it cannot convert after logging a
 * warning. Roads refer to areas and nodes by their external ids, and turns refer to roads the same
 * way, so ids written in one file are the keys another file points to.
 */
namespace Braroro.Elvovia.TC.Omnia.ValviRen.Network {
#nullable disable
  using NetTopologySuite.Features;
  using NetTopologySuite.IO;
  using Newtonsoft.Json;
  using Braroro.Elvovia.Libs.IO;
  using Braroro.Elvovia.TC.Libs.Abstractions.Extensions;
  using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
  using Braroro.Elvovia.TC.Libs.DataModels;
  using Braroro.Elvovia.TC.Omnia.ValviRen.Config;
  using System;
  using System.IO;
  using System.Linq;

  public class InternalNetwork : IInternalNetwork {
    private readonly IFileHelper fileHelper;
    private readonly IValviRenConfig config;

    /// <summary>
    /// Both dependencies are required, and a null for either throws ArgumentNullException.
    /// </summary>
    public InternalNetwork(IFileHelper fileHelper, IValviRenConfig config) {
      this.fileHelper = fileHelper ?? throw new ArgumentNullException(nameof(fileHelper));
      this.config = config ?? throw new ArgumentNullException(nameof(config));
    }

    /// <summary>
    /// Files are written one after another in the order areas, nodes, roads, turns. A failure while
    /// writing a file is not caught here, so it stops the later files, while per-asset failures are
    /// absorbed inside the builders.
    /// </summary>
    public void Export(InternalData internalData) {
      fileHelper.CreateDirectory(config.ExportFolder);
      var exportAreaPath = fileHelper.Combine(config.ExportFolder, config.ExportAreaFile);
      ExportToFile(exportAreaPath, ExportAreas(internalData.Areas));

      var exportNodePath = fileHelper.Combine(config.ExportFolder, config.ExportNodeFile);
      ExportToFile(exportNodePath, ExportNodes(internalData.Nodes));

      var exportRoadPath = fileHelper.Combine(config.ExportFolder, config.ExportLinkFile);
      ExportToFile(exportRoadPath, ExportRoads(internalData));

      var exportTurnPath = fileHelper.Combine(config.ExportFolder, config.ExportTurnFile);
      ExportToFile(exportTurnPath, ExportTurns(internalData));
    }

    private void ExportToFile(string filePath, FeatureCollection featureCollection) {
      // This replaces the process-wide Json.NET default settings on every call, not just for this
      // serializer.
      JsonConvert.DefaultSettings = () => new JsonSerializerSettings { Formatting = Formatting.Indented};
      var serializer = GeoJsonSerializer.Create();
      // StreamWriter overwrites any existing file at this path, and the using block flushes and
      // closes it even if serialization throws.
      using (TextWriter writer = new StreamWriter(filePath)) {
        serializer.Serialize(writer, featureCollection);
      }
    }

    /// <summary>
    /// Builds one feature per area. On an exception the area is skipped and the warning shows how
    /// many areas succeeded before it.
    /// </summary>
    private FeatureCollection ExportAreas(System.Collections.Generic.Dictionary<string, Asset> areas) {
      FeatureCollection featureCollection = new FeatureCollection();
      int count = 0;

      foreach (Asset area in areas.Values) {
        try {
          IAttributesTable attributesTable = new AttributesTable();
          attributesTable.Add("OsmId", area.ExternalId);
          attributesTable.Add("Name", area.Description);
          attributesTable.Add("InternalName", area.Description);
          attributesTable.Add("ParentId", "");

          // Any classification outside the national and admin levels 3 to 9 falls back to
          // "national".
          attributesTable.Add("FunctionalClass",
            area.Classification switch {
              AssetClassificationType.Braroro_Elvovia_TC_OMNIA_DB_Geo_Classification_NATIONAL => "national",
              AssetClassificationType.Braroro_Elvovia_TC_OMNIA_DB_Geo_Classification_ADMIN_LEVEL3=> "admin_level3",
              AssetClassificationType.Braroro_Elvovia_TC_OMNIA_DB_Geo_Classification_ADMIN_LEVEL4 => "admin_level4",
              AssetClassificationType.Braroro_Elvovia_TC_OMNIA_DB_Geo_Classification_ADMIN_LEVEL5 => "admin_level5",
              AssetClassificationType.Braroro_Elvovia_TC_OMNIA_DB_Geo_Classification_ADMIN_LEVEL6 => "admin_level6",
              AssetClassificationType.Braroro_Elvovia_TC_OMNIA_DB_Geo_Classification_ADMIN_LEVEL7 => "admin_level7",
              AssetClassificationType.Braroro_Elvovia_TC_OMNIA_DB_Geo_Classification_ADMIN_LEVEL8 => "admin_level8",
              AssetClassificationType.Braroro_Elvovia_TC_OMNIA_DB_Geo_Classification_ADMIN_LEVEL9 => "admin_level9",
              _ => "national"
            });

          // WKB bytes are decoded into a geometry. An area with no geometry still produces a
          // feature, whose geometry is null.
          Feature feature = new Feature(
            area.Geometry != null ? new WKBReader().Read(area.Geometry.WKB) : null,
            attributesTable
          );

          featureCollection.Add(feature);
          count++;
        } catch(Exception e) {
          Logger.Warn($"Area Export - Feature counter {count}", e);
        }
      }

      // The gap between the two numbers is the count of skipped areas; for example, "Exported 98 /
      // 100" means two failed.
      Logger.Debug($"Exported {count} / {areas.Count} Areas");
      return featureCollection;
    }

    /// <summary>
    /// Nodes carry only their external id and point geometry. Roads later reference these ids as
    /// StartNodeId and EndNodeId.
    /// </summary>
    private FeatureCollection ExportNodes(System.Collections.Generic.Dictionary<string, Asset> nodes) {
      FeatureCollection featureCollection = new FeatureCollection();
      int count = 0;

      foreach (Asset node in nodes.Values) {
        try {
          IAttributesTable attributesTable = new AttributesTable();
          attributesTable.Add("OsmId", node.ExternalId);

          Feature feature = new Feature(
            node.Geometry != null ? new WKBReader().Read(node.Geometry.WKB) : null,
            attributesTable
          );

          featureCollection.Add(feature);
          count++;
        }
        catch (Exception e) {
          Logger.Warn($"Node Export - Feature counter {count}", e);
        }
      }

      Logger.Debug($"Exported {count} / {nodes.Count} Nodes");
      return featureCollection;
    }

    /// <summary>
    /// Builds one edge per road, but only when its area, both end nodes, at least one carriageway
    /// and a known classification can all be resolved. A road failing any of these checks is
    /// skipped with a warning and does not increase count.
    /// </summary>
    private FeatureCollection ExportRoads(
      InternalData internalData
    ) {
      FeatureCollection featureCollection = new FeatureCollection();
      int count = 0;

      foreach (Asset road in internalData.Roads.Values) {
        try {
          Asset area = null;
          Asset from = null;
          Asset to = null;
          Asset positiveCarriageway = null;
          Asset negativeCarriageway = null;
          // Association entries with no ids are dropped, and only the first id of each entry is
          // used. Keys other than the five handled here are ignored.
          road.AssociatedAssets.Where(x => x.Value.Count > 0)
            .ToList()
            .ForEach(x => {
              switch (x.Key) {
                case "ADMINISTRATIVE_AREA":
                  area = internalData.Areas.GetOrDefault(x.Value.FirstOrDefault());
                  break;
                case "FROM":
                  from = internalData.Nodes.GetOrDefault(x.Value.FirstOrDefault());
                  break;
                case "TO":
                  to = internalData.Nodes.GetOrDefault(x.Value.FirstOrDefault());
                  break;
                case "POSITIVE_CARRIAGEWAY":
                  positiveCarriageway = internalData.Carriageways.GetOrDefault(x.Value.FirstOrDefault());
                  break;
                case "NEGATIVE_CARRIAGEWAY":
                  negativeCarriageway = internalData.Carriageways.GetOrDefault(x.Value.FirstOrDefault());
                  break;
              }
            });

          // The continue statements inside try skip to the next road without reaching the catch
          // block.
          if (area == null) {
            Logger.Warn("Road " + road.ExternalId + ", Area not contained");
            continue;
          }

          if (from == null) {
            Logger.Warn("Road " + road.ExternalId + ", From not contained");
            continue;
          }
          if (to == null) {
            Logger.Warn("Road " + road.ExternalId + ", To not contained");
            continue;
          }
          if (positiveCarriageway == null && negativeCarriageway == null) {
            Logger.Warn("Road " + road.ExternalId + ", Carriageways not contained");
            continue;
          }

          // Only these fourteen road classes are exported; any other classification yields null
          // and the road is skipped below.
          string functionalClass = road.Classification switch {
            AssetClassificationType.Braroro_Elvovia_TC_OMNIA_DB_Geo_Classification_MOTORWAY => "motorway",
            AssetClassificationType.Braroro_Elvovia_TC_OMNIA_DB_Geo_Classification_TRUNK => "trunk",
            AssetClassificationType.Braroro_Elvovia_TC_OMNIA_DB_Geo_Classification_PRIMARY => "primary",
            AssetClassificationType.Braroro_Elvovia_TC_OMNIA_DB_Geo_Classification_SECONDARY => "secondary",
            AssetClassificationType.Braroro_Elvovia_TC_OMNIA_DB_Geo_Classification_TERTIARY => "tertiary",
            AssetClassificationType.Braroro_Elvovia_TC_OMNIA_DB_Geo_Classification_UNCLASSIFIED => "unclassified",
            AssetClassificationType.Braroro_Elvovia_TC_OMNIA_DB_Geo_Classification_RESIDENTIAL => "residential",
            AssetClassificationType.Braroro_Elvovia_TC_OMNIA_DB_Geo_Classification_LIVING_STREET => "living_street",
            AssetClassificationType.Braroro_Elvovia_TC_OMNIA_DB_Geo_Classification_MOTORWAY_LINK => "motorway_link",
            AssetClassificationType.Braroro_Elvovia_TC_OMNIA_DB_Geo_Classification_TRUNK_LINK=> "trunk_link",
            AssetClassificationType.Braroro_Elvovia_TC_OMNIA_DB_Geo_Classification_PRIMARY_LINK => "primary_link",
            AssetClassificationType.Braroro_Elvovia_TC_OMNIA_DB_Geo_Classification_SECONDARY_LINK => "secondary_link",
            AssetClassificationType.Braroro_Elvovia_TC_OMNIA_DB_Geo_Classification_TERTIARY_LINK => "tertiary_link",
            AssetClassificationType.Braroro_Elvovia_TC_OMNIA_DB_Geo_Classification_SERVICE => "service",
            _ => null
          };
          if (functionalClass == null) {
            Logger.Warn("Road " + road.ExternalId + ", Classification not contained");
            continue;
          }

          // Both carriageways give "B", only the positive one gives "F", and only the negative one
          // gives "T".
          string oneway = positiveCarriageway != null && negativeCarriageway != null ? "B" : (positiveCarriageway != null ? "F" : "T");
          int lanes = 0;
          int length = 0;
          int speedLimit = 0;
          // Parameters come from the positive carriageway, and from the negative one only when the
          // positive gives none, so a two-way road reports the positive side's lanes, length and
          // speed.
          var parameters = positiveCarriageway?.Parameters ?? negativeCarriageway?.Parameters;
          if (parameters != null) {
            foreach (AssetParameter parameter in parameters) {
              switch (parameter.Key) {
                case "NUMBER_LANES":
                  // Lanes accumulate, so two NUMBER_LANES entries of 2 and 1 give 3, while LENGTH
                  // and SPEED_LIMIT keep the last value seen. Convert.ToInt32 rounds a double to
                  // the nearest even integer (12.5 gives 12) and turns null into 0. A non-numeric
                  // string throws, and the road is then skipped by the catch.
                  lanes += Convert.ToInt32(parameter.Value);
                  break;
                case "LENGTH":
                  length = Convert.ToInt32(parameter.Value);
                  break;
                case "SPEED_LIMIT":
                  speedLimit = Convert.ToInt32(parameter.Value);
                  break;
              }
            }
          }

          IAttributesTable attributesTable = new AttributesTable();
          attributesTable.Add("OsmId", road.ExternalId);
          // EdgeId repeats the external id, which is the value turns write as OriginEdgeId and
          // DestinationEdgeId.
          attributesTable.Add("EdgeId", road.ExternalId);
          attributesTable.Add("FunctionalClass", functionalClass);
          attributesTable.Add("Name", road.Description);
          attributesTable.Add("InternalName", road.Description);
          attributesTable.Add("Oneway", oneway);
          // The speed limit fills both MaxSpeed and Speed, and Ete is fixed at 0.
          attributesTable.Add("MaxSpeed", speedLimit);
          attributesTable.Add("Ete", 0);
          attributesTable.Add("Speed", speedLimit);
          attributesTable.Add("Length", length);
          attributesTable.Add("Lanes", lanes);
          attributesTable.Add("AdminId", area.ExternalId);
          attributesTable.Add("StartNodeId", from.ExternalId);
          attributesTable.Add("EndNodeId", to.ExternalId);

          NetTopologySuite.Geometries.Geometry geometry = null;
          if (road.Geometry != null) {
            geometry = new WKBReader().Read(road.Geometry.WKB);
          }

          IFeature feature = new Feature(geometry, attributesTable);

          featureCollection.Add(feature);
          count++;
        } catch (Exception e) {
          Logger.Warn($"Road Export - Feature counter {count}", e);
        }
      }

      Logger.Debug($"Exported {count} / {internalData.Roads.Count} Roads");
      return featureCollection;
    }

    /// <summary>
    /// Builds one turn restriction per turn whose FROM and TO resolve to roads. The lookup uses the
    /// input road dictionary, not the exported set, so a turn can refer to a road that ExportRoads
    /// skipped.
    /// </summary>
    private FeatureCollection ExportTurns(
      InternalData internalData
    ) {
      FeatureCollection featureCollection = new FeatureCollection();
      int count = 0;

      foreach (Asset turn in internalData.Turns.Values) {
        try {
          Asset from = null;
          Asset to = null;
          turn.AssociatedAssets.Where(x => x.Value.Count > 0)
            .ToList()
            .ForEach(x => {
              switch (x.Key) {
                case "FROM":
                  from = internalData.Roads.GetOrDefault(x.Value.FirstOrDefault());
                  break;
                case "TO":
                  to = internalData.Roads.GetOrDefault(x.Value.FirstOrDefault());
                  break;
              }
            });

          if (from == null) {
            Logger.Warn("Turn " + turn.ExternalId + ", From not contained");
            continue;
          }
          if (to == null) {
            Logger.Warn("Turn " + turn.ExternalId + ", To not contained");
            continue;
          }

          // ConditionType defaults to 0. "PROHIBITED" sets it to 7 and "ALLOWED" resets it to 0.
          // Other values leave it unchanged, and with several RESTRICTION parameters the last
          // recognised one wins.
          int conditionType = 0;
          foreach (AssetParameter parameter in turn.Parameters) {
            if (parameter.Key == "RESTRICTION") {
              switch (parameter.Value?.ToString()) {
                case "PROHIBITED":
                  conditionType = 7;
                  break;
                case "ALLOWED":
                  conditionType = 0;
                  break;
              }
            }
          }

          IAttributesTable attributesTable = new AttributesTable();
          attributesTable.Add("OsmId", turn.ExternalId);
          attributesTable.Add("ConditionId", turn.ExternalId);
          attributesTable.Add("ConditionType", conditionType);
          attributesTable.Add("OriginEdgeId", from.ExternalId);
          attributesTable.Add("DestinationEdgeId", to.ExternalId);
          // The vehicle flags are fixed for every turn. Pedestrians and through traffic are
          // excluded, and all other classes are included.
          attributesTable.Add("ApplyToCar", true);
          attributesTable.Add("ApplyToBus", true);
          attributesTable.Add("ApplyToTaxi", true);
          attributesTable.Add("ApplyToCarpool", true);
          attributesTable.Add("ApplyToPedestrian", false);
          attributesTable.Add("ApplyToTrucks", true);
          attributesTable.Add("ApplyToThroughTraffic", false);
          attributesTable.Add("ApplyToDelivery", true);
          attributesTable.Add("ApplyToEmergency", true);
          attributesTable.Add("ApplyToMotorcycle", true);

          Feature feature = new Feature(
            turn.Geometry != null ? new WKBReader().Read(turn.Geometry.WKB) : null,
            attributesTable
          );

          featureCollection.Add(feature);
          count++;
        } catch (Exception e) {
          Logger.Warn($"Turn Export - Feature counter {count}", e);
        }
      }

      // The difference between the two numbers is the number of turns skipped for unresolved roads
      // or exceptions.
      Logger.Debug($"Exported {count} / {internalData.Turns.Count} Turns");
      return featureCollection;
    }
  }
}
