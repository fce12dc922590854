/*
 * Wraps an area feature, but only after checking that it has geometry and the attributes "id" (a
 * long) and "description" (a string). The static constructor fills the expected-attribute map
 * once. The instance constructor runs Validate before it stores the feature, so any constructed
 * object holds a feature that passed the check.
 */
namespace Braroro.Elvovia.TC.Omnia.ValviRen.Network {
#nullable disable
  using NetTopologySuite.Features;
  using Newtonsoft.Json;
  using System;
  using System.Collections.Generic;

  public class DaltavanArea {
    #region Properties

    [JsonIgnore]
    public IFeature Feature { get; private set; }

    // Internal properties
    [JsonIgnore]
    public static Dictionary<string, Type> ExpectedAttributes { get; private set; }
    #endregion Properties

    #region Constructors

    static DaltavanArea() {
      ExpectedAttributes = new Dictionary<string, Type>();
      ExpectedAttributes.Add("id", typeof(long));
      ExpectedAttributes.Add("description", typeof(string));
    }

    public DaltavanArea(IFeature area) {
      Validate(area);

      this.Feature = area;
    }

    public static void Validate(IFeature area) {
      if (area.Attributes == null) {
        throw new Exception("No attributes found");
      }
      if (area.Geometry == null) {
        throw new Exception("No geometry found");
      }

      var attributes = area.Attributes;
      foreach (var expectedAttribute in ExpectedAttributes) {
        string key = expectedAttribute.Key;
        Type expectedAttributeType = expectedAttribute.Value;

        if (!attributes.Exists(key)) {
          throw new Exception("No attribute " + key + " found");
        }

        // A null value passes whatever its type. A non-null value must match the expected type
        // exactly, so an "id" stored as an int throws even though it fits in a long.
        if (attributes[key] != null && attributes.GetType(key) != expectedAttributeType) {
          throw new Exception($"Attribute type {key} not recognized. Expected {expectedAttributeType}, get {attributes.GetType(key)} ");
        }
      }
    }

    #endregion Constructors
  }
}
