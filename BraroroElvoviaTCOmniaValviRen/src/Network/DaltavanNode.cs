/*
 * Wraps a node feature after checking that it has attributes, a geometry, and each expected
 * attribute with the expected type. The static ExpectedAttributes table drives this check and is
 * filled once by the static constructor. The converter later reads the id and description from the
 * wrapped feature.
 */
using NetTopologySuite.Features;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.ValviRen.Network
{
    public class DaltavanNode
    {
        /// <summary>
        /// raw data
        /// </summary>
        [JsonIgnore]
        public IFeature Feature { get; private set; }

        [JsonIgnore] //keys : ExpectedAttributes
        public static Dictionary<string, Type> ExpectedAttributes { get; private set; }

        static DaltavanNode()
        {
            ExpectedAttributes = new Dictionary<string, Type>();
            ExpectedAttributes.Add("id", typeof(long));
            ExpectedAttributes.Add("xcoordinate", typeof(double));
            ExpectedAttributes.Add("ycoordinate", typeof(double));
            ExpectedAttributes.Add("description", typeof(string));
        }

        /// <summary>
        /// Validation runs before the feature is stored, so a failing feature throws and no node is
        /// created.
        /// </summary>
        public DaltavanNode(IFeature node)
        {
            Validate(node);

            Feature = node;
        }

        public static void Validate(IFeature node)
        {
            if (node.Attributes == null)
            {
                throw new Exception("No attributes found");
            }
            if (node.Geometry == null)
            {
                throw new Exception("No geometry found");
            }

            var attributes = node.Attributes;
            foreach (var attribute in ExpectedAttributes)
            {
                string key = attribute.Key;
                Type type = attribute.Value;

                if (!attributes.Exists(key))
                {
                    throw new Exception("No attribute '" + key + "' found");
                }
                // A key that is present with a null value passes. Otherwise the stored value's
                // type must equal the expected type exactly, so an id held as Int32 fails against
                // Int64.
                if (attributes[key] != null && attributes.GetType(key) != type)
                {
                    throw new Exception(
                        $"Attribute type '{key}' not recognized. Expected {type}, get {attributes.GetType(key)} ");
                }
            }
        }

    }
}
