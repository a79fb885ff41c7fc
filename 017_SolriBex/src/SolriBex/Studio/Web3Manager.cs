/*
 * Connects a crypto wallet through Reown AppKit and passes its events on to the rest of the app.
 * InitializeConnection waits for the AppKit instance and skips the rest if AppKit is already
 * initialized. Otherwise it attaches this class's handlers to AppKit's static events and then
 * initializes AppKit with the project settings. The handlers keep the connected wallet address in
 * walletAddress, and SignMessage and FetchBalance depend on it. Both refuse to run while no wallet
 * is connected.
 */
using System;
using System.Numerics;
using Cysharp.Threading.Tasks;
using Reown.AppKit.Unity;
using Reown.AppKit.Unity.Connector;
using Reown.AppKit.Unity.NetworkController;
using Nethereum.Util;
using Reown.Core.Common.Logging;
using Reown.Sign.Unity;
using UnityEngine;
using Nethereum.Web3;
using Reown.Sign.Models;

namespace SolriBex.Studio
{
    public class Web3Manager : MonoBehaviour
    {
        /// <summary>
        /// These inspector values build the AppKitConfig and metadata passed to
        /// AppKit.InitializeAsync.
        /// </summary>
        [SerializeField] private string projectID;
        [SerializeField] private string projectName;
        [SerializeField] private string projectDescription;
        [SerializeField] private string projectURL;
        [SerializeField] private string projectIconURL;
        
        /// <summary>
        /// Relays of AppKit events; the handlers in Initialize invoke them after updating
        /// walletAddress and logging. OnAccountChanged is never invoked in this class.
        /// </summary>
        public Action<AppKit.InitializeEventArgs> OnInitialized;
        public Action<AccountConnectedEventArgs> OnAccountConnected;
        public Action<AccountDisconnectedEventArgs> OnAccountDisconnected;
        public Action<AccountChangedEventArgs> OnAccountChanged;
        public Action<ChainChangedEventArgs> OnChainChanged;

        /// <summary>
        /// Set when an account connects and emptied when it disconnects; empty or null means no
        /// wallet.
        /// </summary>
        private string walletAddress;

        #region Initialization & Events

        /// <summary>
        /// Each call attaches a new set of lambdas to AppKit's static events, so calling it twice
        /// forwards every event twice.
        /// </summary>
        public void Initialize(bool activateLogger = false)
        {
            AppKit.Initialized += (sender, args) => { OnInitialized?.Invoke(args); };

            AppKit.AccountConnected += (sender, args) =>
            {
                var accountTask = args.GetAccount();
                // Reads the account from the task's Result synchronously inside the handler,
                // before the connected event is forwarded.
                walletAddress = accountTask.Result.Address;
                Debug.Log($"[Web3Manager] Wallet connected: {walletAddress}");
                
                OnAccountConnected?.Invoke(args); 
            };

            AppKit.AccountDisconnected += (sender, args) =>
            {
                walletAddress = string.Empty;
                Debug.Log("[Web3Manager] Wallet Disconnected");
                
                OnAccountDisconnected?.Invoke(args); 
            };

            AppKit.ChainChanged += (sender, args) =>
            {
                // PreviousChain is null on the first selection, so only the new chain name is
                // logged.
                if (args.PreviousChain == null)
                {
                    Debug.Log("[Web3Manager] Chain changed to " + args.NewChain.Name);
                }
                else
                {
                    Debug.Log("[Web3Manager] Chain changed from " + args.PreviousChain.Name +
                              " >> " + args.NewChain.Name);
                }
                
                OnChainChanged?.Invoke(args);
            };

            // The Reown logger is only replaced when asked; InitializeConnection calls this with
            // the default false.
            if (activateLogger) ReownLogger.Instance = new UnityLogger();

            Debug.Log("Web3Manager Initialized.");
        }

        #endregion

        #region AppKit Methods
        
        public async UniTask InitializeConnection()
        {
            // Polls each frame until AppKit's instance exists, usually once its scene object has
            // woken up.
            await UniTask.WaitUntil(() => AppKit.Instance != null);

            // Leaving early here keeps a repeat call from attaching the event handlers a second
            // time.
            if (AppKit.IsInitialized)
            {
                Debug.Log("[Web3Manager] AppKit already initialized.");
                return;
            }

            // Handlers attach first, so the Initialized and restored-session events raised during
            // initialization are forwarded.
            Initialize();

            await AppKit.InitializeAsync(new AppKitConfig(
                projectId: projectID,
                metadata: new Metadata(projectName, projectDescription, projectURL, projectIconURL)
            ));

            Debug.Log("[Web3Manager] AppKit initialized.");
        }
        
        public async UniTask<string> SignMessage(ChallengeResponse response)
        {
            // Returns null rather than throwing when no wallet is connected, so callers must check
            // the result.
            if (string.IsNullOrEmpty(walletAddress))
            {
                Debug.LogError("[Web3Manager] Wallet not connected. Please connect a wallet first.");
                return null;
            }
            
            // The challenge's Nonce is the exact text the wallet signs; the returned string is the
            // signature.
            var signature = await AppKit.Evm.SignMessageAsync(response.Nonce);
            
            Debug.Log("[Web3Manager] Message signed.");
            
            return signature;
        }

        /// <summary>
        /// UniTaskVoid makes this fire-and-forget; errors from the balance request are caught and
        /// logged, not passed to a caller.
        /// </summary>
        public async UniTaskVoid FetchBalance()
        {
            if (string.IsNullOrEmpty(walletAddress))
            {
                Debug.LogError("[Web3Manager] Wallet not connected. Please connect a wallet first.");
                return;
            }

            try
            {
                var balanceInWei = await AppKit.Evm.GetBalanceAsync(walletAddress);
                // The balance comes back in wei and is converted at 10^18 wei per ether, so
                // 1500000000000000000 wei logs as 1.5 ETH.
                Debug.Log($"[Web3Manager] Balance: {Web3.Convert.FromWei(balanceInWei, UnitConversion.EthUnit.Ether)} ETH");
            }
            catch (Exception e)
            {
                Debug.LogError($"[Web3Manager] Error fetching balance: {e.Message}");
            }
        }

        public void OpenConnectModal()
        {
            // All three Open methods hand off to AppKit's own modal; results arrive later through
            // the events above.
            AppKit.OpenModal(ViewType.Connect);
        }
        
        public void OpenNetworkList()
        {
            AppKit.OpenModal(ViewType.NetworkList);
        }
        
        public void OpenAccountList()
        {
            AppKit.OpenModal(ViewType.AccountList);
        }
        
        public async UniTask DisconnectWallet()
        {
            // Only disconnects when there is a live session; walletAddress is cleared by the
            // AccountDisconnected handler, not here.
            if (AppKit.IsInitialized && AppKit.IsAccountConnected)
            {
                await AppKit.DisconnectAsync();
            }
        }
        
        #endregion

        #region Debug Method
        [ContextMenu(nameof(TestWeb3Init))]
        private void TestWeb3Init()
        {
            // Forget runs the connection setup without awaiting it, since a context menu call
            // cannot be awaited.
            InitializeConnection().Forget();
        }
        
        [ContextMenu(nameof(TestOpenModal))]
        private void TestOpenModal()
        {
            OpenConnectModal();
        }
        
        [ContextMenu(nameof(TestOpenNetworkList))]
        private void TestOpenNetworkList()
        {
            OpenNetworkList();
        }
        
        [ContextMenu(nameof(TestOpenAccountList))]
        private void TestOpenAccountList()
        {
            OpenAccountList();
        }
        
        [ContextMenu(nameof(TestFetchBalance))]
        private void TestFetchBalance()
        {
            FetchBalance().Forget();
        }
        #endregion
    }
}
