/*
 * When BtnPressed is called, opens the URL set in the inspector through Application.OpenURL.
 */
using UnityEngine;

namespace VelreLin.Runtime.Utility.UI
{
    public class UIBtnOpenUrl : MonoBehaviour
    {
        [SerializeField]
        private string url;
        public void BtnPressed() {
            Application.OpenURL(url);
        }
    }
}
