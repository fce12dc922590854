/*
 * Wraps a turn feature after the same kind of validation as nodes: attributes and geometry must be
 * present, and six expected keys must exist with matching types. From, To and Via hold the link
 * and node ids that the converter uses to find the from road, via intersection and to road. They
 * start at -1 and have public setters; the constructor does not read them from the attributes.
 */
using NetTopologySuite.Features;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.ValviRen.Network
{
    public class DaltavanTurn
    {
        public DaltavanTurn(IFeature turn)
        {
            Validate(turn);

            Feature = turn;

            // -1 marks an unset reference. ConvertTurns treats it like any other id, so it only
            // resolves if a road or intersection is keyed -1.
            From = -1;
            To = -1;
            Via = -1;
        }

        /// <summary>
        /// raw data
        /// </summary>
        [JsonIgnore]
        public IFeature Feature { get; private set; }

        [JsonIgnore]
        public long From { get; set; }
        [JsonIgnore]
        public long To { get; set; }
        [JsonIgnore]
        public long Via { get; set; }

        [JsonIgnore] //keys : ExpectedAttributes
        private static readonly Dictionary<string, Type> ExpectedAttributes =
            new Dictionary<string, Type>
            {
                {"id", typeof(long)},
                {"fromlinkno", typeof(long)},
                {"vianodeno", typeof(long)},
                {"tolinkno", typeof(long)},
                {"transportsystemset", typeof(string)},
                {"validitytime", typeof(string)}
            };

        /// <summary>
        /// Throws on the first failure it meets: missing attributes, missing geometry, an absent
        /// key, or a non-null value whose type is not exactly the listed one.
        /// </summary>
        public static void Validate(IFeature turn)
        {
            if (turn.Attributes == null)
            {
                throw new Exception("No attributes found");
            }
            if (turn.Geometry == null)
            {
                throw new Exception("No geometry found");
            }

            var attributes = turn.Attributes;
            foreach (var attribute in ExpectedAttributes)
            {
                string key = attribute.Key;
                Type type = attribute.Value;

                if (!attributes.Exists(key))
                {
                    throw new Exception("No attribute '" + key + "' found");
                }
                // The type test is exact, so a value of 12 stored as Int32 under fromlinkno fails
                // even though it fits in a long.
                if (attributes[key] != null && attributes.GetType(key) != type)
                {
                    throw new Exception(
                        $"Attribute type '{key}' not recognized. Expected {type}, get {attributes.GetType(key)} ");
                }
            }
        }
    }
}
