/*
 * Holds one user account loaded from JSON, keeping the access level as a raw string and turning it
 * into the UserAccess enum only when read.
 */
using System;
using UnityEngine;
using Newtonsoft.Json;
using System.Runtime.Serialization;
using SolriBex.DataManagement.Enum;

namespace SolriBex.DataManagement.Data
{
	[Serializable]
	public class UserData
	{
		#region --- FIELDS ---

		[OnDeserialized]
		private void OnDeserializedMethod(StreamingContext context)
		{
			// Newtonsoft runs these hooks after every load and before every save, so anything
			// placed in DataCheckAndFix covers both directions.
			DataCheckAndFix();
		}

		[OnSerializing]
		private void OnSerializingMethod(StreamingContext context)
		{
			DataCheckAndFix();
		}

		private void DataCheckAndFix()
		{
		}

		[JsonProperty("available")]
		public bool Available;

		[JsonProperty("username")]
		public string UserName;

		[JsonProperty("email")]
		public string Email;

		[JsonProperty("password")]
		public string Password;

		[JsonProperty("user_access")]
		private string userAccess;
		
		#endregion

		#region --- PROPERTIES ---

		[JsonIgnore]
		public UserAccess UserAccess
		{
			get
			{
				try
				{
					// Matches by enum member name or number; a null or unmatched string is logged
					// and read as Guest.
					return (UserAccess) System.Enum.Parse(typeof(UserAccess), userAccess);
				}
				catch
				{
					Debug.LogError(userAccess + " is not recognized from the UserAccess enum.");

					return UserAccess.Guest;
				}
			}
		}
		#endregion

		#region --- METHODS ---

		#endregion
	}
}
