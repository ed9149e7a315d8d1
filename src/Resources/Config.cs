/*
 * Keeps one in-memory list of configuration rows, loaded by init, and looks up a row's number,
 * text or Guid value by a ConfigItem. Every lookup reads only the cached list, so init must run
 * first. Before init runs, each getter returns its own sentinel instead of throwing.
 */
using medicine.DataContext;
using System;
using System.Collections.Generic;
using System.Linq;

namespace medicine.Resources
{
    public static class Config
    {
        static IEnumerable<tb_config> _configs;
        public static IEnumerable<tb_config> configs
        {
            get => _configs;
            set
            {
                _configs = value;
            }
        }
        public static void init()
        {
            configs = tb_config.getConfigs();
        }
        public static int getconfignumber(ConfigItem configid)
        {
            if (configs == null)
            {
                // -2 means the list was never loaded, while the -1 below means no row matched, so
                // callers can tell the two cases apart.
                return -2;
            }
            // A row matches when its configindex is the enum value plus one, so an item with value
            // 0 reads row 1; if several rows share an index, the first one wins.
            IEnumerable<tb_config> tb_Configs = configs.Where(x => x.configindex == (int)configid + 1);
            if (tb_Configs.Any())
            {
                return tb_Configs.First().configvaluenumber;
            }
            else
                return -1;
        }
        public static string getconfigstring(ConfigItem configid)
        {
            if (configs == null)
            {
                return "";
            }
            IEnumerable<tb_config> tb_Configs = configs.Where(x => x.configindex == (int)configid + 1);
            if (tb_Configs.Any())
            {
                return tb_Configs.First().configvaluetext;
            }
            else
                return "";
        }
        public static Guid getConfigUUID(ConfigItem configid)
        {
            if (configs == null)
            {
                return Guid.Empty;
            }
            IEnumerable<tb_config> tb_Configs = configs.Where(x => x.configindex == (int)configid + 1);
            if (tb_Configs.Any())
            {
                Guid result;
                // The stored text is decompressed before parsing, and TryParse leaves result as
                // Guid.Empty when the text is not a Guid. Text that is not valid Base64 makes
                // decompression throw, and nothing here catches it.
                if (Guid.TryParse(Resources.CompressString.LZMADecompress(tb_Configs.First().configvaluetext), out result))
                {

                }
                return result;
            }
            else
                return Guid.Empty;
        }
    }
}
