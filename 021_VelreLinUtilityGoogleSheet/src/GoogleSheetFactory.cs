/*
 * Downloads a sheet as CSV text over HTTP, converts it to indented JSON and writes it to disk. A
 * download starts in DownloadAndWriteToJSON or LoadDataOnline and runs in the LoadDataOnlineAsync
 * coroutine. That coroutine splits the response into lines, skips readFromLine of them and passes
 * the rest to CsvTextToJson, which wraps the CSVParser rows under a "data" key. The result goes to
 * onReceived, which in the DownloadAndWriteToJSON path is WriteDatas and then SaveLocal, and then
 * to the optional success callback. Paths are built by joining dataPath, directory and file name
 * as plain strings. The remaining private helpers turn single cells into typed values and log
 * failures with a spreadsheet cell reference.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Networking;

namespace VelreLin.Utility.GoogleSheet {
    public class GoogleSheetFactory : MonoBehaviour {
        /// <summary>
        /// Shared instance set by New; StaticDownloadAndWriteToJSON does nothing while it is null.
        /// </summary>
        public static GoogleSheetFactory factory;
        /// <summary>
        /// When true, Start loads the list of sheets from the configuration file and downloads each
        /// one.
        /// </summary>
        public bool DownloadDatasOnStart;
        public List<GoogleSheetData> Datas;

        Action<string, string> onSuccess;
        Action<string> onError;

        /// <summary>
        /// Prefixed directly onto every path with no separator added, so it and each directory must
        /// end in one: "Data/" + "Sheets/" + "items.json" gives "Data/Sheets/items.json".
        /// </summary>
        [SerializeField] string dataPath;
        [SerializeField] string localDir;
        [SerializeField] string configFile;

        const string tmpJsonFile = "GoogleSheetDataTMP.txt";

        // Static Control ---------------------------

        public static void New (string localDir) {

            // Creates the object only once and gives it an empty dataPath, so its files land at
            // directory + file relative to the working directory.
            if (!factory) {
                factory = new GameObject ("GoogleSheetFactory").AddComponent<GoogleSheetFactory> ();
                factory.Init (localDir, "");
            }

            // Datas is replaced on every call, even when the factory already existed.
            factory.Datas = new List<GoogleSheetData> ();
        }

        // Base Control ---------------------------
        void Start () {
            if (DownloadDatasOnStart) {
                DownloadOnStart ();
            }
        }

        public void Init (string localDir, string dataPath) {
            this.localDir = localDir;
            this.dataPath = dataPath;
        }

        protected virtual void DownloadOnStart () {
            DebugLog ("DownloadOnStart()");

            // The configuration is read from dataPath plus configFile, joined as SaveLocal joins paths.
            GoogleSheetDatas localData = JsonUtility.FromJson<GoogleSheetDatas> (File.ReadAllText (dataPath + configFile));

            // The loaded list replaces any Datas set in the inspector.
            Datas = localData.Datas;

            // Each entry starts its own coroutine, so downloads run at the same time and may
            // finish in any order.
            foreach (GoogleSheetData data in Datas) {
                Debug.Log (data.OnSuccess);
                DownloadAndWriteToJSON (data.Url, data.Directory, data.File, data.OnSuccess, data.OnError, data.ReadFromLine);
            }
        }

        public void SerializeDatas () {
            GoogleSheetDatas data = new GoogleSheetDatas {
                Datas = Datas
            };

            string json = JsonUtility.ToJson (data, true);
        }

        /// <summary>
        /// Creates the directory if needed and replaces any existing file. The returned path leaves
        /// out dataPath.
        /// </summary>
        public string SaveLocal (string directory, string fileName, string json) {
            DebugLog ("<color=magenta>SaveLocal(" + directory + ", " + fileName + ")</color>");

            if (!Directory.Exists (dataPath + directory)) {
                Directory.CreateDirectory (dataPath + directory);
            }

            var path = dataPath + directory + fileName;

            if (File.Exists (path)) {
                File.Delete (path);
            }

            File.WriteAllText (path, json);

            Debug.Log (path);

            return directory + fileName;
        }

        /// <summary>
        /// Drops every character outside U+0020–U+007F, which removes tabs, line breaks and
        /// accented letters, and then turns each &lt;br&gt; into a newline. For example,
        /// "Café&lt;br&gt;x" becomes "Caf\nx".
        /// </summary>
        string StrCleanup (string str) {
            if (str == "") return "";

            // Remove Special Messy Characters
            string strClean = Regex.Replace (str, @"[^\u0020-\u007F]", string.Empty);

            // Replace <br> with new lines
            strClean = strClean.Replace ("<br>", "\n");

            return strClean;
        }

        /// <summary>
        /// Any exception, such as an out-of-range column, is logged and turned into an empty
        /// string.
        /// </summary>
        string Str (string[] line, int row, int column) {
            try {
                return StrCleanup (line[column]);
            }
            catch {
                LogError ("Str > Possible Error on Array Lenght : " + row + "/" + column);
            }

            return "";
        }

        string[] StrArray (string[] line, int row, int column) {
            return Str (line, row, column).Split (',');
        }

        bool Bool (string[] line, int row, int column) {
            try {
                return Boolean.Parse (Str (line, row, column));
            } catch {
                ParseError ("Bool", line[column], row, column);
            }
            return false;
        }

        /// <summary>
        /// A lone "-" in the raw cell means zero here and in Int and Float, and it is checked
        /// before cleanup.
        /// </summary>
        byte Byte (string[] line, int row, int column) {
            if (line[column] == "-") return 0;

            try {
                return byte.Parse (Str (line, row, column));
            } catch {
                ParseError ("Byte", line[column], row, column);
            }

            return 0;

        }

        int Int (string[] line, int row, int column) {
            if (line[column] == "-") return 0;

            try {
                return int.Parse (Str (line, row, column));
            } catch {
                ParseError ("Int", line[column], row, column);
            }

            return 0;
        }

        float Float (string[] line, int row, int column) {
            if (line[column] == "-") return 0;

            try {
                // float.Parse reads the decimal separator of the current culture.
                return float.Parse (Str (line, row, column));
            } catch {
                ParseError ("Float", line[column], row, column);
            }

            return 0;
        }

        /// <summary>
        /// Example: the lines "id,name" and "1,Sword" give {"data":[{"id":"1","name":"Sword"}]},
        /// formatted with indentation.
        /// </summary>
        public string CsvTextToJson (IEnumerable<string> csvLines) {
            // Convert CSV text to JSON
            var csvParser = new CSVParser ();
            JArray jArray = csvParser.ParseCSV (csvLines);
            var json = new JObject ();
            json.Add ("data", jArray);
            return Newtonsoft.Json.JsonConvert.SerializeObject (json, Newtonsoft.Json.Formatting.Indented);
        }

        /// <summary>
        /// A cleaned cell such as "1.5,2" gives (1.5, 2). A different part count logs the problem
        /// and returns zero.
        /// </summary>
        Vector2 V2 (string[] line, int row, int column) {
            string[] parsed = Str (line, row, column).Split (',');
            if (parsed.Length != 2) { ParseError ("Vector2", line[column], row, column); return Vector2.zero; }
            return new Vector2 (float.Parse (parsed[0]), float.Parse (parsed[1]));
        }

        Vector3 V3 (string[] line, int row, int column) {
            string[] parsed = Str (line, row, column).Split (',');
            if (parsed.Length != 3) { ParseError ("Vector3", line[column], row, column); return Vector3.zero; }
            return new Vector3 (float.Parse (parsed[0]), float.Parse (parsed[1]), float.Parse (parsed[2]));
        }

        /// <summary>
        /// Reads the raw cell without cleanup and scales each component from 0–255 down to 0–1:
        /// "255,128,0,255" gives (1, about 0.502, 0, 1). A wrong part count gives white.
        /// </summary>
        Color RGBA (string[] line, int row, int column) {
            string[] parsed = line[column].Split (',');
            if (parsed.Length != 4) { ParseError ("RGBA", line[column], row, column); return Color.white; }

            return new Color (float.Parse (parsed[0]) / 255.0f, float.Parse (parsed[1]) / 255.0f, float.Parse (parsed[2]) / 255.0f, float.Parse (parsed[3]) / 255.0f);
        }

        /// <summary>
        /// Drops one leading underscore, so "_id" becomes "id".
        /// </summary>
        string RemoveFirstUnderScore (string str) {
            if (str[0] != '_') return str;
            return str.Substring (1);
        }

        void DebugLog (string log) {
            Debug.Log ("<color=cyan>" + gameObject.name + ".GoogleAssetFactory." + "</color>" + log);
        }

        void LogSuccessFul (string log) {
            Debug.Log ("<color=green>GoogleSheetFactory." + "</color>" + log + ".");
        }

        void LogError (string log) {
            Debug.Log ("<color=red>GoogleSheetFactory." + "</color>" + log + ".");
        }

        void ParseError (string name, string str, int row, int column) {
            // The cell reference uses a column letter and a 1-based row: row 0, column 2 prints as
            // C1.
            Debug.Log ("<color=red>GoogleSheetFactory." + name + " : </color>Couldn't parse '" + str + "' (" + Number2String (column, true) + (row + 1) + ").");
        }

        /// <summary>
        /// The increment is undone right away, so 0 maps to 'A' (or 'a') and 25 to 'Z'.
        /// </summary>
        string Number2String (int number, bool isCaps) {
            number++;
            return ((char)((isCaps ? 65 : 97) + (number - 1))).ToString ();
        }


        // Google Serializer ---------------------------

        public static void StaticDownloadAndWriteToJSON (string url, string directory, string path, Action<string, string> onSuccess = null, Action<string> onError = null, int readFromLine = 0) {
            if (factory) {
                factory.DownloadAndWriteToJSON (url, directory, path, onSuccess, onError, readFromLine);
            }
        }

        public void DownloadAndWriteToJSON (string url, string directory, string path, Action<string, string> onSuccess = null, Action<string> onError = null, int readFromLine = 0) {
            Debug.Log ("<color=orange>GoogleAssetFactory.DownloadAndWriteToJSON(" + url + ");</color>");
            // The fields keep the last call's callbacks; each download is handed its own.
            this.onSuccess = onSuccess;
            this.onError = onError;

            // Outside play mode no request starts and only the callback fields change.
            if (Application.isPlaying)
                StartCoroutine (LoadDataOnlineAsync (url, directory, path, WriteDatas, readFromLine, onSuccess, onError));
        }

        void WriteDatas (string data, string directory, string path) {
            SaveLocal (directory, path, data);
        }

        public void LoadDataOnline (string url, string directory, string path, System.Action<string, string, string> onReceived, int readFromLine = 0) {
            // Only the URL is cleaned; no success or error callback is passed, so failures are
            // only logged.
            StartCoroutine (LoadDataOnlineAsync (StrCleanup (url), directory, path, onReceived, readFromLine));
        }

        IEnumerator LoadDataOnlineAsync (string url, string directory, string path, System.Action<string, string, string> onReceived, int readFromLine = 0, Action<string, string> onSuccess = null, Action<string> onError = null) {
            Debug.Log ("<color=orange>GoogleAssetFactory.LoadDataOnlineAsync(" + url + ", readFromLine=" + readFromLine + ");</color>");
            UnityWebRequest www = UnityWebRequest.Get (url);

            yield return www.SendWebRequest ();

            // On a connection or protocol error the message includes the response body and URL;
            // onReceived does not run and nothing is written.
            if (www.result == UnityWebRequest.Result.ConnectionError || www.result == UnityWebRequest.Result.ProtocolError) {
                var error = "GoogleSheetFactory.LoadDataOnlineAsync() : " + www.error + " >  www.text = " + www.downloadHandler.text +
                ";\n- url = " + url + ";";
                LogError (error);
                if (onError != null)
                    onError (error);
            } else {
                Debug.Log (www.downloadHandler.text);
                // "\r\n" is listed before "\r" so a CRLF ending counts as one break; any empty
                // lines are skipped by the parser anyway.
                string[] lines = www.downloadHandler.text.Split (new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
                // With readFromLine = 2 the third line becomes the header row.
                string json = CsvTextToJson (lines.Skip (readFromLine));
                // onReceived runs first, so in the DownloadAndWriteToJSON path the file is already
                // written when onSuccess receives the full path and the JSON.
                onReceived.Invoke (json, directory, path);
                if (onSuccess != null)
                    onSuccess (dataPath + directory + path, json);
            }
        }

        /// <summary>
        /// JsonUtility maps a JSON object onto this class's fields, so the configuration's list
        /// sits under a Datas field.
        /// </summary>
        [Serializable]
        public class GoogleSheetDatas {
            public List<GoogleSheetData> Datas;
        }

        [Serializable]
        public class GoogleSheetData {
            public string Url;
            public string Directory;
            public string File;
            public int ReadFromLine;

            public Action<string, string> OnSuccess;
            public Action<string> OnError;
        }
    }
}
