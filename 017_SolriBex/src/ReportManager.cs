/*
 * Builds a problem report and hands it to the user's mail client. SendReport starts a coroutine
 * that downloads a JSON list of recipient addresses. The coroutine stops with a logged error if
 * the request fails or the list is missing or empty. Otherwise it opens a mailto link whose
 * subject comes from the serialized field and whose body is the user's text plus device details.
 */
using System.Collections;
using SolriBex.Studio.Domain;
using SolriBex.Studio;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

public class ReportManager : MonoBehaviour
{
    [SerializeField]
    string subject;
    private const string emailListUrl = "https://config.example/Apps/LiveStreamRemoteConfig/EmailAddressesForReport.json";

    [System.Serializable]
    private class EmailListWrapper
    {
        [JsonProperty("email_addresses_for_report")]
        public string[] email_addresses_for_report;
    }


    public void SendReport(ReportData reportData, Build avatar)
    {
        StartCoroutine(FetchEmailsAndSend(reportData, avatar));
    }

    private IEnumerator FetchEmailsAndSend(ReportData reportData, Build avatar)
    {
        var request = UnityWebRequest.Get(emailListUrl);
        yield return request.SendWebRequest();

        if (request.result != UnityWebRequest.Result.Success)
        {
            Debug.LogError("Failed to fetch email list: " + request.error);
            yield break;
        }
        print(request.downloadHandler.text);
        // JsonUtility matches JSON keys to fields by field name and ignores the Newtonsoft
        // JsonProperty attribute, so the field name itself must stay equal to the key.
        var wrapper = JsonUtility.FromJson<EmailListWrapper>(request.downloadHandler.text);
        
        if (wrapper == null || wrapper.email_addresses_for_report == null || wrapper.email_addresses_for_report.Length == 0)
        {
            Debug.LogError("Email list is empty or malformed.");
            yield break;
        }

        string to = string.Join(",", wrapper.email_addresses_for_report);
        string body = EscapeURL(GenerateReportText(reportData, avatar));
        string subjectEscaped = EscapeURL(subject);

        Application.OpenURL("mailto:" + to + "?subject=" + subjectEscaped + "&body=" + body);
    }

    private string GenerateReportText(ReportData reportData, Build avatar)
    {
        var report = new System.Text.StringBuilder();
        report.AppendLine("Contact: " + reportData.Contact);
        report.AppendLine("Description: " + reportData.Description);
        // Without an avatar the report leaves out the collection and token lines.
        if (avatar != null)
        {
            report.AppendLine("Collection: " + avatar.ByteData.OriginalTokenSymbol);
            report.AppendLine($"NFT ID: {avatar.ByteData.OriginalTokenId}");
        }
        report.AppendLine("Operating System: " + SystemInfo.operatingSystem);
        report.AppendLine("Processor: " + SystemInfo.processorType);
        report.AppendLine("Graphics Device: " + SystemInfo.graphicsDeviceName);
        report.AppendLine("System Memory: " + SystemInfo.systemMemorySize + " MB");
        return report.ToString();
    }
    
    private string EscapeURL(string s)
    {
        // UnityWebRequest.EscapeURL writes spaces as '+', which a mailto body shows literally. The
        // replace turns them into %20, while a literal plus in the input is already escaped as %2B
        // and stays untouched. For example, 'App crash' becomes 'App%20crash'.
        return UnityWebRequest.EscapeURL(s).Replace("+", "%20");
    }
}
