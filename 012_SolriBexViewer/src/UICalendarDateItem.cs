/*
 * Calendar header row that shows one date as day/month/year, using the invariant culture so the
 * format does not depend on the system locale.
 */
using UnityEngine;
using System;
using SolriBex.DataManagement.Data;
using VelreLin.Tool.UI;
using System.Globalization;

namespace SolriBex.Viewer
{
    public class UICalendarDateItem : MonoBehaviour
    {
        public Action<PreOrderData> OnNftIdPressed;

        [Header("==== Global Info ====")]
        [SerializeField]
        private UISettingItemLabelSub txtDate;


        public void Init(DateTime date)
        {
            txtDate.SetValue(date.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture));
        }
    }
}
