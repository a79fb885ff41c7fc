// Stand-in for Reown AppKit (wallet sign-in service): plain; it initializes, but no wallet is ever connected, so there is no account and no account or chain event.
using System;
using System.Numerics;
using System.Threading.Tasks;
using Reown.AppKit.Unity.Connector;
using Reown.AppKit.Unity.Model;
using Reown.AppKit.Unity.NetworkController;
using Reown.Core.Common.Logging;
using Reown.Sign.Models;
using UnityEngine;

namespace Reown.Sign.Models
{
    /// <summary>What the app tells wallets about itself.</summary>
    public class Metadata
    {
        public Metadata(string name, string description, string url, string iconUrl)
        {
            Name = name;
            Description = description;
            Url = url;
            IconUrl = iconUrl;
        }

        public string Name { get; }
        public string Description { get; }
        public string Url { get; }
        public string IconUrl { get; }
    }
}

namespace Reown.Core.Common.Logging
{
    public interface ILogger
    {
        void Log(string message);
        void LogError(string message);
    }

    /// <summary>Where the service's own messages go; none are written while it is null.</summary>
    public static class ReownLogger
    {
        public static ILogger Instance { get; set; }

        internal static void Log(string message) => Instance?.Log("[Reown] " + message);
    }
}

namespace Reown.Sign.Unity
{
    /// <summary>Writes the service's messages to the engine's log.</summary>
    public class UnityLogger : Reown.Core.Common.Logging.ILogger
    {
        public void Log(string message) => Debug.Log(message);

        public void LogError(string message) => Debug.LogError(message);
    }
}

namespace Reown.AppKit.Unity.Model
{
    public class Account
    {
        public Account(string address) { Address = address; }

        public string Address { get; }
    }
}

namespace Reown.AppKit.Unity.Connector
{
    public class AccountConnectedEventArgs : EventArgs
    {
        private readonly Account account;

        public AccountConnectedEventArgs(Account account) { this.account = account; }

        public Task<Account> GetAccount() => Task.FromResult(account);
    }

    public class AccountDisconnectedEventArgs : EventArgs
    {
    }

    public class AccountChangedEventArgs : EventArgs
    {
    }
}

namespace Reown.AppKit.Unity.NetworkController
{
    public class Chain
    {
        public Chain(string name) { Name = name; }

        public string Name { get; }
    }

    public class ChainChangedEventArgs : EventArgs
    {
        public ChainChangedEventArgs(Chain previousChain, Chain newChain)
        {
            PreviousChain = previousChain;
            NewChain = newChain;
        }

        public Chain PreviousChain { get; }
        public Chain NewChain { get; }
    }
}

namespace Reown.AppKit.Unity
{
    public enum ViewType
    {
        Connect,
        NetworkList,
        AccountList
    }

    public class AppKitConfig
    {
        public AppKitConfig(string projectId, Metadata metadata)
        {
            this.projectId = projectId;
            this.metadata = metadata;
        }

        public readonly string projectId;
        public readonly Metadata metadata;
    }

    /// <summary>Calls to the connected wallet's chain; with no wallet connected, each fails.</summary>
    public class EvmService
    {
        public Task<string> SignMessageAsync(string message)
            => Task.FromException<string>(new InvalidOperationException("No wallet account is connected."));

        public Task<BigInteger> GetBalanceAsync(string address)
            => Task.FromException<BigInteger>(new InvalidOperationException("No wallet account is connected."));
    }

    /// <summary>The service's scene object: Instance is the AppKit in the scene, once it has woken.</summary>
    public class AppKit : MonoBehaviour
    {
        public class InitializeEventArgs : EventArgs
        {
        }

        private bool initialized;

        public static AppKit Instance { get; private set; }

        internal static AppKitConfig Config { get; private set; }

        public static bool IsInitialized => Instance != null && Instance.initialized;

        public static bool IsAccountConnected => false;

        public static EvmService Evm { get; } = new EvmService();

        public static event EventHandler<InitializeEventArgs> Initialized;
        public static event EventHandler<AccountConnectedEventArgs> AccountConnected;
        public static event EventHandler<AccountDisconnectedEventArgs> AccountDisconnected;
        public static event EventHandler<ChainChangedEventArgs> ChainChanged;

        private void Awake()
        {
            if (Instance == null) Instance = this;
        }

        private void OnDestroy()
        {
            if (Instance == this) Instance = null;
        }

        /// <summary>Takes the config and raises Initialized; needs the AppKit object in the scene.</summary>
        public static Task InitializeAsync(AppKitConfig config)
        {
            if (config == null) return Task.FromException(new ArgumentNullException(nameof(config)));
            if (Instance == null) return Task.FromException(new InvalidOperationException("No AppKit object in the scene."));
            if (Instance.initialized) return Task.FromException(new InvalidOperationException("AppKit is already initialized."));
            Config = config;
            Instance.initialized = true;
            ReownLogger.Log($"initialized for project '{config.projectId}' ({config.metadata?.Name})");
            Initialized?.Invoke(Instance, new InitializeEventArgs());
            return Task.CompletedTask;
        }

        /// <summary>No wallet modal can be shown here: the request is logged and nothing connects.</summary>
        public static void OpenModal(ViewType viewType = ViewType.Connect)
        {
            ReownLogger.Log($"modal '{viewType}' requested; no wallet can connect on this host");
        }

        public static Task DisconnectAsync() => Task.CompletedTask;
    }
}
