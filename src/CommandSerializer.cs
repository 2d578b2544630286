/*
 * Turns CommandModel objects into JSON and back, and fills in the model each command carries.
 * Outgoing, it writes the command's own leaf settings plus a "$type" name, then hands Data to
 * DisplayDataSerializer for UpdateUI or to the inner JsonSerializer otherwise, in tree mode only
 * for UpdateTree. Incoming, ParseCommand loads the command fields, decides whether the data is
 * handled and locates the target for data updates, and MakeData merges the Data token into that
 * object or replaces it. The inner JsonSerializer's TreeMode is shared state, so each path sets it
 * before use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using SignalStudio;


namespace SignalStudio.Models
{
    public class CommandSerializer:JsonSerializer
    {
        public DisplayDataSerializer DisplayDataSerializer { get; set; }
        public JsonSerializer JsonSerializer { get; set; }

        /// <summary>
        /// The inner JsonSerializer gets the navigation, panel, arguments and text model types,
        /// with the collection types registered without a name.
        /// </summary>
        public CommandSerializer()
        {
            DisplayDataSerializer = new DisplayDataSerializer();
            JsonSerializer = new JsonSerializer();
            JsonSerializer.Activator.RegisterType(typeof(NavigationModel), "NavigationModel");
            JsonSerializer.Activator.RegisterType(typeof(PanelModel), "PanelModel");
            JsonSerializer.Activator.RegisterType(typeof(ModelCollection<PanelModel>), null);

            JsonSerializer.Activator.RegisterType(typeof(ArgumentsModel), "ArgumentsModel");
            JsonSerializer.Activator.RegisterType(typeof(ModelCollection<TextModel>), null);
            JsonSerializer.Activator.RegisterType(typeof(TextModel), "TextModel");
        }


        /// <summary>
        /// Registers the type on all three activators, this serializer's own and both inner ones,
        /// so whichever serializer meets it can name and create it.
        /// </summary>
        public void AddModel(Type t)
        {
            Activator.RegisterType(t, null);
            DisplayDataSerializer.Activator.RegisterType(t, null);
            JsonSerializer.Activator.RegisterType(t, null);
        }
        public void AddModel<T>() where T :ModelBase
        {
            AddModel(typeof(T));
            // List types get no ModelCollection of themselves; any other T also registers
            // ModelCollection<T> so collections of it can be rebuilt.
            if (!typeof(IList).IsAssignableFrom(typeof(T)))
            {
                AddModel(typeof(ModelCollection<T>));
            }
        }

        protected override JObject DoSerializeModel(object model)
        {
            var commandJson = new JObject();
            var commandModel = model as CommandModel;
            // Anything that isn't a CommandModel serializes to an empty object with no $type.
            if (commandModel == null) return commandJson;

            //允许外部程序设置类型,方便子类生成
            commandJson["$type"] = Activator.BindToName(model);

            var settings = commandModel.GetSettings();
            for (int i = 0; i < settings.Count; i++)
            {
                var setting = settings[i];

                // Only serializable leaf settings are written, and in tree mode only those marked
                // BuildTree; each value goes into commandJson through GetValueVisitor.
                if (setting.Serializable && setting.IsLeaf)
                {
                    if (!TreeMode || setting.BuildTree)
                    {
                        var visitor = new GetValueVisitor(commandJson);
                        setting.Visit(visitor);
                    }
                }
            }

            var dataName = "Data";
            var dataObject = commandModel.Data;
            if (commandModel.CommandType == CommandType.UpdateUI)
            {
                if (dataObject != null)
                {
                    commandJson[dataName] = DisplayDataSerializer.SerializeObject(dataObject);
                }
            }
            else if (commandModel.CommandType == CommandType.UpdateTree)
            {
                if (dataObject != null)
                {
                    // Tree mode is on only for this call and reset right afterwards.
                    JsonSerializer.TreeMode = true;
                    commandJson[dataName] = JsonSerializer.SerializeObject(dataObject);
                    JsonSerializer.TreeMode = false;
                }
            }
            else if (commandModel.CommandType == CommandType.Edit || commandModel.CommandType == CommandType.Invoke)
            {
                if (dataObject != null)
                {
                    JsonSerializer.TreeMode = false;
                    commandJson[dataName] = JsonSerializer.SerializeObject(dataObject);
                }
            }
            else
            {
                if (dataObject != null)
                {
                    JsonSerializer.TreeMode = false;
                    commandJson[dataName] = JsonSerializer.SerializeObject(dataObject);
                }
            }
            return commandJson;
        }

        public override void DoDeserializeModel(object model, JToken json)
        {
            var data = model as ModelBase;
            if (data == null) return;

            // Only keys matching a setting name are applied. Settings missing from the JSON keep
            // their current values, so a reused CommandModel carries over fields the new text
            // omits.
            var settings = data.GetSettings();
            for (int i = 0; i < settings.Count; i++)
            {
                var setting = settings[i];
                var token = json[setting.Name];
                if (token != null)
                {
                    UpdateSetting(token, setting);
                }
            }
        }

        protected override void UpdateSetting(JToken token, Setting setting)
        {
            // Non-leaf settings are ignored; leaf settings take the token's value through
            // SetValueVisitor.
            if (setting.IsLeaf)
            {
                var visitor = new SetValueVisitor(token);
                setting.Visit(visitor);
            }
        }

        public object ParseCommand(string text, CommandModel commandModel, object root)
        {
            // JObject.Parse throws on malformed text or on JSON that isn't an object, before the
            // command model is touched.
            var json = JObject.Parse(text);
            DoDeserializeModel(commandModel, json);            

            // UpdateData, UpdateUI and UpdateTree need a root to search for their target;
            // Navigate, Edit and Invoke are always handled; every other type returns null. A data
            // command with a null root also returns null.
            var handleData = commandModel.CommandType == CommandType.UpdateData || commandModel.CommandType == CommandType.UpdateUI || commandModel.CommandType == CommandType.UpdateTree;
            var handleNavigation = commandModel.CommandType == CommandType.Navigate;
            var handleEdit = commandModel.CommandType == CommandType.Edit || commandModel.CommandType == CommandType.Invoke;
            var handle = false;
            if (root != null && handleData)
            {
                object begin = root;
                var app = root as ApplicationManager;
                if (app != null)
                {
                    // Under an ApplicationManager, the first path segment (up to the first comma,
                    // untrimmed) names the application. "Main, Panels, 0" gives "Main", while
                    // "Main , Panels" gives "Main " and matches nothing. With no match, begin is
                    // null and FindHandleFrom fails. Otherwise the whole path is walked from that
                    // application.
                    var path = commandModel.Path;
                    var appPathIndex = path.IndexOf(",");
                    var appName = appPathIndex < 0 ? path : path.Substring(0, appPathIndex);
                    begin = app.Applications.FirstOrDefault(x => x.Name == appName);
                }

                handle = commandModel.FindHandleFrom(begin);
            }
            else if (handleNavigation || handleEdit)
            {
                handle = true;
            }
            // Json is stored even when the command isn't handled.
            commandModel.Json = json;

            if (handle)
            {
                return MakeData(commandModel, json);
            }

            return null;
        }

        public object MakeData(CommandModel commandModel, JObject json)
        {
            if (commandModel == null) return null;

            var dataName = "Data";
            var dataToken = json[dataName];
            // A command without a Data key yields null and leaves Data as it was.
            if (dataToken == null) return null;

            object handleData = null;
            var existData = commandModel.Data;
            // For these four types the token is first merged into the existing Data, or a new
            // object replaces Data when the merge reports a mismatch. UpdateUI and UpdateTree skip
            // this, so they act only on Data already found by ParseCommand and return null when
            // there is none.
            if (commandModel.CommandType == CommandType.UpdateData  || commandModel.CommandType == CommandType.Navigate || commandModel.CommandType == CommandType.Edit || commandModel.CommandType == CommandType.Invoke)
            {
                JsonSerializer.TreeMode = false;                
                var sameData = JsonSerializer.DeserializeToExistObject(dataToken, existData);
                if (!sameData)
                {
                    commandModel.Data = JsonSerializer.DeserializeObject(dataToken);
                }
            }
            var model = commandModel.Data as ModelBase;
            if (commandModel.Data != null)
            {
                // A ModelBase with an Interceptor gets the second pass inside its BeginRecall
                // scope, which ends when the using block disposes it.
                if (model != null && model.Interceptor != null)
                {
                    using (model.BeginRecall())
                    {
                        handleData = DoMakeData(commandModel, dataToken);
                    }
                }
                else
                {
                    handleData = DoMakeData(commandModel, dataToken);
                }
            }                       
            return handleData;
        }

        /// <summary>
        /// Applies the token again according to the command type and returns the object that
        /// received it. That is the existing Data when the merge reports the same object, otherwise
        /// a newly deserialized object that also replaces commandModel.Data. Edit and Invoke always
        /// replace Data with a fresh deserialization.
        /// </summary>
        private object DoMakeData(CommandModel commandModel, JToken subObject)
        {
            object existData = commandModel.Data;
            object handleData = null;
           
            if (commandModel.CommandType == CommandType.UpdateData || commandModel.CommandType == CommandType.Navigate)
            {
                JsonSerializer.TreeMode = false;
                var sameData = JsonSerializer.DeserializeToExistObject(subObject, existData);
                if (sameData)
                {
                    handleData = existData;
                }
                else
                {
                    handleData = JsonSerializer.DeserializeObject(subObject);
                    commandModel.Data = handleData;
                }
            }
            else if (commandModel.CommandType == CommandType.UpdateUI)
            {    
                var sameData = DisplayDataSerializer.DeserializeToExistObject(subObject, existData);
                if (sameData)
                {
                    handleData = existData;
                }
                else
                {
                    handleData = DisplayDataSerializer.DeserializeObject(subObject);
                    commandModel.Data = handleData;
                }
            }
            else if (commandModel.CommandType == CommandType.UpdateTree)
            {
                // Tree mode wraps this merge and is turned off again before returning.
                JsonSerializer.TreeMode = true;
                var sameData = JsonSerializer.DeserializeToExistObject(subObject, existData);
                if (sameData)
                {
                    handleData = existData;
                }
                else
                {
                    handleData = JsonSerializer.DeserializeObject(subObject);
                    commandModel.Data = handleData;
                }
                JsonSerializer.TreeMode = false;
                
            }
            else if (commandModel.CommandType == CommandType.Edit || commandModel.CommandType == CommandType.Invoke)
            {
                JsonSerializer.TreeMode = false;
                handleData = JsonSerializer.DeserializeObject(subObject);
                commandModel.Data = handleData;
            }

            return handleData;
        }
    }
}
