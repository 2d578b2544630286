/*
 * Keeps a list of panel entries matched by key, plus a Target entry that mirrors the latest
 * change. Update finds or adds the entry for a key. If the entry is new or its value or path
 * differ, Update copies key, value and path into both it and Target and returns whether anything
 * changed.
 */
using System.Linq;

namespace SignalStudio.Models
{
    public class NavigationModel : ModelBase
    {
        public PanelModel Target
        {
            get { return TargetSetting.Value; }
            set { TargetSetting.Value = value; }
        }
        public ModelCollection<PanelModel> Panels
        {
            get { return PanelsSetting.Value; }
            set { PanelsSetting.Value = value; }
        }
        /// <summary>
        /// Target starts as its own PanelModel outside Panels, so it holds copied strings, not a
        /// reference to a list entry.
        /// </summary>
        public Setting<PanelModel> TargetSetting = new Setting<PanelModel>("Target").Init(new PanelModel());
        public Setting<ModelCollection<PanelModel>> PanelsSetting = new Setting<ModelCollection<PanelModel>>("Panels").Init(new ModelCollection<PanelModel>());

        public bool Update(string key, string value, string path)
        {
            bool ret = false;

            using (BeginEdit(System.Reflection.MethodBase.GetCurrentMethod(), key, value, path))
            {
                var found = Find(key);
                if (found == null)
                {
                    found = new PanelModel();
                    Panels.Add(found);
                    ret = true;
                }
                else if (found.Value != value || found.Path != path)
                {
                    ret = true;
                }

                if (ret)
                {
                    // Example: Update("CurrentGrid", "CarrierGrid", p) on an unknown key adds an
                    // entry and returns true; repeating the same call returns false and writes
                    // nothing.
                    Target.Key = found.Key = key;
                    Target.Value = found.Value = value;
                    Target.Path = found.Path = path;
                }
            }

            return ret;
        }

        private PanelModel Find(string key)
        {
            // The first entry with an ordinally equal key wins.
            return Panels.FirstOrDefault(x => x.Key == key);
        }
    }
}
