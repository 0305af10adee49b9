using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Windows.Forms;

namespace TeachClient
{
    public class DownLoad
    {
        private ILog log = LogHelper.GetLogger(typeof(DownLoad));
        public String DownLoadFile(String Url,String FileName)
        {
           
            long startPos = 0;
            String reVal = "";
            FileStream fs = null;
            Stream so = null;
            try
            {

                fs = new FileStream(FileName, FileMode.Create);

                startPos = 0;
                // 打开网络连接
                HttpWebRequest myRequest = (HttpWebRequest)WebRequest.Create(Url);
                if (startPos>0)
                    myRequest.AddRange((int)startPos);//设置Range值
             
                HttpWebResponse myResponse =
                    (HttpWebResponse)myRequest.GetResponse();
                long totalBytes = myResponse.ContentLength;

                so = myResponse.GetResponseStream();

                //读取远程文件到本地文件中

                long totalDownloadedByte = startPos;
                byte[] by = new byte[1024];
                int osize = so.Read(by, 0, by.Length);
                while (osize > 0)
                {
                   
                    totalDownloadedByte = osize + totalDownloadedByte;
                    System.Windows.Forms.Application.DoEvents();
                    fs.Write(by, 0, osize);
                    osize = so.Read(by, 0, by.Length); 
               }
                fs.Close();
              
                so.Close();
                reVal = "SUCCESS";

                log.Info("文件下载成功");
            }
            catch (Exception ex)
            {
                log.Error("文件下载失败", ex);
                if (so != null)
                {
                    so.Close();
                }
                if (fs != null)
                {
                    fs.Close();
                    File.Delete(FileName);
                }
            }
  

            return reVal;
        }
    }
}
