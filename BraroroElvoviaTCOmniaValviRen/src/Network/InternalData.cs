/*
 * Holds one converted network: a network Asset built at construction and stamped with Clock.Now,
 * plus string-keyed dictionaries of area, node, road, carriageway and turn assets, which stay null
 * until set.
 */
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.DataModels;
using System.Collections.Generic;
namespace Braroro.Elvovia.TC.Omnia.ValviRen.Network
{
	public class InternalData
	{
		public InternalData(string uid, string id)
		{
			Network = new Asset
			{
				Uid = uid,
				Category = AssetCategoryType.Network,
				Type = AssetType.DALTAVAN_NETWORK,
				ExternalId = id,
				LastUpdate = Clock.Now
			};
		}

		public Asset Network
		{
			get;
		}

		public Dictionary<string, Asset> Areas
		{
			get;
			set;
		}

		public Dictionary<string, Asset> Nodes
		{
			get;
			set;
		}


		public Dictionary<string, Asset> Roads
		{
			get;
			set;
		}

		public Dictionary<string, Asset> Carriageways
		{
			get;
			set;
		}


		public Dictionary<string, Asset> Turns
		{
			get;
			set;
		}
	}
}
