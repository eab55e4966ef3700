/*
 * Serializable wrapper around one theme configuration. The configuration is set through the
 * constructor or the Configuration property; the class has no behavior of its own.
 */
using System;
using Silver.Cache;
using Silver.Configuration;
using Silver.Core;
using Silver.Resources;

namespace Silver.Application
{
    [Serializable]
    public class SilverTheme
    {
        private SilverThemeConfiguration configuration;
        private Errors errors = new Errors();
        public SilverTheme()
        {
        }
        public SilverTheme(SilverThemeConfiguration config)
        {
            Configuration = config;
        }

        public SilverThemeConfiguration Configuration { get => configuration; set => configuration = value; }

    }
}
