#!/bin/sh
# README 的启动命令: 构建, 启动更新服务器替身 (127.0.0.1:8080), 把工作文件夹 config.ini 的 weburl 指向它, 再启动程序.
set -e
cd "$(dirname "$0")/.."
dotnet build src
python3 stubs/server.py 8080 &
cd src/bin/Debug/net48
if [ -f config.ini ]
then
    sed -i 's#^weburl=.*#weburl=http://127.0.0.1:8080#' config.ini
else
    printf '[sysconfig]\nname=\nweburl=http://127.0.0.1:8080\nversion=1.0.0\nftp=true\n' > config.ini
fi
MONO_IOMAP=all mono 一师一课转码工具.exe || true
kill $!
