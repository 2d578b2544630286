/*
 * Bridges a host object graph to connected clients over a CommandServer, turning JSON commands
 * into property reads, property writes, method calls and binding counts on models found under the
 * host. The constructor creates the server, serializer and navigation model and hooks the server's
 * connect, disconnect and message events. Start records process details in an OutputModel, starts
 * the server and, on success, calls OutputModel.Write. Dispose unhooks the events and deletes the
 * JSON file named by the OutputModel. Incoming messages are parsed under a lock on the serializer
 * and dispatched by command type to overridable handlers, which locate models with
 * CommandModel.FindModel using the host and the path from ToBackendPath. Outgoing updates are
 * serialized and sent under a lock on this instance, with paths mapped back through
 * ToFrontendPath.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace SignalStudio.Models
{
    public class SGTransport : Transport
    {
        public CommandServer Server { get; set; }

        public CommandSerializer Serializer { get; set; }

        public NavigationModel NavigationModel { get; set; }

        public OutputModel OutputModel { get; set; }

        /// <summary>
        /// Counts binds per backend path, and a path stays present only while its count is above
        /// zero. For example, two BindModel commands and then one UnbindModel command leave the
        /// count at 1.
        /// </summary>
        public Dictionary<string, int> BindingDict { get; private set; }

        /// <summary>
        /// Set true only after Server.Start succeeds, and copied onto each new connection's event
        /// args in OnClientConnected.
        /// </summary>
        private bool portTested { get; set; }

        /// <summary>
        /// Root object that every handler passes to CommandModel.FindModel through GetHost.
        /// </summary>
        private object m_host { get; }

        /// <summary>
        /// The server is only constructed here and listens on nothing until Start is called; the
        /// port defaults to 27631.
        /// </summary>
        public SGTransport(object host, int port = 27631)
        {
            m_host = host;

            Server = new CommandServer(port);
            Serializer = new CommandSerializer();
            NavigationModel = new NavigationModel();
            BindingDict = new Dictionary<string, int>();

            Server.ClientConnected += OnClientConnected;
            Server.ClientDisconnected += OnClientDisconnected;
            Server.MessageReceived += OnMessage;
        }

        /// <summary>
        /// Its entries are disposed and the list cleared only when Dispose runs with disposing
        /// true.
        /// </summary>
        private List<IDisposable> subList = new List<IDisposable>();

        #region IDisposable Support

        private bool disposedValue = false;

        /// <summary>
        /// The disposedValue flag turns repeated calls into no-ops. The entries in subList are
        /// disposed only on explicit disposal, while unhooking the events and deleting the output
        /// JSON file also run from the finalizer path.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    foreach (var s in subList)
                    {
                        s.Dispose();
                    }
                    subList.Clear();
                }

                Server.ClientConnected -= OnClientConnected;
                Server.ClientDisconnected -= OnClientDisconnected;
                Server.MessageReceived -= OnMessage;

                if (OutputModel != null && !string.IsNullOrEmpty(OutputModel.JsonFileName)
                                        && File.Exists(OutputModel.JsonFileName))
                {
                    File.Delete(OutputModel.JsonFileName);
                }

                disposedValue = true;
            }
        }

        /// <summary>
        /// Runs only if the public Dispose was never called, since that call suppresses
        /// finalization.
        /// </summary>
        ~SGTransport() {
           Dispose(false);
        }

        #endregion

        #region Api

        /// <summary>
        /// Builds a fresh OutputModel on every call. When no parent is found for the current
        /// process, the first process named explorer is recorded as the parent instead.
        /// </summary>
        public override bool Start()
        {
            OutputModel = new OutputModel();
            OutputModel.LibraryName = this.GetType().Assembly.GetName().Name;

            var process = Process.GetCurrentProcess();
            var parentProcess = process.Parent();
            if (parentProcess == null)
            {
                parentProcess = Process.GetProcessesByName("explorer").FirstOrDefault();
            }

            int parentProcessId = parentProcess.Id;
            // GetFileNameWithoutExtension drops both the directory and the extension, so
            // C:\apps\tool.exe yields tool, and the outer GetFileName leaves that unchanged.
            string parentProcessName = Path.GetFileName(Path.GetFileNameWithoutExtension(parentProcess.MainModule.FileName));
            int processId = process.Id;
            string fileName = process.MainModule.FileName;
            string processName = Path.GetFileName(Path.GetFileNameWithoutExtension(fileName));

            OutputModel.ParentProcessId = parentProcessId;
            OutputModel.ParentProcessName = parentProcessName;
            OutputModel.ProcessId = processId;
            OutputModel.FileName = fileName;
            OutputModel.ProcessName = processName;

            //kill the parents of other instances
            foreach (var x in Process.GetProcesses()
                               .Where(x => x.Id != process.Id
                                           && x.ProcessName == process.ProcessName
                                           && x.MainModule.FileName == process.MainModule.FileName))
            {
                // For each other process with the same name and main module path, its parent is
                // killed unless it has already exited or is named explorer.
                var p = x.Parent();
                if (p != null && !p.HasExited && p.ProcessName != "explorer")
                {
                    p.Kill();
                }
            }

            //Bind port
            var success = Server.Start(true);
            // Port, start time and the output file are published only when the server started; on
            // failure Start returns false and portTested stays false.
            if (success)
            {
                portTested = true;
                OutputModel.ServerPort = Server.Port;
                OutputModel.Time = DateTime.Now.ToString();
                OutputModel.Write("");
            }

            return success;
        }

        public override bool Stop()
        {
            // Success means the server reports it is no longer running after Stop.
            Server.Stop();
            return !Server.IsRunning();
        }

        public override bool IsConnected()
        {
            // Connected means at least one client connection is open.
            return Server.ConnectionCount() > 0;
        }

        public override object GetHost()
        {
            return m_host;
        }

        #endregion

        #region IConnection

        public override void OnClientConnected(object sender, ConnectionEventArgs eventArgs)
        {
            eventArgs.PortTested = portTested;
        }

        public override void OnClientDisconnected(object sender, ConnectionEventArgs eventArgs)
        {
            // Each disconnect clears every panel recorded by OnNavigate, without checking how many
            // connections remain.
            NavigationModel.Panels.Clear();
        }

        public override void OnMessage(object sender, MessageReceivedEventArgs eventArgs)
        {
            var json = eventArgs.Text;

            // Text shorter than two characters, or not beginning with '{', is dropped with no
            // reply, so only JSON-object text reaches the serializer.
            if (json.Length < 2 || json[0] != '{')
            {
                return;
            }

            // Parsing and handler execution are serialized across messages by this lock. The Send
            // methods lock the instance instead, so a handler that calls SendUpdateUI holds both
            // locks.
            lock (Serializer)
            {
                CommandModel rx = new CommandModel();
                Serializer.ParseCommand(json, rx, null);
                // The client path is mapped once here into the backend form that every handler
                // receives.
                string internalPath = ToBackendPath(rx.Path);

                switch (rx.CommandType)
                {
                    case CommandType.BindModel:
                        OnBindModel(rx, internalPath);
                        break;
                    case CommandType.UnbindModel:
                        OnUnbindModel(rx, internalPath);
                        break;
                    case CommandType.SetValue:
                        OnSetValue(rx, internalPath);
                        break;
                    case CommandType.GetValue:
                        OnGetValue(rx, internalPath);
                        break;
                    case CommandType.Edit:
                        OnEdit(rx, internalPath);
                        break;
                    // Invoke is routed to OnEdit, so both command types call a method by name.
                    case CommandType.Invoke:
                        OnEdit(rx, internalPath);
                        break;
                    case CommandType.Navigate:
                        OnNavigate(rx, internalPath);
                        break;
                    case CommandType.QueryUI:
                        OnQueryUI(rx, internalPath);
                        break;
                    case CommandType.QueryMetadata:
                        OnQueryMetadata(rx, internalPath);
                        break;
                    case CommandType.SendMetadata:
                        OnMetadataReceived(rx, internalPath);
                        break;
                    case CommandType.SendStatus:
                        OnStatusReceived(rx, internalPath);
                        break;
                    // Unlisted types, such as Result and the query and update kinds, are ignored.
                    default:
                        break;
                }
            }
        }

        protected virtual void OnQueryUI(CommandModel rx, string internalPath)
        {
        }

        /// <summary>
        /// Acts only when Data was deserialized as a NavigationModel; each panel's key, value and
        /// path are passed to NavigationModel.Update.
        /// </summary>
        protected virtual void OnNavigate(CommandModel rx, string internalPath)
        {
            CommandModel.FindModel(GetHost(), internalPath);

            if (!(rx.Data is NavigationModel navigationModel))
            {
                return;
            }

            foreach (var panel in navigationModel.Panels)
            {
                NavigationModel.Update(panel.Key, panel.Value, panel.Path);
            }
        }

        /// <summary>
        /// Resolves the model's type metadata through ModelActivator.GetOriginType and TypeCache,
        /// then invokes the named method with text arguments. A Result reply, reusing the request
        /// object, is sent only when the invocation succeeds, so a missing model, an empty name or
        /// a failed call produces no reply.
        /// </summary>
        protected virtual void OnEdit(CommandModel rx, string internalPath)
        {
            var model = CommandModel.FindModel(GetHost(), internalPath);
            if (model == null)
            {
                return;
            }
            var typeItem = TypeCache.GetItem(ModelActivator.GetOriginType(model.GetType()));
            var name = rx.SettingName;

            if (string.IsNullOrEmpty(name))
            {
                return;
            }

            //the method is not find and try method name to upper camel case
            if (!typeItem.MethodDict.ContainsKey(name))
            {
                // For example, reset becomes Reset, and the capitalized name is used even if it is
                // also absent from MethodDict.
                name = UpperCamelCase(name);
            }

            // Arguments default to the comma-split Arguments string, but an ArgumentsModel in Data
            // takes precedence and supplies each argument's Text.
            var args = rx.Arguments.SplitByComma();
            if (rx.Data is ArgumentsModel argsModel)
            {
                args = argsModel.Arguments.Select(x => x.Text).ToArray();
            }

            var result = typeItem.TextInvoke(model, name, args);
            if (result.Sucess)
            {
                rx.IsResponse = true;
                rx.Result = result.ReturnText;
                rx.CommandType = CommandType.Result;
                Server.SendMessage(Serializer.Serialize(rx), true);
            }
        }

        /// <summary>
        /// Upper-cases only the first character, so startScan becomes StartScan; null or empty
        /// input returns an empty string.
        /// </summary>
        public string UpperCamelCase(string s)
        {
            if (!string.IsNullOrEmpty(s))
            {
                return char.ToUpper(s[0]) + s.Substring(1);
            }

            return string.Empty;
        }

        /// <summary>
        /// A null property value produces no reply; otherwise the value's ToString text is returned
        /// in a Result command built on the request object.
        /// </summary>
        protected virtual void OnGetValue(CommandModel rx, string internalPath)
        {
            var value = TypeCache.GetPropertyValue(CommandModel.FindModel(GetHost(), internalPath), rx.SettingName);
            if (value != null)
            {
                rx.IsResponse = true;
                rx.Result = value.ToString();
                rx.CommandType = CommandType.Result;
                Server.SendMessage(Serializer.Serialize(rx), true);
            }
        }

        protected virtual void OnSetValue(CommandModel rx, string internalPath)
        {
            // The value arrives as text, and converting it to the property's type is left to
            // TypeCache.SetPropertyText.
            TypeCache.SetPropertyText(CommandModel.FindModel(GetHost(), internalPath), rx.SettingName, rx.Value);
        }

        /// <summary>
        /// Decrements the path's count and removes the entry once it reaches zero. Unbinding a path
        /// that is not present does nothing, so counts never go below zero.
        /// </summary>
        protected virtual void OnUnbindModel(CommandModel rx, string internalPath)
        {
            if (BindingDict.TryGetValue(internalPath, out var bindCount))
            {
                bindCount--;
                if (bindCount <= 0)
                {
                    BindingDict.Remove(internalPath);
                }
                else
                {
                    BindingDict[internalPath] = bindCount;
                }
            }

            return;
        }

        protected virtual void OnBindModel(CommandModel rx, string internalPath)
        {
            // The first bind stores 1, and each later bind adds one.
            BindingDict[internalPath] = BindingDict.TryGetValue(internalPath, out var bindCount) ? bindCount + 1 : 1;

            var model = CommandModel.FindModel(GetHost(), internalPath);

            if (model != null)
            {
                // Sends an initial snapshot with deepLevel 1, which covers the model and its
                // direct non-leaf children.
                SendUpdateUI(internalPath, model, 1);
            }
        }

        protected virtual void OnQueryMetadata(CommandModel rx, string internalPath)
        {

        }

        protected virtual void OnMetadataReceived(CommandModel rx, string internalPath)
        {

        }

        protected virtual void OnStatusReceived(CommandModel rx, string internalPath)
        {

        }
        #endregion

        #region Send
        /// <summary>
        /// Sends the model, then recurses into child properties while deepLevel is still zero or
        /// more after decrementing. With the default of 1, the root is sent and deepLevel drops to
        /// 0, so each non-leaf, non-indexer child is sent; inside those calls deepLevel drops to -1
        /// and recursion stops. Null children and IList values are skipped, and child paths append
        /// a comma and the property name, so Root becomes Root,Gain.
        /// </summary>
        public override void SendUpdateUI(string internalPath, object model, int deepLevel = 1)
        {
            CommandModel cmdModel = new CommandModel();
            cmdModel.CommandType = CommandType.UpdateUI;
            cmdModel.Path = ToFrontendPath(internalPath);
            cmdModel.Data = model;
            // Serialization and sending happen under the instance lock that every Send method
            // shares, so messages go out one at a time.
            lock (this)
            {
                var json = Serializer.Serialize(cmdModel);
                Server.SendMessage(json, true);
            }

            deepLevel--;
            if (deepLevel >= 0)
            {
                foreach(var p in TypeCache.GetItem(ModelActivator.GetOriginType(model.GetType())).PropertyItems)
                {
                    if (p.IsLeaf == false && p.IsIndexer == false)
                    {
                        var subModel = p.GetValue(model);
                        if (subModel != null && !(subModel is IList))
                        {
                            var subInternalPath = internalPath + "," + p.Property.Name;
                            SendUpdateUI(subInternalPath, subModel, deepLevel);
                        }
                    }
                }
            }
        }

        public override void SendUpdateTree(string internalPath, object model)
        {
            CommandModel cmdModel = new CommandModel();
            cmdModel.CommandType = CommandType.UpdateTree;
            cmdModel.Path = ToFrontendPath(internalPath);
            cmdModel.Data = model;
            lock (this)
            {
                Server.SendMessage(Serializer.Serialize(cmdModel), true);
            }
        }

        public override void SendMetadata(string internalPath, string key, object value)
        {
            CommandModel cmdModel = new CommandModel();
            cmdModel.CommandType = CommandType.SendMetadata;
            cmdModel.Key = key;

            // A string travels as plain text in Value, and any other object goes in Data for the
            // serializer.
            if (value is string text)
            {
                cmdModel.Value = text;
            }
            else
            {
                cmdModel.Data = value;
            }

            lock(this)
            {
                Server.SendMessage(Serializer.Serialize(cmdModel), true);
            }
        }

        public override void SendStatus(StatusModel status)
        {
            CommandModel cmdModel = new CommandModel();
            cmdModel.CommandType = CommandType.SendStatus;
            // The status is carried in Data, and no path is set.
            cmdModel.Data = status;

            lock (this)
            {
                Server.SendMessage(Serializer.Serialize(cmdModel), true);
            }
        }
        #endregion
    }
}
