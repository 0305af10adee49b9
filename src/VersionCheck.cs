/*
 * Keeps the client's updater program in step with the server named by the weburl key of
 * config.ini. CreateINI writes a default config if none exists, then downloads wkwupdata.exe when
 * it is missing or when its MD5 differs from the text that check.ashx returns. CheckUpdate fetches
 * up.txt and compares its first-line version with the local version key; if they differ and the
 * user agrees, it starts wkwupdata.exe with the list and exits.
 */
using log4net;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Diagnostics;


namespace TeachClient
{
    public class VersionCheck
    {
        /// <summary>
        /// Read once when the class is first used, so later changes to the working directory don't
        /// move apppath or configfile.
        /// </summary>
        public static string apppath = Environment.CurrentDirectory;
        public static string configfile = Environment.CurrentDirectory + "\\config.ini";
        private ILog log = LogHelper.GetLogger(typeof(VersionCheck));
        /// 创建INI文件
        /// </summary>
        /// <param name="path"></param>
        public void CreateINI(String path)
        {
            // An existing file is left as it is; defaults are written only when the file is
            // absent.
            if (!File.Exists(path))//不存在文件，则创建文件，并初始化默认配置信息
            {
                log.Info("不存在配置文件,初始化配置文件.");
                try
                {
                    System.IO.FileInfo file = new System.IO.FileInfo(path);
                    // UTF8Encoding(false) writes no byte-order mark, so the file begins directly
                    // with the [sysconfig] header.
                    System.IO.StreamWriter sw = new System.IO.StreamWriter(file.Open(System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.ReadWrite), new UTF8Encoding(false));
                    sw.WriteLine("[sysconfig]");
                    sw.WriteLine("name=");
                    sw.WriteLine("weburl=http://test1.transcode.example");
                    sw.WriteLine("version=1.0.0");
                    sw.WriteLine("ftp=true");
                    sw.Flush();
                    sw.Close();
                    sw.Dispose();
                }
                catch (Exception ex)
                {
                    log.Error("写入config.ini配置文件失败！", ex);
                }
    }
           //判断文件是否存在，不存在就从服务器下载
            try
            {
                if (!File.Exists(apppath + "\\wkwupdata.exe"))
                {
                    log.Info("不存在更新软件需要的exe,下载wkwupdata.exe文件");
                    DownLoad df = new DownLoad();
                    df.DownLoadFile(string.Format("http://{0}/upfile/client/wkwupdata.exe", IniReadValue(path, "sysconfig", "weburl").ToLower().Replace("http://", "")), apppath + "\\wkwupdata.exe");
                }
                else
                {
     
                    // The server's reply and the local hash are compared as exact text, so extra
                    // whitespace or a case difference also counts as a mismatch and forces a new
                    // download.
                    if (GetFileHTML(string.Format("http://{0}/upfile/client/check.ashx?f=wkwupdata.exe", IniReadValue(path, "sysconfig", "weburl").ToLower().Replace("http://", ""))) != GetMD5Key(apppath + "\\wkwupdata.exe"))
                    {
                        log.Info("更新软件需要的exe与服务器提供的不一致,重新下载wkwupdata.exe文件");
                        File.Delete(apppath + "\\wkwupdata.exe");
                        DownLoad df = new DownLoad();
                        df.DownLoadFile(string.Format("http://{0}/upfile/client/wkwupdata.exe", IniReadValue(path, "sysconfig", "weburl").ToLower().Replace("http://", "")), apppath + "\\wkwupdata.exe");
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("获取更新exe文件失败！", ex);
            }

        }

        /// <summary>
        /// HTTP方法取回一个URL的HTML,
        /// </summary>
        /// <param name="url">http://www.baidu.com/ </param>
        /// <returns></returns>
        public string GetFileHTML(string url)
        {
            using (System.Net.WebClient wc = new System.Net.WebClient() { Encoding = Encoding.UTF8 })
            {
                return wc.DownloadString(url);
            }

        }


        [DllImport("Kernel32.dll")]
        //声明一个API函数
        private static extern int GetPrivateProfileString(string section, string key, string defVal, System.Text.StringBuilder retVal, int size, string filePath);

        //读INI文件
        public string IniReadValue(string IniFileName, string Section, string Key)
        {
            // Values longer than the 500-character buffer come back cut to fit; a missing key or
            // file yields the empty default.
            System.Text.StringBuilder temp = new System.Text.StringBuilder(500);
            GetPrivateProfileString(Section, Key, "", temp, temp.Capacity, IniFileName);
            return temp.ToString();

        }
        /// 取文件MD5
        /// </summary>
        /// <param name="path">文件路径</param>
        /// <returns></returns>
        public string GetMD5Key(string path)
        {
            string result = string.Empty;
            // FileMode.Open throws if the file is absent; CreateINI calls this only after checking
            // that the file exists.
            using (FileStream fs = new FileStream(path, FileMode.Open))
            {
                MD5 md5 = new MD5CryptoServiceProvider();
                foreach (byte b in md5.ComputeHash(fs))
                {
                    // Each byte becomes lowercase hex with no zero padding, e.g. 0x0A gives a and
                    // 0xFF gives ff, so the result can be shorter than 32 characters.
                    result = result + Convert.ToString(b, 16);
                }
            }

            return result;
        }

        public void CheckUpdate()
        {
            log.Info( "开始检查软件更新");
            string domain = "http://" + IniReadValue(configfile, "sysconfig", "weburl").ToLower().Replace("http://", "")+ "/upfile/client";
            string uplistUrl = String.Format("{0}/up.txt",domain);
            getupfilelist(uplistUrl, domain, IniReadValue(configfile, "sysconfig", "version"));
        }
        public void getupfilelist(string url,string domain,string version)
        {
          
            try
            {
                string content = GetFileHTML(url);
    
                if (content != "")
                {
                    // Rows are split on CRLF only, so a list with only LF line breaks stays one
                    // row.
                    string[] rows = Regex.Split(content, "\r\n");
                    string[] firstrow = rows[0].Split(',');
                    string serverversion = "";
                    // The first row is either a version followed by a comma and more text, or a
                    // bare version: 1.0.2,notes gives 1.0.2, and 1.0.2 alone gives 1.0.2.
                    if (firstrow.Length > 1)
                    {
                        serverversion = firstrow[0];
                    }
                    else
                    {
                        serverversion = rows[0];
                    }
            
                    // Any string difference triggers the prompt, including a server version older
                    // than the local one.
                    if (serverversion != version)
                    {
                        // A never-shown TopMost form owns the dialog, so the prompt appears above
                        // other windows.
                        Form f = new Form();
                        f.TopMost = true;
                        if (MessageBox.Show(f, "转码程序需要更新后才能继续，是否现在更新？", "程序更新提示", MessageBoxButtons.OKCancel) == System.Windows.Forms.DialogResult.OK)
                        {
                            try
                            {
                           
                            // Replace changes every occurrence of the first row's text, e.g. 1.0.2
                            // becomes 1.0.2|domain|exe name; the whole list then goes to the
                            // updater as its command-line arguments.
                            content = content.Replace(rows[0],string.Format("{0}|{1}|{2}",rows[0],domain,"一师一课转码工具.exe"));
                            ProcessStartInfo Info = new ProcessStartInfo(apppath + "\\wkwupdata.exe",content);
                            Process.Start(Info);
                                     log.Info("更新转码软件，启动更新程序！");
                       
                                // Ends this process right after the updater starts, so nothing
                                // after this line runs on success.
                                Environment.Exit(0);
                            
 
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show("更新失败，请检查网络。 如是vista、win7以上系统，请尝试用“shift+右键”“以管理员身份运行”。");
                                log.Error("软件更新更新失败!", ex);
                                
                            }
                        }
                    }
                }
            }
               catch (Exception ex)
            {  
                   // A failed fetch of up.txt is only logged and the user sees no message; an
                   // empty reply is skipped just as silently by the check above.
                   log.Error("获得up.txt失败",ex);
                   
            }
        }
    }
}
