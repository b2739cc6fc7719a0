using System;

namespace NetExpressUpdaterUtil.Comm.Data
{
    /// <summary>
    /// BinaryFormatter needs every object in the graph to be serializable, and UpdateInfo holds
    /// these.
    /// </summary>
    [Serializable]
    public class PackageInfo
    {
        public String Name { get; set; }
    }
}
