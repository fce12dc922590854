/*
 * Wraps a link feature after checking its geometry and fourteen typed attributes, including node
 * numbers, classification, hierarchy, length, speed and lane counts. The static constructor builds
 * the expected-attribute map once. The instance constructor validates the feature, stores it and
 * sets Area, From and To to -1 for other code to assign later. Validate fails on missing
 * attributes, on missing geometry, on an absent key, or on a non-null value whose type is not
 * exactly the expected one.
 */
namespace Braroro.Elvovia.TC.Omnia.ValviRen.Network {
#nullable disable
  using NetTopologySuite.Features;
  using Newtonsoft.Json;
  using System;
  using System.Collections.Generic;

  public class DaltavanLink {
    #region Properties

    [JsonIgnore]
    public IFeature Feature { get; private set; }

    // Relationships read by DALTAVAN SDK
    [JsonIgnore]
    public long Area { get; set; }
    /// <summary>
    /// These hold ids, not references, and are excluded from JSON output.
    /// </summary>
    [JsonIgnore]
    public long From { get; set; }
    [JsonIgnore]
    public long To { get; set; }
    
    // Internal properties
    [JsonIgnore]
    public static Dictionary<string, Type> ExpectedAttributes { get; private set; }
    #endregion Properties

    /// <summary>
    /// Codes are not contiguous: 5, 15 and 18 to 20 have no member, so casting such a value gives
    /// an unnamed enum value.
    /// </summary>
    public enum LinkClassificationIds {
      StreetSegment = 1,
      UTurn = 2,
      Roundabout = 3,
      SignalizedIntersection = 4,
      RightExitBeforeRoundabout = 6,
      Underpass = 7,
      Overpass = 8,
      Bridge = 9,
      AccessRoad = 10,
      ServiceRoad = 11,
      PrivateDrivable = 12,
      RightExitBeforeIntersection = 13,
      OverpassExit = 14,
      IntersectionLeftLane = 16,
      UnsignalizedIntersection = 17,
      Ramp = 21,
      RightExit = 22,
    }

    public enum LinkHierarchyIds {
      Primary = 1,
      Secondary = 2,
      Tertiary = 3,
      Local = 4,
    }

    #region Constructors

    static DaltavanLink() {
      ExpectedAttributes = new Dictionary<string, Type>();
      ExpectedAttributes.Add("id", typeof(long));
      ExpectedAttributes.Add("fromnodeno", typeof(long));
      ExpectedAttributes.Add("tonodeno", typeof(long));
      ExpectedAttributes.Add("transportsystemset", typeof(string));
      ExpectedAttributes.Add("link_classification_id", typeof(long));
      ExpectedAttributes.Add("link_classification_name", typeof(string));
      ExpectedAttributes.Add("link_hierarchy_id", typeof(long));
      ExpectedAttributes.Add("link_hierarchy_name", typeof(string));
      ExpectedAttributes.Add("name", typeof(string));
      ExpectedAttributes.Add("length", typeof(double));
      ExpectedAttributes.Add("speedlimit", typeof(long));
      ExpectedAttributes.Add("numberoflanes", typeof(long));
      ExpectedAttributes.Add("numberofoutboundlanes", typeof(long));
      ExpectedAttributes.Add("temporaryattributes", typeof(string));
    }
    
    public DaltavanLink(IFeature link) {
      Validate(link);

      this.Feature = link;
      
      // -1 marks a relationship that has not been resolved yet, since real ids are set after
      // construction.
      this.Area = -1;
      this.From = -1;
      this.To = -1;
    }

    public static void Validate(IFeature link) {
      if (link.Attributes == null) {
        throw new Exception("No attributes found");
      }
      if (link.Geometry == null) {
        throw new Exception("No geometry found");
      }

      var attributes = link.Attributes;
      foreach (var expectedAttribute in ExpectedAttributes) {
        string key = expectedAttribute.Key;
        Type expectedAttributeType = expectedAttribute.Value;

        if (!attributes.Exists(key)) {
          throw new Exception($"No attribute '{key}' found");
        }

        // A null value is accepted. Otherwise the match is exact, so a length stored as a float,
        // or a speedlimit stored as an int, throws.
        if (attributes[key] != null && attributes.GetType(key) != expectedAttributeType) {
          throw new Exception($"Attribute type '{key}' not recognized. Expected {expectedAttributeType}, get {attributes.GetType(key)} ");
        }
      }
    }

    #endregion Constructors
  }
}
