/*
 * Switches between a login panel and a logged-in panel that shows the user's name and rank. It
 * forwards button presses to OnOpenLogin and OnLogout, which are invoked without null checks and
 * so must be assigned before the buttons are used.
 */
using System;
using SolriBex.DataManagement.Data;
using SolriBex.DataManagement.Enum;
using SolriBex.Viewer;
using VelreLin.Tool.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SolriBex.Viewer
{
    public class UIUserInfo : MonoBehaviour
    {
        public Action OnOpenLogin;
        public Action OnLogout;

        [Header("=== UI ===")]
        [SerializeField] private GameObject goLogged;
        [SerializeField] private GameObject goLogin;
        [SerializeField] private TextMeshProUGUI txtUserName;
        [SerializeField] private TextMeshProUGUI txtRanking;
        [SerializeField] private UISettingButtonSub uiBtnLogin;
        [SerializeField] private UISettingButtonSub uiBtnLogout;

        public void Init()
        {
            uiBtnLogin.Enabled(true);
            uiBtnLogin.OnPressed = InternalOnLogin;
            uiBtnLogout.Enabled(true);
            uiBtnLogout.OnPressed = InternalOnLogout;

            // Starts in the logged-out view until SetUser reports a rank other than Guest.
            IsLogged(false);
        }

        public void SetUser(string userName, UserAccess rank)
        {
            txtUserName.text = userName + "(" + rank.ToString() + ")";
            txtRanking.text = rank.ToString();

            // Any rank other than Guest counts as logged in; the name label carries the rank in
            // parentheses, e.g. user(Guest).
            IsLogged(rank != UserAccess.Guest);
        }

        public void IsLogged(bool state)
        {
            goLogged.SetActive(state);
            goLogin.SetActive(!state);
        }

        public void InternalOnLogin()
        {
            OnOpenLogin.Invoke();
        }

        public void InternalOnLogout()
        {
            // Resets the view locally before OnLogout runs; the rank label keeps the previous
            // rank's text.
            txtUserName.text = "GUEST";
            IsLogged(false);
            OnLogout.Invoke();
        }
    }
}
