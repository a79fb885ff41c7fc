/*
 * Builds, edits and exports NFT trait json files kept in folders beside the Unity Assets folder.
 * One folder holds original per-token jsons from the blockchain; the Tordelio folder holds copies
 * with pre-order choices written in. BuildJsonsFromPreOrder stores the collection, catalogue
 * assets and pre-orders in fields. For blockchain collections it first downloads missing originals
 * one at a time. FixNFTDataWithPreOrderAndAssetData then rewrites each Tordelio json through a
 * per-collection fix routine, and BuildAndFixLocalJson collects the catalogue assets those files
 * use. The fix routines read the shared collection field, so they depend on that setup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SolriBex.DataManagement.Data;
using SolriBex.DataManagement.Enum;
using Newtonsoft.Json;
using VelreLin.Factory;
using UnityEngine;
using Loyalty;

namespace SolriBex.Viewer.Manager
{
	public class NftManager : MonoBehaviour
	{
		/// <summary>
		/// Raised before each single download with the label "Donwloading NFT to Local - i/count
		/// (#id)" and progress 0. It is invoked without a null check, so a listener must be
		/// assigned before any download starts.
		/// </summary>
		public Action<string, float> OnDownloadProgress;
		/// <summary>
		/// Raised once the download chain finds every requested json on disk, just before the
		/// chain's own callback. It is also invoked without a null check.
		/// </summary>
		public Action<string>         OnDownloadComplete;

		/// <summary>
		/// Issues the text requests for the missing blockchain jsons and must be assigned before
		/// BuildJsonsFromPreOrder runs for a blockchain collection.
		/// </summary>
		public WWWLoaderFactory WwwLoader;

		/// <summary>
		/// Folder constants are placed where "/Assets" was in Application.dataPath. For example,
		/// "/proj/Assets" with BK gives "/proj/NFT/Blockchain/BK/".
		/// </summary>
		public const string LOCAL_JSON_FOLDER_BLOCKCHAIN = "/NFT/Blockchain/";
		public const string LOCAL_JSON_FOLDER_TORDELIO = "/NFT/Tordelio/";
		public const string LOCAL_PICTURE_FOLDER = "/NFT/Picture/";

		private string downloadProgressLabel = "Donwloading NFT to Local - ";

		/// <summary>
		/// Set by BuildJsonsFromPreOrder and read by the fix routines when they build addressable
		/// keys. The export tools take their own collection parameter instead.
		/// </summary>
		private NFTGroup                   collection;
		/// <summary>
		/// Caches NFT ids whose blockchain json is known to be on disk, so each recursive download
		/// pass skips them. Only true is ever stored. The cache is recreated on every
		/// BuildJsonsFromPreOrder call.
		/// </summary>
		private Dictionary<int, bool>      localNftJsonExists;
		/// <summary>
		/// Catalogue assets, stored by BuildJsonsFromPreOrder. Both
		/// FixNFTDataWithPreOrderAndAssetData and BuildAndFixLocalJson read this field, not a
		/// parameter.
		/// </summary>
		private AssetData[] assetDatas;
		/// <summary>
		/// Pre-orders that drive which Tordelio jsons get rewritten, one file per entry.
		/// </summary>
		private PreOrderData[] preOrderDatas;

		#region ---------------------------------------------------- Data out tools ---

		/// <summary>
		/// Reads the Tordelio jsons and lists one AssetData row per distinct addressable name and
		/// gender. Ids are zero-padded by insertion order, e.g. the 13th asset gets "000012".
		/// </summary>
		public void ExportNftJsonToAssetDataCSV(NFTGroup collection)
		{
			// A missing folder aborts with an error and writes no file.
			string jsonFolder = LocalJsonTordelioDirectory(collection);
			if (!Directory.Exists(jsonFolder))
			{
				Debug.LogError($"ExportNftJsonToAssetDataCSV({collection}): Local Folder no found: {jsonFolder}");
				return;
			}
				
			var total = BlockchainManager.TotalNft(collection);
			var files = Directory.GetFiles(jsonFolder, "*.json");
			// The expected json count here is total + 1. A mismatch only warns, and every json
			// found is still read.
			if (files.Length != total + 1)
			{
				Debug.LogWarning($"ExportNftJsonToAssetDataCSV({collection}): Total NFT ({total}): doesn't match with Total Json file ({files.Length}): Will generate list but best to have the numbers matching.");
			}
			Debug.Log($"ExportNftJsonToAssetDataCSV({collection}) x{total}.");

			var jsonDatas = new List<TraitsData>();
			foreach (var file in files)
			{
				var json = File.ReadAllText(file);
				jsonDatas.Add(JsonConvert.DeserializeObject<TraitsData>(json));
			}

			var addressableNames  = new List<string>();
			var generated         = collection.ToString() + "/";
			var assets            = new List<AssetData>();
			var ignoretype        = new string[] { "offhand", "headgear", "neck", "special"};
			// AZ and RSIHumanAngel assets come in a female and a male variant, so each trait value
			// yields two rows. Other collections get one row with gender "none", and null is
			// passed for the addressable name.
			var possibleGenders   = (collection == NFTGroup.AZ || collection == NFTGroup.RSIHumanAngel)
				? new string[] { "female", "male" }
				: new string[] { "none" };

			var unsupportedTraitTypes = new List<string>();
			foreach (var jsonData in jsonDatas)
			{
				foreach (var attr in jsonData.attributes)
				{
					// The trait type gets spaces turned into underscores so it can match an enum
					// member; for example "Face Expression" becomes "Face_Expression".
					var traitType = attr.trait_type.Replace(" ", "_");
					var valueName = attr.value.ToLower().Replace(" ", "_").Replace("'", "_");

					try
					{
						// This parse only checks the name. A failure records the type once in the
						// report list, and the row is still generated below.
						TraitType t = (TraitType)Enum.Parse(typeof(TraitType), traitType);
					}
					catch
					{
						if (!unsupportedTraitTypes.Contains(traitType)) unsupportedTraitTypes.Add(traitType);
						Debug.LogError($"AssetType '{traitType}' doesn't exist.");
					}

					foreach (var gender in possibleGenders)
					{
						generated = AssetData.AddressableName(collection.ToString(), traitType, valueName, gender != "none" ? gender : null); 
						// Addressable names are de-duplicated with a linear list search, so a
						// value repeated across many jsons adds its row only the first time.
						if (!addressableNames.Contains(generated))
						{
							addressableNames.Add(generated);
							var a = new AssetData($"{assets.Count:D6}", traitType, AssetData.OriginalNameToAddressable(attr.value), gender, generated, attr.value);
							a.SetMayaSceneName(collection);
							a.SetPathToHDrive(collection);
							assets.Add(a);
						}
					}
				}
			}

			addressableNames.Sort();
			// The sort by trait type runs before the header is added. Inserting the header at
			// index 0 afterwards keeps it on the first line.
			assets = assets.OrderByDescending(a => a.TraitType).ToList();
			var csvLines = assets.Select(a => a.GoogleSheetFormated()).ToList();
			csvLines.Insert(0, AssetData.GoogleSheetHeader());
			
			// The output goes to a Local folder beside Assets. For example, "/proj/Assets" with AZ
			// gives "/proj/Local/GoogleSheetBase-AZ.txt". The directory is created first so the
			// write cannot fail on a missing folder.
			var pathFile = Application.dataPath.Replace("/Assets", $"/Local/GoogleSheetBase-{collection}.txt");
			Directory.CreateDirectory(Path.GetDirectoryName(pathFile));
			File.WriteAllText(pathFile, string.Join("\n", csvLines));
			Debug.Log($"File saved: {pathFile}");

			Debug.Log($"Unsuported TraitType ======== \n- {string.Join("\n- ", unsupportedTraitTypes)}");
		}

		/// <summary>
		/// Lists one pre-order line per blockchain json of the collection, ordered by token id,
		/// under two header lines.
		/// </summary>
		public void ExportNftJsonToPreOrderCSV(NFTGroup collection)
		{
			string jsonFolder = LocalJsonBlockchainDirectory(collection);
			if (!Directory.Exists(jsonFolder))
			{
				Debug.LogError($"ExportNftJsonToPreOrderCSV({collection}): Local Folder no found: {jsonFolder}");
				return;
			}

			var total = BlockchainManager.TotalNft(collection);
			var files = Directory.GetFiles(jsonFolder, "*.json");
			// Unlike the asset export, the json count must equal the NFT total exactly, or nothing
			// is written.
			if (files.Length != total)
			{
				Debug.LogError($"ExportNftJsonToPreOrderCSV({collection}): Total NFT ({total}): doesn't match with Total Json file ({files.Length})");
				return;
			}

			var openSeaDatas = new List<OpenSeaData>();
			foreach (var file in files)
			{
				openSeaDatas.Add(JsonConvert.DeserializeObject<OpenSeaData>(File.ReadAllText(file)));
			}

			openSeaDatas = openSeaDatas.OrderBy(a => a.TokenId).ToList();

			Debug.Log($"ExportNftJsonToPreOrderCSV({collection}) x{total}.");
			var csvLines = new List<string>();
			foreach (var asset in openSeaDatas)
			{
				// Only BK produces data lines. Any other collection logs a warning per json, and
				// its file holds just the two header lines.
				if (collection == NFTGroup.BK)
				{
					csvLines.Add(PreOrderData.GoogleSheetNFTLine(collection, asset));
					continue;
				}
				Debug.LogWarning($"{nameof(ExportNftJsonToPreOrderCSV)}({collection}) : Unhandled collection.");
			}

			// The headers are inserted after the loop at indices 0 and 1 so they stay in that
			// order above the data.
			csvLines.Insert(0, PreOrderData.GoogleSheetHeaderLine0());
			csvLines.Insert(1, PreOrderData.GoogleSheetHeaderLine1(collection));
			
			var pathFile = Application.dataPath.Replace("/Assets", $"/Local/PreOrderFromNftJson-{collection}.txt");
			Directory.CreateDirectory(Path.GetDirectoryName(pathFile));
			File.WriteAllText(pathFile, string.Join("\n", csvLines));
			Debug.Log($"File saved: {pathFile}");
		}

		#endregion ================================================= Data out tools ===

		#region ---------------------------------------------------- Data generation ---
		
		/// <summary>
		/// Gather how many Nft json files are available locally in the blockchain folder of the collection.
		/// </summary>
		/// <param name="collection"></param>
		/// <returns>total</returns>
		public int GetTotalLocal(NFTGroup collection)
		{
			// Counts only *.json files in the blockchain folder. A missing folder gives 0 instead
			// of throwing.
			string localNFTFolder = LocalJsonBlockchainDirectory(collection);
			if (!Directory.Exists(localNFTFolder))
			{
				return 0;
			}
			var filePaths = Directory.GetFiles(localNFTFolder, "*.json");
			return filePaths.Length;
		}

		public void GetAssetDataFromLocalJson(NFTGroup collection, AssetData[] assetDatas, PreOrderData[] preOrderDatas, Action<AssetData[]> onComplete)
		{
		}

		/// <summary>
		/// Keeps the pre-orders whose IsAssetMatches accepts the asset, in input order. An empty
		/// array gives an empty list.
		/// </summary>
		public List<PreOrderData> PreOrderFilter(PreOrderData[] preOrders, AssetData asset)
		{
			var results = new List<PreOrderData>();
			foreach (var preOrder in preOrders)
			{
				if (!preOrder.IsAssetMatches(asset)) continue;
				results.Add(preOrder);
			}
			return results;
		}

		/// <summary>
		/// Entry point for json generation: it stores the three inputs in fields and resets the
		/// download cache before any fix routine can run. For blockchain collections, onComplete
		/// fires only after the asynchronous download chain ends.
		/// </summary>
		public void BuildJsonsFromPreOrder(NFTGroup collection, AssetData[] assetDatas, PreOrderData[] preOrderDatas, Action<AssetData[]> onComplete = null)
		{
			Debug.Log($"BuildPreOrderJson({collection}, assetDatas x{assetDatas.Length}, preOrderDatas x{preOrderDatas.Length}, {onComplete})");
			this.collection    = collection;
			this.assetDatas    = assetDatas;
			this.preOrderDatas = preOrderDatas;

			localNftJsonExists = new Dictionary<int, bool>();
			// Ids come from the pre-orders, so duplicate pre-orders for one NFT give duplicate
			// ids.
			var nftIDs = preOrderDatas.Select(a => a.NftID).ToArray();

			// BD, T01 and KP skip the download, and their result is computed and returned
			// synchronously.
			if (BlockchainUnrelated(collection))
			{
				assetDatas = BuildAndFixLocalJson(collection, nftIDs);
				onComplete?.Invoke(assetDatas);
			}
			else
			{
				DownloadOriginalNftJsonToLocal(collection, nftIDs, (col, ids) =>
				{
					// The result is assigned to the captured parameter, not to the assetDatas
					// field, so the field keeps the catalogue passed in.
					assetDatas = BuildAndFixLocalJson(col, ids);
					onComplete?.Invoke(assetDatas);
				});
			}
		}

		/// <summary>
		/// Rewrites the Tordelio jsons from pre-orders first, then returns the distinct catalogue
		/// assets used by the json files in the Tordelio folder. Every file in that folder is
		/// read, not only the given nftIDs.
		/// </summary>
		private AssetData[] BuildAndFixLocalJson(NFTGroup collection, int[] nftIDs)
		{
			Debug.Log($"GatherAssetsFromLocal({collection}x{nftIDs.Length})\n{string.Join("\n", nftIDs)}");

			FixNFTDataWithPreOrderAndAssetData(collection, nftIDs);

			var logPrefix          = $"GatherAssetsFromLocal({collection}): ";
			var localNFTFolder     = LocalJsonTordelioDirectory(collection);
			var addressableValueDico = new Dictionary<string, AssetData>();

			// Each file name minus the folder and ".json" is used as the id in logs; for example
			// ".../Tordelio/AZ/42.json" gives "42".
			var filePaths = Directory.GetFiles(localNFTFolder, "*.json");
			foreach (var filePath in filePaths)
			{
				var path       = filePath.Replace(localNFTFolder, "").Replace(".json", "");
				var nftId      = path;
				var nftLogPrefix = logPrefix + "[" + nftId + "]: ";
				var open = OpenSeaData.Deserialize(File.ReadAllText(filePath));
				var heightKind = open.GetTraitValue(TraitType.HeightKind.ToString());
				var skinKind   = open.GetTraitValue(TraitType.SkinKind.ToString());
				// Both HeightKind and SkinKind are needed to build addressable names, so a json
				// lacking either contributes no assets at all.
				if (!string.IsNullOrEmpty(heightKind)
				    && !string.IsNullOrEmpty(skinKind))
				{
					foreach (var attr in open.Attributes)
					{
						var value = attr.Value;
						var traitType = TraitType.Accessory;
						try
						{
							// A trait type that is not an enum member is logged and skipped. The
							// Accessory default is never used for it.
							traitType = (TraitType)Enum.Parse(typeof(TraitType), attr.TraitType);
						}
						catch
						{
							Debug.LogError($"{nftLogPrefix}Can't cast TraitType from: {attr.TraitType}");
							continue;
						}

						var addressable = (string)null;

						switch (traitType)
						{
							case TraitType.Clothing:
							case TraitType.Creature:
							case TraitType.Eyes:
							case TraitType.Face:
							case TraitType.Hair:
							case TraitType.Headgear:
							case TraitType.Mouth:
							case TraitType.Neck:
							case TraitType.Pants:
							case TraitType.Shoes:
								// Body-part traits get a height suffix. For example, with
								// collection AZ, trait Hair and heightKind "female", the key is
								// "az/hair/<converted value>_female". Under JsonFixAZ, heightKind
								// holds the pre-order gender.
								addressable = $"{collection}/{traitType}/{AssetData.OriginalNameToAddressable(value)}_{heightKind}".ToLower();
								break;

							case TraitType.Type:
								// Type keys carry both suffixes, skin first and then height, all
								// lowercased.
								addressable = $"{collection}/{traitType}/{AssetData.OriginalNameToAddressable(value)}_{skinKind}_{heightKind}".ToLower();
								break;

							case TraitType.Special:
								addressable = $"{collection}/{traitType}/{AssetData.OriginalNameToAddressable(value)}".ToLower();
								break;

							case TraitType.Background:
							case TraitType.HeightKind:
							case TraitType.SkinKind:
								// Inside the switch, continue moves on to the next attribute, so
								// these descriptive traits never reach the asset lookup.
								continue;
						}
						
						// Trait types not listed in the switch leave the key null and are skipped
						// with a warning.
						if (string.IsNullOrEmpty(addressable))
						{
							Debug.LogWarning($"{nftLogPrefix} Addressable no found for {traitType.ToString()};");
							continue;
						}

						// The key must match exactly one catalogue asset. Zero or several matches
						// are logged and skipped, so ambiguous catalogue rows are left out of the
						// result.
						var assets = assetDatas.Where(a => a.AddressableGrp == addressable).ToArray();
						if (assets.Length == 0)
						{
							Debug.LogError($"{nftLogPrefix}No AssetData found for: {addressable}");
							continue;
						}

						if (assets.Length > 1)
						{
							Debug.LogError($"{nftLogPrefix}{assets.Length} AssetData found for: {addressable}");
							continue;
						}
						
						// The first file that uses an asset wins. Later uses are ignored, so the
						// result lists each asset once.
						if (addressableValueDico.ContainsKey(assets[0].AddressableGrp)) continue;
						addressableValueDico.Add(assets[0].AddressableGrp, assets[0]);
					}
				}
			}
			
			Debug.Log($"GatherAssetsFromLocal({collection}x{nftIDs.Length})\n Total AssetDats x{addressableValueDico.Count};");
			return addressableValueDico.Values.ToArray();
		}

		/// <summary>
		/// Writes one corrected json per pre-order into the Tordelio folder and overwrites any
		/// existing file. Blockchain-unrelated collections start from an empty OpenSeaData, so only
		/// the traits set by their fix routine appear in the file.
		/// </summary>
		private void FixNFTDataWithPreOrderAndAssetData(NFTGroup collection, int[] nftIDs)
		{
			// The loop below walks the stored preOrderDatas field. The nftIDs argument is only
			// written to the log.
			Debug.Log($"InternalExportNftJsonData({collection}x{nftIDs.Length})\n{string.Join("\n", nftIDs)}");
			
			var logPrefix = $"InternalExportNftJsonData({collection}): ";

			// Catalogue lookup keyed by AddressableGrp. The first asset with a given key is kept,
			// and later duplicates are only logged.
			var addressableDico = new Dictionary<string, AssetData>();
			foreach (var assetData in assetDatas)
			{
				if (addressableDico.ContainsKey($"{assetData.AddressableGrp}"))
				{
					Debug.Log($"{logPrefix}<color=red>Already contains: {assetData.Id}</color>");
					continue;
				}
				addressableDico.Add(assetData.AddressableGrp, assetData);
			}
			Debug.Log($"addressableDico.Count = {addressableDico.Count}:\n{string.Join("\n", addressableDico.Keys)}");
			
			var jsonFolder = LocalJsonTordelioDirectory(collection);
			if (!Directory.Exists(jsonFolder))
			{
				Directory.CreateDirectory(jsonFolder);
			}
			foreach (var preOrder in preOrderDatas)
			{
				var     pathFile = jsonFolder + LocalJsonFile(preOrder.NftID);
				// Blockchain-unrelated collections keep this empty instance as their starting
				// point.
				var onChainData = new OpenSeaData();
				if (!BlockchainUnrelated(collection))
				{
					// The first run seeds the Tordelio copy from the downloaded original. Later
					// runs edit the Tordelio file in place, so earlier fixes accumulate.
					if (!File.Exists(pathFile))
					{
						Debug.LogWarning($"{logPrefix}{preOrder.NftID}: Local Tordelio File no found: {pathFile}");

						var originalFile = LocalJsonBlockchainDirectory(collection) + LocalJsonFile(preOrder.NftID);
						if (!File.Exists(originalFile))
						{
							Debug.LogError($"{logPrefix}{preOrder.NftID}: Local Blockchain file no found: {originalFile}");
							// With neither the Tordelio copy nor the original on disk, this
							// pre-order is skipped and no file is written for it.
							continue;
						}
						else
						{
							Debug.Log($"Local Blockchain file Copied: #{preOrder.NftID};");
							// File.Copy is only reached when the target is absent, so it does not
							// hit an existing file.
							File.Copy(originalFile, pathFile);
						}
					}
				
					onChainData = OpenSeaData.Deserialize(File.ReadAllText(pathFile));
				}

				switch (collection)
				{
					case NFTGroup.AZ:
					case NFTGroup.RSIHumanAngel:
						onChainData = JsonFixAZ(preOrder, onChainData, addressableDico);
						break;
					
					case NFTGroup.BA:
						onChainData = JsonFixBA(preOrder, onChainData, addressableDico);
						break;
					
					case NFTGroup.BD:
						onChainData = JsonFixBD(preOrder, onChainData, addressableDico);
						break;
					
					case NFTGroup.BK:
						onChainData = JsonFixBK(preOrder, onChainData, addressableDico);
						break;

					case NFTGroup.KP:
						onChainData = JsonFixKP(preOrder, onChainData, addressableDico);
						break;

					case NFTGroup.LP:
						onChainData = JsonFixLP(preOrder, onChainData, addressableDico);
						break;

					case NFTGroup.T01:
						onChainData = JsonFixT01(preOrder, onChainData, addressableDico);
						break;
					
					default:
						// An unsupported collection is still written below, unchanged from what
						// was read or created.
						Debug.LogError($"{nameof(FixNFTDataWithPreOrderAndAssetData)}({collection}): Unsupported collection.");
						break;
				}

				Debug.Log($"{preOrder.NftID} : {pathFile}");
				Debug.Log($"{preOrder.NftID} : Json fix below\n{onChainData.Serialize(Formatting.Indented)}");
				// Writing overwrites the file, so running this twice applies each fix routine on
				// top of its own earlier output.
				File.WriteAllText(pathFile, onChainData.Serialize(Formatting.Indented));
			}
		}

		private OpenSeaData JsonFixAZ(PreOrderData preOrder, OpenSeaData openSea, Dictionary<string, AssetData> addressableDico)
		{
			// HeightKind receives the pre-order gender. BuildAndFixLocalJson then uses it as the
			// height suffix, which ties addressable keys to "female" or "male".
			openSea.EditAttributes(TraitType.HeightKind.ToString(), preOrder.Gender);
			openSea.EditAttributes(TraitType.SkinKind.ToString(), preOrder.Skin);
			openSea.EditAttributes(TraitType.Hair.ToString(), preOrder.Hair);
			var clothTraitValue = openSea.GetTraitValue(TraitType.Clothing.ToString());

			var pants = "";
			// The branch depends on the json already having a Clothing trait, but the lookup key
			// is built from preOrder.Clothing and the gender. For example, clothing "X" for a
			// female gives "az/clothing/<converted X>_female" when collection is AZ.
			if (!string.IsNullOrEmpty(clothTraitValue))
			{
				var addressableInnerDress = $"{collection}/{TraitType.Clothing}/{AssetData.OriginalNameToAddressable(preOrder.Clothing)}_{preOrder.Gender}".ToLower();
				if (!addressableDico.ContainsKey(addressableInnerDress))
				{
					Debug.LogWarning($"JsonFix: {preOrder.NftID} : Addressable found: {addressableInnerDress}");
					// When the catalogue lacks that clothing, the method returns early.
					// HeightKind, SkinKind and Hair are already edited, while Shoes, InnerDress
					// and Pants keep their previous values.
					return openSea;
				}

				// Each sub-asset is an addressable key that is looked up again for its original
				// name. A missing key gives null, and that removes the matching trait.
				var addressableDress     = addressableDico[addressableInnerDress].SubAssetInnerDress;
				var addressablePants     = addressableDico[addressableInnerDress].SubAssetPants;
				var addressableShoes     = addressableDico[addressableInnerDress].SubAssetShoes;

				AssignTraitIfValueNotEmpty(openSea, TraitType.Shoes, GetOriginalName(addressableDico, addressableShoes));
				AssignTraitIfValueNotEmpty(openSea, TraitType.InnerDress, GetOriginalName(addressableDico, addressableDress));
				pants = GetOriginalName(addressableDico, addressablePants);
			}
			else
			{
				var clothing = openSea.GetTraitValue(TraitType.Clothing.ToString());
				Debug.LogWarning($"JsonFix: {preOrder.NftID} : clothing empty: gender = {preOrder.Gender};");
				// Without clothing, pants fall back by gender. Any other gender leaves an empty
				// string, so the Pants trait is removed.
				switch (preOrder.Gender.ToLower())
				{
					case "female": pants = "tbd"; break;
					case "male":   pants = "Dark Blue Tech Fleece Pants"; break;
				}
			}

			AssignTraitIfValueNotEmpty(openSea, TraitType.Pants, pants);
			return openSea;
		}

		private OpenSeaData JsonFixBA(PreOrderData preOrder, OpenSeaData openSea, Dictionary<string, AssetData> addressableDico)
		{
			// Clothes
			var inner         = openSea.GetTraitValue(TraitType.Clothes.ToString());
			var innerDress    = "";
			Debug.Log($"JsonFixBA(). clothes = {inner};");
			if (!string.IsNullOrEmpty(inner))
			{
				// BA clothes keys carry no gender suffix, unlike AZ, and they are built from
				// preOrder.Clothes rather than the json value.
				var addressableInnerDress = $"{collection}/{TraitType.Clothes}/{AssetData.OriginalNameToAddressable(preOrder.Clothes)}".ToLower();
				Debug.Log($"JsonFixBA(). addressable = {addressableInnerDress};");

				if (!addressableDico.ContainsKey(addressableInnerDress))
				{
					Debug.LogWarning($"JsonFix: {preOrder.NftID} : Addressable found: {addressableInnerDress}");
					return openSea;
				}

				// The value written to Pants is the original name of the clothes' SubAssetPants.
				// An empty result removes the Pants trait below.
				innerDress = GetOriginalName(addressableDico, addressableDico[addressableInnerDress].SubAssetPants);
				if (string.IsNullOrEmpty(innerDress))
				{
					Debug.LogWarning($"JsonFixBA(). {addressableInnerDress}.SubAssetPants = {addressableDico[addressableInnerDress].SubAssetPants};");
				}
			}
			else
			{
				Debug.LogWarning($"JsonFix: {preOrder.NftID} : clothing empty;");
			}

			// This also runs when the json has no Clothes trait, so such files lose any Pants
			// trait.
			AssignTraitIfValueNotEmpty(openSea, TraitType.Pants, innerDress);

			Debug.Log(openSea);
			return openSea;
		}

		private OpenSeaData JsonFixBD(PreOrderData preOrder, OpenSeaData openSea, Dictionary<string, AssetData> addressableDico)
		{
			openSea.EditAttributes(TraitType.Body.ToString(), preOrder.Body);
			return openSea;
		}
		
		private OpenSeaData JsonFixBK(PreOrderData preOrder, OpenSeaData openSea, Dictionary<string, AssetData> addressableDico)
		{
			Debug.Log($"JsonFixBK()");
			// Face_Expression is set before the overrides run, so its new value can be replaced by
			// a SelfValueOverride. Type, Background, Pants and Shoes are set afterwards, so the
			// pre-order values win for those.
			openSea.EditAttributes(TraitType.Face_Expression.ToString(), preOrder.FaceExpression);
			AssignSelfOverrideValue(openSea, addressableDico);
			openSea.EditAttributes(TraitType.Type.ToString(),                  preOrder.Type);
			openSea.EditAttributes(TraitType.Background.ToString(),            preOrder.Background);
			openSea.EditAttributes(TraitType.Pants.ToString(),                 preOrder.Pants);
			openSea.EditAttributes(TraitType.Shoes.ToString(),                 preOrder.Shoes);
			
			var numberTattoosFound = 0;
			{
				// The tattoo comes from the Clothing trait's SubAssetTattoo, and then from the
				// Overwear trait's. When both exist, the second write replaces the first, and the
				// count below logs an error.
				var tattooPants = GetTattooOriginalNameFromTraitType(TraitType.Clothing, openSea, addressableDico);
				if (!string.IsNullOrEmpty(tattooPants))
				{
					openSea.EditAttributes(TraitType.Tattoo.ToString(), tattooPants);
					numberTattoosFound++;
				}
			}
			{
				var tattooShoes = GetTattooOriginalNameFromTraitType(TraitType.Overwear, openSea, addressableDico);
				if (!string.IsNullOrEmpty(tattooShoes))
				{
					openSea.EditAttributes(TraitType.Tattoo.ToString(), tattooShoes);
					numberTattoosFound++;
				}
			}

			if (numberTattoosFound > 1)
			{
				Debug.LogError($"More than one Tattoo found for #{openSea.TokenId}. SHOULD BE REPORTED TO @Alex VelreLin Lead.");
			}

			return openSea;
		}

		/// <summary>
		/// Replaces each attribute value in place with the SelfValueOverride of its catalogue
		/// asset, when one is set. The trait type is converted by AssetManager and the value by
		/// AssetData to form the key.
		/// </summary>
		private void AssignSelfOverrideValue(OpenSeaData openSea, Dictionary<string, AssetData> addressableDico)
		{
			foreach (var attribute in openSea.Attributes)
			{
				var addressableName = $"{collection}/{AssetManager.OriginalNameToAddressable(attribute.TraitType)}/{AssetData.OriginalNameToAddressable(attribute.Value)}".ToLower();
				if (!addressableDico.ContainsKey(addressableName))
				{
					Debug.LogError($"{addressableName} no found in the {nameof(addressableDico)}");
					// An attribute missing from the catalogue is logged and left unchanged.
					continue;
				}
				var assetData = addressableDico[addressableName];
				if (!string.IsNullOrEmpty(assetData.SelfValueOverride))
				{
					attribute.Value = assetData.SelfValueOverride;
				}
			}
		}

		/// <summary>
		/// Resolves a tattoo in three steps: the trait value, that trait's catalogue asset, and
		/// then the asset named by its SubAssetTattoo. A miss at any step logs a warning and
		/// returns null, which callers treat as no tattoo.
		/// </summary>
		private string GetTattooOriginalNameFromTraitType(TraitType traitType, OpenSeaData openSea, Dictionary<string, AssetData> addressableDico)
		{
			var tattooTrait = openSea.GetTraitValue(traitType.ToString());
			Debug.Log($">>>>>>>>>> {nameof(GetTattooOriginalNameFromTraitType)}({traitType}).traitValue = {tattooTrait};");
			if (string.IsNullOrEmpty(tattooTrait))
			{
				Debug.LogWarning($"{nameof(GetTattooOriginalNameFromTraitType)}({traitType}): Trait Value is null");
				return null;
			}

			var addressableName = $"{collection}/{traitType}/{AssetData.OriginalNameToAddressable(tattooTrait)}".ToLower();
			if (!addressableDico.ContainsKey(addressableName))
			{
				Debug.LogWarning($"{nameof(GetTattooOriginalNameFromTraitType)}({traitType}): {addressableName} key no found in {nameof(addressableDico)}.");
				return null;
			}
				
			if (string.IsNullOrEmpty(addressableDico[addressableName].SubAssetTattoo))
			{
				Debug.LogWarning($"{nameof(GetTattooOriginalNameFromTraitType)}({traitType}): {nameof(addressableDico)}[{addressableName}].{nameof(AssetData.SubAssetTattoo)} is null.");
				return null;
			}
				
			var tattooName = addressableDico[addressableName].SubAssetTattoo;
				
			if (!addressableDico.ContainsKey(tattooName))
			{
				Debug.LogWarning($"{nameof(GetTattooOriginalNameFromTraitType)}({traitType}): {tattooName} key no found in {nameof(addressableDico)}.");
				return null;
			}
			// SubAssetTattoo holds an addressable key, so the tattoo asset's OriginalName is what
			// ends up in the json.
			return addressableDico[addressableDico[addressableName].SubAssetTattoo].OriginalName;
		}

		private OpenSeaData JsonFixKP(PreOrderData preOrder, OpenSeaData openSea, Dictionary<string, AssetData> addressableDico)
		{
			// KP copies eight traits straight from the pre-order. Because KP skips the blockchain,
			// these start from an empty OpenSeaData.
			openSea.EditAttributes(TraitType.Type.ToString(), preOrder.Type);
			openSea.EditAttributes(TraitType.Eyes.ToString(), preOrder.Eyes);
			openSea.EditAttributes(TraitType.Face.ToString(), preOrder.Face);
			openSea.EditAttributes(TraitType.Hair.ToString(), preOrder.Hair);
			openSea.EditAttributes(TraitType.Head.ToString(), preOrder.Head);
			openSea.EditAttributes(TraitType.Mouth.ToString(), preOrder.Mouth);
			openSea.EditAttributes(TraitType.Outfit.ToString(), preOrder.Outfit);
			openSea.EditAttributes(TraitType.Special.ToString(), preOrder.Special);
			return openSea;
		}

		private OpenSeaData JsonFixLP(PreOrderData preOrder, OpenSeaData openSea, Dictionary<string, AssetData> addressableDico)
		{
			// LP fills NodeType from the pre-order Accessory field and Skin from Skin.
			openSea.EditAttributes(TraitType.NodeType.ToString(), preOrder.Accessory);
			openSea.EditAttributes(TraitType.Skin.ToString(),     preOrder.Skin);
			return openSea;
		}
		
		private OpenSeaData JsonFixT01(PreOrderData preOrder, OpenSeaData openSea, Dictionary<string, AssetData> addressableDico)
		{
			openSea.EditAttributes(TraitType.Eyes.ToString(),           preOrder.Eyes);
			openSea.EditAttributes(TraitType.Nose.ToString(),           preOrder.Nose);
			// T01 fills DesignType from the pre-order FaceAccessories field.
			openSea.EditAttributes(TraitType.DesignType.ToString(),     preOrder.FaceAccessories);
			openSea.EditAttributes(TraitType.Background.ToString(),     preOrder.Background);
			return openSea;
		}

		/// <summary>
		/// Logs the requested ids, then runs the same rewrite as the build path. It depends on the
		/// fields that BuildJsonsFromPreOrder sets.
		/// </summary>
		private void ExportNftJsonData(NFTGroup collection, int[] nftIDs)
		{
			Debug.Log($"InternalExportNftJsonData({collection}x{nftIDs.Length})\n{string.Join("\n", nftIDs)}");
			FixNFTDataWithPreOrderAndAssetData(collection, nftIDs);
		}

		/// <summary>
		/// A null or empty value removes the trait instead of writing an empty one. The fix
		/// routines rely on this to drop traits whose sub-asset is not found.
		/// </summary>
		private void AssignTraitIfValueNotEmpty(OpenSeaData data, TraitType trait, string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				data.RemoveTrait(trait.ToString());
				return;
			}
			data.EditAttributes(trait.ToString(), value);
		}
		
		private string GetOriginalName(Dictionary<string, AssetData> addressableDico, string addressableName)
		{
			// Returns null for an empty name or a name missing from the catalogue, so callers can
			// feed the result straight into AssignTraitIfValueNotEmpty.
			if (string.IsNullOrEmpty(addressableName) || !addressableDico.ContainsKey(addressableName)) return null;
			return addressableDico[addressableName].OriginalName;
		} 

		#endregion ================================================= Data generation ===

		#region ---------------------------------------------------- Save to Data on device ---

		/// <summary>
		/// Downloads, one at a time, every original NFT json that is missing in the local blockchain folder,
		/// then calls onNoMoreDataToDownload once every file exists locally.
		/// </summary>
		private void DownloadOriginalNftJsonToLocal(NFTGroup collection, int[] nftIDs, Action<NFTGroup, int[]> onNoMoreDataToDownload)
		{
			Debug.Log($"DownloadCollectionJsonToLocal({collection}x{nftIDs.Length})\n{string.Join("\n", nftIDs)}");

			var localNFTFolder = LocalJsonBlockchainDirectory(collection);
			if (!Directory.Exists(localNFTFolder))
			{
				Directory.CreateDirectory(localNFTFolder);
			}
			// Each call rescans from the first id and skips cached ones. It starts at most one
			// request and returns. The request's success callback calls this method again, so
			// downloads run strictly one after another.
			for (int i = 0; i < nftIDs.Length; i++)
			{
				var nftId = nftIDs[i];
				if (!localNftJsonExists.ContainsKey(nftId))
				{
					var filePath = localNFTFolder + LocalJsonFile(nftIDs[i]);
					// A file already on disk is cached and not downloaded again.
					if (File.Exists(filePath))
					{
						localNftJsonExists.Add(nftId, true);
						continue;
					}
					var url = BlockchainManager.BlockchainURL(collection, nftId);
					// i is zero-based. For example, with three ids and the second missing, the
					// label reads "1/3 (#id)".
					OnDownloadProgress.Invoke($"{downloadProgressLabel}{i}/{nftIDs.Length} (#{nftIDs[i]})", 0f);
					WwwLoader.Request(url, WWWLoaderFactory.DataType.Text,
						null,
						null,
						data =>
						{
							Debug.Log(data.DataText);
							File.WriteAllText(filePath, data.DataText);
							Debug.Log($"New NFt Json downloaded: {filePath} ;");
							DownloadOriginalNftJsonToLocal(collection, nftIDs, onNoMoreDataToDownload);
						},
						error =>
						{
							// On error only a log is written and no further call is made, so the
							// chain stops and neither completion callback is invoked.
							Debug.Log($"Couldn't download ({url}):{error};");
						}, false);
					return;
				}
			}
			// Reached only when a full pass finds every id cached or present on disk.
			var message = $"DownloadCollectionJsonToLocal({collection}x{nftIDs.Length}) : Every files exist locally."; 
			Debug.Log(message);
			OnDownloadComplete.Invoke(message);
			onNoMoreDataToDownload(collection, nftIDs);
		}

		#endregion ================================================= Save to Data on device ===

		#region ---------------------------------------------------- File I/O  ---

		/// <summary>
		/// The trailing slash lets callers append LocalJsonFile directly; for example, BK and id 42
		/// give ".../NFT/Blockchain/BK/42.json".
		/// </summary>
		public static string LocalJsonBlockchainDirectory(NFTGroup collection) => Application.dataPath.Replace("/Assets",  LOCAL_JSON_FOLDER_BLOCKCHAIN + collection + "/");
		public static string LocalJsonTordelioDirectory(NFTGroup collection) => Application.dataPath.Replace("/Assets",     LOCAL_JSON_FOLDER_TORDELIO     + collection + "/");
		public static string LocalJsonFile(int nftId) => nftId + ".json";

		public OpenSeaData LocalDataBlockchain(NFTGroup collection, int nftId)
		{
			var json = GetLocalJsonBlockchain(collection, nftId);
			if (string.IsNullOrEmpty(json)) return null;
			return OpenSeaData.Deserialize(json);
		}
		
		/// <summary>
		/// A source not handled by the switch leaves json null, so the method returns null just as
		/// it does for a missing file.
		/// </summary>
		public OpenSeaData LocalData(JsonSource source, NFTGroup collection, int nftId)
		{
			string json = null;
			switch (source)
			{
				case JsonSource.Local_Json_Blockchain: json = GetLocalJsonBlockchain(collection, nftId); break;
				case JsonSource.Local_Json_Tordelio:     json = GetLocalJsonTordelio(collection, nftId);     break;
			}

			if (string.IsNullOrEmpty(json)) return null;
			return OpenSeaData.Deserialize(json);
		}

		public string GetLocalJsonBlockchain(NFTGroup collection, int nftId)
		{
			// A missing file logs an error and returns null instead of throwing. The Local*
			// readers then turn that into a null OpenSeaData.
			var mayExistLocally = LocalJsonBlockchainDirectory(collection) + LocalJsonFile(nftId);
			if (!File.Exists(mayExistLocally))
			{
				Debug.LogError($"LocalData({collection}, {nftId}): no found: {mayExistLocally};");
				return null;
			}

			return File.ReadAllText(mayExistLocally);
		}

		public OpenSeaData LocalDataTordelio(NFTGroup collection, int nftId)
		{
			 Debug.Log($"LocalDataTordelio({collection}, {nftId})");
			var json= GetLocalJsonTordelio(collection, nftId);
			if (string.IsNullOrEmpty(json))
			{
				return null;
			}
			return OpenSeaData.Deserialize(json);
		}

		public string GetLocalJsonTordelio(NFTGroup collection, int nftId)
		{
			var mayExistLocally = LocalJsonTordelioDirectory(collection) + LocalJsonFile(nftId);
			if (!File.Exists(mayExistLocally))
			{
				Debug.LogError($"LocalData({collection}, {nftId}): no found: {mayExistLocally};");
				return null;
			}

			return File.ReadAllText(mayExistLocally);
		}

		#endregion ================================================= File I/O  ===

		/// <summary>
		/// Copies each attribute's trait type and value into a new TraitsData with the given id,
		/// keeping the original order.
		/// </summary>
		public TraitsData OpenSeaToTraitData(OpenSeaData openSea, int id)
		{
			var traitData = new TraitsData() { id = id, attributes = new List<NFTAttribute>() };
			foreach (var attribute in openSea.Attributes)
			{
				traitData.attributes.Add(new NFTAttribute() { trait_type = attribute.TraitType, value = attribute.Value });
			}
			return traitData;
		}
		
		/// <summary>
		/// BD, T01 and KP return true. These collections skip the download and build their Tordelio
		/// jsons from an empty OpenSeaData. Every other collection needs its blockchain original
		/// first.
		/// </summary>
		public bool BlockchainUnrelated(NFTGroup collection)
		{
			switch (collection)
			{
				case NFTGroup.BD:
				case NFTGroup.T01:
				case NFTGroup.KP:
					return true;
				default:
					return false;
			}
		}
	}
}
