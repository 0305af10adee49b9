/*
 * Configures log4net before the first log line, runs the config setup and update check, then shows
 * the main form.
 */
using System;
using System.Windows.Forms;

namespace TeachClient
{
    static class Program
    {
        private static log4net.ILog log = LogHelper.GetLogger(typeof(Program));

        [STAThread]
        static void Main()
        {
            log4net.Config.XmlConfigurator.Configure();
            log.Info("转码工具启动");
            VersionCheck versionCheck = new VersionCheck();
            versionCheck.CreateINI(VersionCheck.configfile);
            versionCheck.CheckUpdate();
            Application.EnableVisualStyles();
            Application.Run(new ClientForm());
        }
    }
}
