// 替身: 独立的更新程序 wkwupdata.exe, 只把收到的命令行写入当前文件夹的 wkwupdata.log.
using System;
using System.IO;

class WkwUpdata
{
    static void Main()
    {
        File.WriteAllText("wkwupdata.log", Environment.CommandLine);
    }
}
