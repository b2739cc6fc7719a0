using System;
using System.Collections.Generic;

namespace NetExpressUpdaterUtil.Comm.Data
{
    [Serializable]
    public class UpdateInfo
    {
        [Serializable]
        public class InfoUrl
        {
            public String Name { get; set; }
        }

        /// <summary>
        /// Neither list is initialized here, so both are null until assigned.
        /// </summary>
        public List<InfoUrl> UrlsDepends { get; set; }

        public List<PackageInfo> Packages { get; set; }
    }
}
