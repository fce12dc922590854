// Replacement of the maker's data models: assets of the road network and the measurements published for them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Braroro.Elvovia.TC.Libs.DataModels
{
    public enum AssetCategoryType
    {
        Network,
        ADMINISTRATIVE,
        INTERSECTION,
    }

    public enum AssetType
    {
        DALTAVAN_NETWORK,
        ADMINISTRATIVE_UNIT,
        INTERSECTION_2D,
        ROAD,
        CARRIAGEWAY,
        TURNING,
        DaltavanLink,
    }

    public enum AssetClassificationType
    {
        NONE,
        Braroro_Elvovia_TC_OMNIA_DB_Geo_Classification_NATIONAL,
        Braroro_Elvovia_TC_OMNIA_DB_Geo_Classification_ADMIN_LEVEL3,
        Braroro_Elvovia_TC_OMNIA_DB_Geo_Classification_ADMIN_LEVEL4,
        Braroro_Elvovia_TC_OMNIA_DB_Geo_Classification_ADMIN_LEVEL5,
        Braroro_Elvovia_TC_OMNIA_DB_Geo_Classification_ADMIN_LEVEL6,
        Braroro_Elvovia_TC_OMNIA_DB_Geo_Classification_ADMIN_LEVEL7,
        Braroro_Elvovia_TC_OMNIA_DB_Geo_Classification_ADMIN_LEVEL8,
        Braroro_Elvovia_TC_OMNIA_DB_Geo_Classification_ADMIN_LEVEL9,
        Braroro_Elvovia_TC_OMNIA_DB_Geo_Classification_MOTORWAY,
        Braroro_Elvovia_TC_OMNIA_DB_Geo_Classification_TRUNK,
        Braroro_Elvovia_TC_OMNIA_DB_Geo_Classification_PRIMARY,
        Braroro_Elvovia_TC_OMNIA_DB_Geo_Classification_SECONDARY,
        Braroro_Elvovia_TC_OMNIA_DB_Geo_Classification_TERTIARY,
        Braroro_Elvovia_TC_OMNIA_DB_Geo_Classification_UNCLASSIFIED,
        Braroro_Elvovia_TC_OMNIA_DB_Geo_Classification_RESIDENTIAL,
        Braroro_Elvovia_TC_OMNIA_DB_Geo_Classification_LIVING_STREET,
        Braroro_Elvovia_TC_OMNIA_DB_Geo_Classification_MOTORWAY_LINK,
        Braroro_Elvovia_TC_OMNIA_DB_Geo_Classification_TRUNK_LINK,
        Braroro_Elvovia_TC_OMNIA_DB_Geo_Classification_PRIMARY_LINK,
        Braroro_Elvovia_TC_OMNIA_DB_Geo_Classification_SECONDARY_LINK,
        Braroro_Elvovia_TC_OMNIA_DB_Geo_Classification_TERTIARY_LINK,
        Braroro_Elvovia_TC_OMNIA_DB_Geo_Classification_SERVICE,
        // The road hierarchy names are the same classes as the ones above.
        MAIN_ROAD_1 = Braroro_Elvovia_TC_OMNIA_DB_Geo_Classification_PRIMARY,
        MAIN_ROAD_2 = Braroro_Elvovia_TC_OMNIA_DB_Geo_Classification_SECONDARY,
        MAIN_ROAD_3 = Braroro_Elvovia_TC_OMNIA_DB_Geo_Classification_TERTIARY,
        LOCAL_STREET_NETWORK = Braroro_Elvovia_TC_OMNIA_DB_Geo_Classification_RESIDENTIAL,
    }

    public class GeoInfo
    {
        public byte[] WKB { get; set; }
    }

    public class AssetParameter
    {
        public AssetParameter(string key, object value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; }

        public object Value { get; }
    }

    public class AssetExternalKey
    {
        public AssetExternalKey(string externalId, string systemUid, AssetType type)
        {
            ExternalId = externalId;
            SystemUid = systemUid;
            Type = type;
        }

        public string ExternalId { get; }

        public string SystemUid { get; }

        public AssetType Type { get; }
    }

    public class Asset
    {
        public string Uid { get; set; }
        public AssetCategoryType Category { get; set; }
        public AssetType Type { get; set; }
        public string ExternalId { get; set; }
        public string Description { get; set; }
        public string SystemUid { get; set; }
        public AssetClassificationType Classification { get; set; }
        public GeoInfo Geometry { get; set; }
        public DateTime LastUpdate { get; set; }
        public List<AssetParameter> Parameters { get; set; } = new List<AssetParameter>();

        /// <summary>
        /// Uids of related assets by relation name, e.g. "FROM".
        /// </summary>
        public Dictionary<string, List<string>> AssociatedAssets { get; set; } = new Dictionary<string, List<string>>();

        public void AddAssociatedAsset(string name, string uid)
        {
            if (!AssociatedAssets.TryGetValue(name, out var uids))
            {
                AssociatedAssets[name] = uids = new List<string>();
            }
            uids.Add(uid);
        }

        /// <summary>
        /// The value of the first parameter with this key, converted to T; default when there is none.
        /// </summary>
        public T GetParameterValue<T>(string key)
        {
            var parameter = Parameters.FirstOrDefault(x => x.Key == key);
            return parameter?.Value == null ? default : (T)Convert.ChangeType(parameter.Value, typeof(T), CultureInfo.InvariantCulture);
        }
    }

    public enum MeasurementType
    {
        Statistics,
    }

    public enum DataSourceType
    {
        Realtime,
        Harmonised,
        Computed,
    }

    public enum SampleType
    {
        Speed,
        TravelTime,
    }

    public enum SampleUnitType
    {
        KilometresPerHour,
        Seconds,
    }

    public class MeasurementCollection
    {
        public List<Measurement> Items { get; set; }
    }

    public class Measurement
    {
        public DateTime MeasurementTime { get; set; }
        public string AssociatedAsset { get; set; }
        public MeasurementType Type { get; set; }
        public List<Sample> Samples { get; set; }
    }

    public class Sample
    {
        public DataSource Origin { get; set; }
        public DateTime SampleTime { get; set; }
        public SampleTypeInfo Type { get; set; }
        public int Accuracy { get; set; }
        public int Period { get; set; }
        public double Value { get; set; }
    }

    public class DataSource
    {
        public string Owner { get; set; }
        public DataSourceType Type { get; set; }
    }

    public class SampleTypeInfo
    {
        public SampleType Type { get; set; }
        public SampleUnitType Unit { get; set; }
    }
}
