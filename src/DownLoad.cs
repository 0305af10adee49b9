/*
 * Copies the body of an HTTP GET response into a local file in 1 KB chunks and returns SUCCESS
 * once the whole stream is written. On any error it logs the error, closes both streams and
 * deletes the partial file.
 */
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
            Stream responseStream = null;
            try
            {

                // FileMode.Create truncates an existing file of the same name, so an earlier copy
                // is lost even if the request later fails.
                fs = new FileStream(FileName, FileMode.Create);

                startPos = 0;
                // 打开网络连接
                HttpWebRequest myRequest = (HttpWebRequest)WebRequest.Create(Url);
                if (startPos>0)
                    myRequest.AddRange((int)startPos);//设置Range值
             
                HttpWebResponse myResponse =
                    (HttpWebResponse)myRequest.GetResponse();
                long totalBytes = myResponse.ContentLength;

                responseStream = myResponse.GetResponseStream();

                //读取远程文件到本地文件中

                long totalDownloadedByte = startPos;
                byte[] buffer = new byte[1024];
                int readSize = responseStream.Read(buffer, 0, buffer.Length);
                while (readSize > 0)
                {
                   
                    totalDownloadedByte = readSize + totalDownloadedByte;
                    // Pumps pending Windows messages after each chunk, so the calling form keeps
                    // repainting during this synchronous loop.
                    System.Windows.Forms.Application.DoEvents();
                    fs.Write(buffer, 0, readSize);
                    readSize = responseStream.Read(buffer, 0, buffer.Length); 
               }
                fs.Close();
              
                responseStream.Close();
                reVal = "SUCCESS";

                log.Info("文件下载成功");
            }
            catch (Exception ex)
            {
                log.Error("文件下载失败", ex);
                if (responseStream != null)
                {
                    responseStream.Close();
                }
                if (fs != null)
                {
                    fs.Close();
                    // The partial file is removed, so a failed download leaves no truncated copy
                    // behind; reVal keeps its initial value, so callers never see SUCCESS after a
                    // failure.
                    File.Delete(FileName);
                }
            }
  

            return reVal;
        }
    }
}
