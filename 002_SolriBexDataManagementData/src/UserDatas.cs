/*
 * Wraps a list of UserData under the JSON key "data", so a whole set of users loads as one object.
 */
using System;
using UnityEngine;
using Newtonsoft.Json;
using SolriBex.DataManagement.Enum;
using System.Collections.Generic;

namespace SolriBex.DataManagement.Data
{
	[Serializable]
	public class UserDatas
	{
		#region --- FIELDS ---

		[JsonProperty("data")]
		public List<UserData> Datas;
		
		#endregion

		#region --- PROPERTIES ---

		#endregion

		#region --- METHODS ---

		#endregion
	}
}
