/*
 * Shows the pre-orders of one NFT collection as a scrollable calendar, grouped by release date.
 * Init must run first: it caches the scroll parts, hides the date and item templates and hooks the
 * refresh button. A change of collection, or a press of the refresh button, shows the download
 * view and asks the host to fetch data through OnDownloadPreOrderDataToLocal. The host answers
 * through SetPreOrderData, which groups and sorts the entries and rebuilds the rows; a download
 * error answers through the error callback instead. Either answer closes the download view. Each
 * frame, LateUpdate lets every item row check its own visibility against the scroll view.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SolriBex.DataManagement.Data;
using SolriBex.DataManagement.Enum;
using VelreLin.Extension;
using VelreLin.Tool.UI;
using UnityEngine;
using UnityEngine.UI;
namespace SolriBex.Viewer
{
    public class UICalendarMenu : MonoBehaviour
    {
        /// <summary>
        /// The arguments are the collection, a completion action and an error callback that
        /// receives a message.
        /// </summary>
        public Action<SolriBex.DataManagement.Enum.NFTGroup, Action, Action<string>> OnDownloadPreOrderDataToLocal;
        /// <summary>
        /// Given to each item row as its OnNftIdPressed.
        /// </summary>
        public Action<PreOrderData> OnLoadNft;
        public Action<string, string> OnPrompt;

        [Header("==== Global Info ====")]
        [SerializeField]
        private UISettingItemValueString txtTodayDate;
        [SerializeField]
        private UISettingItemValueString txtLastUpdate;
        [SerializeField]
        private UISettingItemValueString txtCollectionName;
        [SerializeField]
        private UISettingItemValueString txtTotalPreOrderInCollection;
        [SerializeField]
        private UISettingItemValueString txtTotaPreOrderListed;

        [SerializeField]
        private UISettingButtonSub btnRefreshData;

        [SerializeField]
        private GameObject goCalendar;
        [SerializeField]
        private GameObject goDownload;

        /// <summary>
        /// Cached in Init from the first ScrollRect found and passed to every item row on each
        /// frame.
        /// </summary>
        private ScrollRect scrollRect;
        private RectTransform contentPanel;
        private RectTransform viewportRect;

        private UICalendarDateItem uiDateTemplate;
        private UICalendarNftItem uiNftTemplate;

        /// <summary>
        /// calendarObjects holds every clone, date headers and items alike, so all can be
        /// destroyed. calendarItems holds only the item rows, for the visibility checks.
        /// </summary>
        private List<GameObject> calendarObjects = new();
        private List<UICalendarNftItem> calendarItems = new();

        /// <summary>
        /// Starts at the enum's default value, so calling SetCollection with that value does not
        /// start a download.
        /// </summary>
        private SolriBex.DataManagement.Enum.NFTGroup currentCollection;
        public void Init()
        {
            scrollRect = gameObject.GetComponentInChildren<ScrollRect>(true);
            contentPanel = scrollRect.content;
            viewportRect = scrollRect.viewport;

            txtTodayDate.SetValue(SolriBex.DataManagement.Data.PreOrderData.StringFromDate(DateTime.Now));
            txtTodayDate.Enabled(false);

            txtLastUpdate.Enabled(false);
            txtCollectionName.Enabled(false);
            txtTotalPreOrderInCollection.Enabled(false);

            uiDateTemplate = gameObject.GetComponentInChildren<UICalendarDateItem>(true);
            uiDateTemplate.gameObject.SetActive(false);

            // Subscribed with +=, so each additional Init call adds another download per button
            // press.
            btnRefreshData.OnPressed += DownloadLastCalendarData;
            btnRefreshData.Enabled(true);

            uiNftTemplate = gameObject.GetComponentInChildren<UICalendarNftItem>(true);
            uiNftTemplate.gameObject.SetActive(false);
        }

        void LateUpdate()
        {
            foreach (var item in calendarItems)
                item.CheckVisibility(scrollRect, contentPanel, viewportRect);
        }

        /// <summary>
        /// Downloads only when the collection changes, but always updates the displayed name.
        /// </summary>
        public void SetCollection(SolriBex.DataManagement.Enum.NFTGroup collection)
        {
            if (currentCollection != collection)
            {
                currentCollection = collection;
                DownloadLastCalendarData();
            }

            txtCollectionName.SetValue(collection.ToString());
        }

        public void SetTotalPreOrder(int totalPreOrder)
        {
            txtTotalPreOrderInCollection.SetValue("x" + totalPreOrder);
        }



        /// <summary>
        /// Null or empty input clears the list and closes the download view, but does not update
        /// the last-update text.
        /// </summary>
        public void SetPreOrderData(PreOrderData[] datas, DateTime lastUpdate)
        {
            if (datas == null || datas.Length == 0)
            {
                BuildCalendar(null);
                DownloadState(false);
                return;
            }

            //Build a dictionnary
            Dictionary<DateTime, List<PreOrderData>> dataPerDate = new();
            // Entries share a date header only when their ReleaseDate values are equal, time of
            // day included.
            foreach (var item in datas)
            {
                DateTime key = item.ReleaseDate;
                if (!dataPerDate.ContainsKey(key))
                {
                    dataPerDate.Add(key, new());
                }
                dataPerDate[key].Add(item);
            }

            // The sorted copy makes BuildCalendar, which walks Keys, place the earliest date
            // first.
            dataPerDate = dataPerDate.OrderBy(x => x.Key).ToDictionary(x => x.Key, x => x.Value);

            // Above 500 entries nothing is rebuilt, and rows from an earlier call stay in place.
            // The counts still update, so 501 entries show "x501".
            if (datas.Length > 500)
            {
                Debug.LogError(gameObject.name + ".SetPreOrderData(x" + datas.Length + "): over 200 items. Calendar Cancelled. Contact @Jordan for more Infos.");
                txtLastUpdate.SetValue(PreOrderData.StringFromDate(lastUpdate));
                txtTotaPreOrderListed.SetValue("x" + datas.Length);

                DownloadState(false);
                return;
            }

            BuildCalendar(dataPerDate);
            DownloadState(false);
            txtLastUpdate.SetValue(PreOrderData.StringFromDate(lastUpdate));
            txtTotaPreOrderListed.SetValue("x" + datas.Length);
        }

        /// <summary>
        /// Always clears first, so a null argument leaves an empty calendar. Each date adds a
        /// header followed by its item rows, each appended under its template's parent.
        /// </summary>
        private void BuildCalendar(Dictionary<DateTime, List<PreOrderData>> dataPerDate)
        {
            Clear();

            if (dataPerDate == null)
                return;

            foreach (var date in dataPerDate.Keys)
            {
                UICalendarDateItem item = GameObject.Instantiate(uiDateTemplate.gameObject).GetComponent<UICalendarDateItem>();
                AddItemToUI(item.gameObject, uiDateTemplate.transform.parent);

                item.Init(date);

                foreach (var nft in dataPerDate[date])
                {
                    UICalendarNftItem nftItem = GameObject.Instantiate(uiNftTemplate.gameObject).GetComponent<UICalendarNftItem>();
                    calendarItems.Add(nftItem);
                    AddItemToUI(nftItem.gameObject, uiNftTemplate.transform.parent);
                    nftItem.OnNftIdPressed = OnLoadNft;
                    nftItem.OnPrompt = OnPrompt;
                    nftItem.Init(nft);
                    // DateTime.Now includes the time, so a release date of today at midnight is
                    // already past at any later hour today.
                    nftItem.SetAsPast(date < DateTime.Now);
                }
            }
        }

        /// <summary>
        /// Shows the clone, parents it and records it in calendarObjects so Clear can destroy it.
        /// </summary>
        private void AddItemToUI(GameObject go, Transform trParent)
        {
            go.SetActive(true);
            RectTransform r = go.GetComponent<RectTransform>();
            r.SetParent(trParent);
            r.Reset();
            calendarObjects.Add(go);
        }
        /// <summary>
        /// Both lists are emptied at once, so LateUpdate stops touching rows that Destroy will
        /// remove at the end of the frame.
        /// </summary>
        private void Clear()
        {
            foreach (var item in calendarObjects)
            {
                GameObject.Destroy(item);
            }

            calendarItems.Clear();
            calendarObjects.Clear();
        }

        /// <summary>
        /// Reached from the refresh button and from SetCollection when the collection changes.
        /// </summary>
        private void DownloadLastCalendarData()
        {
            DownloadState(true);
            // No completion callback is passed: success closes the download view through
            // SetPreOrderData, and a failure closes it here.
            OnDownloadPreOrderDataToLocal(currentCollection, null, (error) => { DownloadState(false); Debug.LogError(error); });
        }

        /// <summary>
        /// Shows either the download view or the calendar, never both.
        /// </summary>
        private void DownloadState(bool state)
        {
            goDownload.SetActive(state);
            goCalendar.SetActive(!state);
        }
    }
}
