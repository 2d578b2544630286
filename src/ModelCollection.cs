using System.Collections.Generic;

namespace SignalStudio
{
    /// <summary>
    /// A list of models. It is an IList, so a path walks it by index.
    /// </summary>
    public class ModelCollection<T> : List<T> where T : ModelBase
    {
    }
}
