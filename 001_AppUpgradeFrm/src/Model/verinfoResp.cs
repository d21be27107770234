/*
 * Holds the upgrade server's reply: a status code and message, the product name cpmc that must
 * match the caller, and release entries, each with a version, an active flag, targeting flags with
 * value lists, and file and script locations.
 */
using System.Collections.Generic;

namespace AppUpgradeFrm.Model
{
    public class verinfoResp
    {
        public List<verinfoD> verinfo { get; set; }
        public string code { get; set; }

        public string msg { get; set; }

        public string cpmc { get; set; }
    }

    public class verinfoD
    {
        public string supper { get; set; }

        public string systype { get; set; }

        /// <summary>
        /// Set to "1", releases the entry to every client, with no area or merchant check.
        /// </summary>
        public string allkey { get; set; }

        public string dskey { get; set; }

        public string dsvalue { get; set; }

        public string shkey { get; set; }

        public string shvalue { get; set; }
        /// <summary>
        /// 无效的时候 不执行最新升级脚本
        /// </summary>
        public string active { get; set; }
        public string file { get; set; }

        public string fileurl { get; set; }

        public string verctrl { get; set; }

        public string content { get; set; }

        public string time { get; set; }

        public string updateScript { get; set; }

        public string updateScriptUrl { get; set; }

    }
}
