/*
 * Defines the abstract contract a transport fulfils: start, stop and connection checks, connect,
 * disconnect and message callbacks, and outbound UI, tree, metadata and status sends. It also
 * declares the command type enumeration and a client connection interface.
 */
using System;
using System.Net;

namespace SignalStudio.Models
{
    public abstract class Transport : IDisposable
    {
        public abstract bool Start();
        public abstract bool Stop();
        public abstract bool IsConnected();
        public abstract object GetHost();

        public abstract void OnClientConnected(object sender, ConnectionEventArgs eventArgs);
        public abstract void OnClientDisconnected(object sender, ConnectionEventArgs eventArgs);
        public abstract void OnMessage(object sender, MessageReceivedEventArgs eventArgs);

        public abstract void SendUpdateUI(string internalPath, object model, int deep = 1);
        public abstract void SendUpdateTree(string internalPath, object model);
        public abstract void SendMetadata(string internalPath, string key, object value);
        public abstract void SendStatus(StatusModel status);

        protected abstract void Dispose(bool disposing);

        /// <summary>
        /// Identity mapping unless overridden; SGTransport applies ToBackendPath to incoming paths
        /// and ToFrontendPath to outgoing ones.
        /// </summary>
        public virtual string ToBackendPath(string frontendPath)
        {
            return frontendPath;
        }

        public virtual string ToFrontendPath(string backendPath)
        {
            return backendPath;
        }

        /// <summary>
        /// Runs the managed cleanup and then suppresses the finalizer, so Dispose(false) does not
        /// run later.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// SGTransport dispatches a subset of these on receipt and itself sends UpdateUI, UpdateTree,
    /// SendMetadata, SendStatus and Result.
    /// </summary>
    public enum CommandType
    {
        None,
        SetValue,
        GetValue,
        Edit,
        BindModel,
        UnbindModel,
        Invoke,
        Navigate,
        QueryData,
        QueryUI,
        QueryTree,
        UpdateData,
        UpdateUI,
        UpdateTree,
        SendMetadata,
        QueryMetadata,
        SendStatus,
        Result,
    }

    public interface ICommandConnection
    {
        void SendText(string text);
        void SendData(byte[] data);

        string Id { get; }
        IPEndPoint UserEndPoint { get; }
    }
}
