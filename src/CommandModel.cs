/*
 * Describes one command exchanged between endpoints. Its kind, target path, setting name, value,
 * arguments and other fields are stored as named settings so they can be serialized, and Data
 * holds the model object the command refers to. Paths are comma-separated segments that FindModel
 * walks from a start object, indexing into lists by number and otherwise reading properties by
 * name. TrySetValue, TryGetValue and TryInvoke each resolve the path, falling back to Path. They
 * then write Value into, read Value from, or call a method named by SettingName on the object
 * reached.
 */
using Newtonsoft.Json.Linq;
using SignalStudio;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

namespace SignalStudio.Models
{
    public class CommandModel : ModelBase
    {
        public EnumSetting<CommandType> CommandTypeSetting = new EnumSetting<CommandType>("CommandType");
        public BoolSetting IsResponseSetting = new BoolSetting("IsResponse");
        public StringSetting PathSetting = new StringSetting("Path").Init("");
        public StringSetting SettingNameSetting = new StringSetting("SettingName").Init("");
        public StringSetting ValueSetting = new StringSetting("Value").Init("");
        public StringSetting ArgumentsSetting = new StringSetting("Arguments").Init("");
        public StringSetting KeySetting = new StringSetting("Key").Init("");
        public StringSetting ResultSetting = new StringSetting("Result").Init("");
        public StringSetting TimeoutSetting = new StringSetting("Timeout").Init("");

        public CommandModel()
        {

        }

        public CommandType CommandType
        {
            get
            {
                return CommandTypeSetting.Value;
            }
            set
            {
                CommandTypeSetting.Value = value;
            }
        }

        public bool IsResponse
        {
            get
            {
                return IsResponseSetting.Value;
            }
            set
            {
                IsResponseSetting.Value = value;
            }
        }

        public string Path
        {
            get
            {
                return PathSetting.Value;
            }
            set
            {
                PathSetting.Value = value;
            }
        }
        public string SettingName
        {
            get
            {
                return SettingNameSetting.Value;
            }
            set
            {
                SettingNameSetting.Value = value;
            }
        }
        public string Value
        {
            get
            {
                return ValueSetting.Value;
            }
            set
            {
                ValueSetting.Value = value;
            }
        }
        public string Arguments
        {
            get
            {
                return ArgumentsSetting.Value;
            }
            set
            {
                ArgumentsSetting.Value = value;
            }
        }
        public string Key
        {
            get
            {
                return KeySetting.Value;
            }
            set
            {
                KeySetting.Value = value;
            }
        }        
        public string Result
        {
            get
            {
                return ResultSetting.Value;
            }
            set
            {
                ResultSetting.Value = value;
            }
        }
        public string Timeout
        {
            get
            {
                return TimeoutSetting.Value;
            }
            set
            {
                TimeoutSetting.Value = value;
            }
        }

        /// <summary>
        /// Data is the object found or built for this command. Json is set by
        /// CommandSerializer.ParseCommand to the whole parsed command.
        /// </summary>
        public object Data { get; set; }
        public JObject Json { get; set; }



        public static object FindModel(object start, string path)
        {
            // Segments are split on commas and trimmed, so "Panels, 2 ,Title" becomes Panels, 2,
            // Title.
            var span = path.Split(',').Select(x => x.Trim()).ToArray();            
            return FindModel(start, span);
        }

        public static object FindModel(object current, string[] span)
        {
            // Each step only replaces current with a non-null result, so a segment that yields
            // null is skipped and the walk continues from the previous object; the result is null
            // only when the start object is null. Example: "Items, 1, Name" reads Items, takes
            // element 1 of that list, then reads Name.
            for (int i = 0; i < span.Length; i++)
            {
                var list = current as IList;
                if (list != null)
                {
                    var index = -1;
                    // A numeric segment indexes only when current is a list and the number lies
                    // within 0..Count-1. An out-of-range number, such as 5 on a three-item list,
                    // falls through and is tried as a property name.
                    if (int.TryParse(span[i], out index))
                    {
                        if (index >= 0 && index < list.Count)
                        {
                            current = list[index];
                            continue;
                        }
                    }
                }

                if (current != null)
                {
                    var p = TypeCache.GetPropertyValue(current, span[i]);
                    if (p != null)
                    {
                        current = p;
                    }
                }
            }
            return current;
        }
        

        public bool TrySetValue(object start, string path = null)
        {
            // An empty argument uses the command's own Path. Since FindModel returns null only for
            // a null start, false here means start was null; otherwise SetPropertyText, writing
            // the Value text into SettingName, decides the outcome.
            if (string.IsNullOrEmpty(path))
            {
                path = Path;
            }
            var span = path.Split(',').Select(x => x.Trim()).ToArray();
            var data = FindModel(start, span);
            if (data == null)
            {
                return false;
            }
            return TypeCache.SetPropertyText(data, SettingName, Value);

        }

        public bool TryGetValue(object start, string path = null)
        {
            if (string.IsNullOrEmpty(path))
            {
                path = Path;
            }
            var span = path.Split(',').Select(x => x.Trim()).ToArray();
            var data = FindModel(start, span);
            if (data == null)
            {
                return false;
            }
            var sucess = false;
            var result = TypeCache.GetPropertyValue(data, SettingName);
            // A null property value counts as failure and leaves Value unchanged; otherwise Value
            // becomes the value's text form.
            if (result != null)
            {
                Value = result.ToString();
                sucess = true;
            }
            return sucess;

        }

        public bool TryInvoke(object start, string path = null)
        {
            if (string.IsNullOrEmpty(path))
            {
                path = Path;
            }
            var span = path.Split(',').Select(x => x.Trim()).ToArray();
            var data = FindModel(start, span);
            if (data == null)
            {
                return false;
            }
            // The method lookup uses the type that ModelActivator.GetOriginType returns for the
            // found object's runtime type.
            var item = TypeCache.GetItem(ModelActivator.GetOriginType(data.GetType()));
            var id = SettingName;
            // Arguments are passed as trimmed text. An empty Arguments string still yields one
            // empty argument, because splitting "" gives a single empty element.
            var args = Arguments.Split(',').Select(x => x.Trim()).ToArray();
            // When no method matches, this freshly constructed InvokerResult decides the return
            // value.
            var r = new InvokerResult();
            var m =item.GetMethodItem(id, args);
            if(m!=null)
            {
                r = m.TextInvoke(data, args);
            }          
            return r.Sucess;
        }


        public bool FindAssign(object start)
        {
            // Stores in Data the object reached from start along Path, the same lookup
            // FindHandleFrom does. It returns false, leaving Data untouched, only when nothing is
            // found.
            var data = FindModel(start, Path);
            if (data != null)
            {
                Data = data;
                return true;
            }
            return false;
        }


        public bool FindHandleFrom(object start)
        {
            var data = FindModel(start, Path);
            if (data != null)
            {
                Data = data;
                return true;
            }
            return false;
        }
    }
}
