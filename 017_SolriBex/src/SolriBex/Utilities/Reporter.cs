/*
 * Collects report lines in static, process-wide memory and writes them out as JSON. Plain success
 * and failure lines go to one flat list pair. Per-NFT lines go under whichever id was last set
 * through SetCurrentIdNFT, starting at "0". GetReport and GetNFTReport serialize these, SaveToFile
 * writes a report under Application.persistentDataPath, and Clear empties everything between runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using SolriBex.Utilities.Logging;
using UnityEngine;
using Newtonsoft.Json;
using Logger = SolriBex.Utilities.Logging.Logger;

namespace SolriBex.Utilities
{
    public class ReporterDataByTraits
    {
        public List<string> successList = new List<string>();
        public List<string> failedList = new List<string>();
    }
    
    public class ReporterDataByNFTs
    {
        public Dictionary<string, ReporterDataByTraits> nftIdList = new Dictionary<string, ReporterDataByTraits>();
        public List<string> failedIdList = new List<string>();
    }
    
    public static class Reporter
    {
        /// <summary>
        /// Setting an id registers it with empty lists if it is new and makes it current, so later
        /// AddNFTSuccess and AddNFTFailed calls append under it. A null id throws from the
        /// dictionary lookup.
        /// </summary>
        public static string SetCurrentIdNFT 
        {
            get => _currentIdNFT;
            set
            {
                if (!reportNftLines.nftIdList.ContainsKey(value))
                {
                    reportNftLines.nftIdList.Add(value, new ReporterDataByTraits());
                }
                _currentIdNFT = value;
            }
        }
        
        /// <summary>
        /// Holds the last path a save attempted; it is set before writing, so it updates even when
        /// the write fails.
        /// </summary>
        public static string GetPath { get; private set; }
        
        private static ReporterDataByTraits reportLines = new ReporterDataByTraits();
        private static ReporterDataByNFTs reportNftLines = new ReporterDataByNFTs();
        
        private static string _currentIdNFT = "0";

        // Memory append log
        public static void AddSuccess(string line)
        {
            // Null or empty lines are ignored.
            if(!string.IsNullOrEmpty(line)) 
                reportLines.successList.Add(line);
        }

        public static void AddFailed(string line)
        {
            if(!string.IsNullOrEmpty(line))
                reportLines.failedList.Add(line);
        }

        // Memory append log
        public static void AddNFTSuccess(string line)
        {
            if(!string.IsNullOrEmpty(line))
            {
                if (reportNftLines.nftIdList == null)
                {
                    reportNftLines.nftIdList = new Dictionary<string, ReporterDataByTraits>();
                }
                
                // Re-creates the entry for the current id if Clear removed it, since Clear keeps
                // the current id.
                if (!reportNftLines.nftIdList.ContainsKey(_currentIdNFT))
                {
                    reportNftLines.nftIdList.Add(_currentIdNFT, new ReporterDataByTraits());
                }
                
                reportNftLines.nftIdList[_currentIdNFT].successList.Add(line);
                Debug.Log($"AddNFTSuccess[{_currentIdNFT}]: " +  line + ", c: " + reportNftLines.nftIdList[_currentIdNFT].successList.Count);
            }
        }

        public static void AddNFTFailed(string line)
        {
            if(!string.IsNullOrEmpty(line))
            {
                if (reportNftLines.nftIdList == null)
                {
                    reportNftLines.nftIdList = new Dictionary<string, ReporterDataByTraits>();
                }
                
                if (!reportNftLines.nftIdList.ContainsKey(_currentIdNFT))
                {
                    reportNftLines.nftIdList.Add(_currentIdNFT, new ReporterDataByTraits());
                }
                reportNftLines.nftIdList[_currentIdNFT].failedList.Add(line);
            }
        }

        public static string GetReport()
        {
            // Only the flat lists are included, pretty-printed; per-NFT lines appear only in
            // GetNFTReport.
            return JsonUtility.ToJson(reportLines, true);
        }
        
        public static string GetNFTReport()
        {
            // Rebuilds failedIdList on each call, so it lists exactly the ids with at least one
            // failed line; this changes the stored report.
            reportNftLines.failedIdList.Clear();
            foreach (var nftId in reportNftLines.nftIdList)
            {
                if (nftId.Value.failedList.Count > 0)
                {
                    reportNftLines.failedIdList.Add(nftId.Key);
                }
            }
            
            // Json.NET is used because JsonUtility does not serialize Dictionary fields.
            return JsonConvert.SerializeObject(reportNftLines);
        }
            
        // Save to file
        public static void SaveToFile(string fileName)
        {
            try
            {
                string path = Path.Combine(Application.persistentDataPath, fileName);
                GetPath = path;
                byte[] encodedText = Encoding.UTF8.GetBytes(GetReport());
                File.WriteAllBytes(path, encodedText);
                Logger.Log("Report saved to: " + path);
            }
            catch (Exception ex)
            {
                // Errors are logged, not thrown, so with logging off a failed save leaves no
                // trace.
                Logger.LogError("Failed to save report: " + ex.Message);
            }
        }
        
        public static void SaveToFile(string folderName, string fileName, string report)
        {
            try
            {
                // folderName is joined with "/", and any missing directories are created before
                // the given report string is written.
                string path = Path.Combine(Application.persistentDataPath + "/" + folderName + "/", fileName);
                GetPath = path;
                var directoryName = Path.GetDirectoryName(path);
                if (!Directory.Exists(directoryName))
                {
                    Directory.CreateDirectory(directoryName);
                }
                byte[] encodedText = Encoding.UTF8.GetBytes(report);
                File.WriteAllBytes(path, encodedText);
                Logger.Log("Report saved to: " + path);
            }
            catch (Exception ex)
            {
                Logger.LogError("Failed to save report: " + ex.Message);
            }
        }
        
        // Clear report
        public static void Clear()
        {
            // The current NFT id is left unchanged.
            reportLines.successList.Clear();
            reportLines.failedList.Clear();
            reportNftLines.nftIdList.Clear();
            reportNftLines.failedIdList.Clear();
            Logger.Log("Report cleared.");
        }
    }
}
